// Stand-in of Android for this project: bundles, messages, handlers and messengers, run at once on the caller's thread.
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Bundle : IParcelable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value)
        {
            Values[key] = value;
        }

        public string GetString(string key) => Values.GetValueOrDefault(key) as string;

        public void PutParcelable(string key, IParcelable value)
        {
            Values[key] = value;
        }

        public IParcelable GetParcelable(string key) => Values.GetValueOrDefault(key) as IParcelable;

        // Adds (or replaces) every value of another bundle.
        internal void PutAll(Bundle other)
        {
            foreach (var pair in other.Values)
            {
                Values[pair.Key] = pair.Value;
            }
        }
    }

    public class Message
    {
        public int What { get; set; }
        public Bundle Data { get; set; }
    }

    public class Handler
    {
        public Handler()
        {
        }

        /// <summary>
        /// The looper is ignored, unlike Android, which binds the handler to that looper's thread.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public virtual void HandleMessage(Message msg)
        {
        }

        public bool Post(System.Action action)
        {
            action();
            return true;
        }
    }

    public class Looper
    {
        private Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();
    }

    public class Messenger
    {
        private readonly Handler target;

        public Messenger(Handler target)
        {
            this.target = target;
            Binder = new HandlerBinder(target);
        }

        public Messenger(IBinder binder)
        {
            target = ((HandlerBinder)binder).Target;
            Binder = binder;
        }

        public IBinder Binder { get; }

        public void Send(Message message)
        {
            target.HandleMessage(message);
        }

        // The binder a Messenger exposes: it carries the handler.
        private class HandlerBinder : IBinder
        {
            public HandlerBinder(Handler target)
            {
                Target = target;
            }

            public Handler Target { get; }
        }
    }
}
