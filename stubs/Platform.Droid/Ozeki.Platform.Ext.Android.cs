// Stand-in of the host platform's Android side for this project: the Android feature, which routes the
// kernel service's messages to registered callbacks and reports the activity's state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Ozeki.Platform.Ext.Android
{
    public enum OzActivityState
    {
        Stopping
    }

    public class OzFeatureAndroid : OzFeature
    {
        public static readonly OzFeatureAndroid Instance = new OzFeatureAndroid();

        private readonly Dictionary<int, Action<Bundle>> callbacks = new Dictionary<int, Action<Bundle>>();

        public event EventHandler<OzActivityState> OnActivityStateModified;

        /// <summary>
        /// The message codes that have a callback.
        /// </summary>
        public int[] Callbacks
        {
            get
            {
                lock (callbacks)
                {
                    return callbacks.Keys.ToArray();
                }
            }
        }

        public void RegisterCallback(int what, Action<Bundle> callback)
        {
            lock (callbacks)
            {
                callbacks[what] = callback;
            }
        }

        public void UnregisterCallback(int what)
        {
            lock (callbacks)
            {
                callbacks.Remove(what);
            }
        }

        // A message reached the kernel service: its What picks the callback, which gets its Data.
        internal void CallCallback(int what, Bundle data)
        {
            Action<Bundle> callback;
            lock (callbacks)
            {
                callbacks.TryGetValue(what, out callback);
            }

            callback?.Invoke(data);
        }

        internal void CallOnActivityStateModified(OzActivityState state)
        {
            OnActivityStateModified.Raise(this, state);
        }
    }
}
