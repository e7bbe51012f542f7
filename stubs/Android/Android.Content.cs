// Stand-in of Android for this project: contexts, intents and broadcast receivers, kept in memory.
using System;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public Looper MainLooper => Looper.MainLooper;
        public Res.Resources Resources { get; } = new Res.Resources();

        /// <summary>
        /// Creates the activity and runs its start callbacks before returning, unlike Android,
        /// which starts it asynchronously.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component, nonPublic: true);
            activity.Intent = intent;
            Activity.Running.Add(activity);
            activity.Launch();
        }

        /// <summary>
        /// Runs OnCreate and OnStartCommand before returning, unlike Android, which runs them later
        /// on the main thread.
        /// </summary>
        public virtual void StartService(Intent intent)
        {
            var service = Service.Running.Find(s => s.GetType() == intent.Component);
            if (service != null)
            {
                service.OnStartCommand(intent, 0, ++service.StartId);
                return;
            }
            service = (Service)Activator.CreateInstance(intent.Component, nonPublic: true);
            Service.Running.Add(service);
            service.OnCreate();
            service.OnStartCommand(intent, 0, service.StartId = 1);
        }

        public virtual bool StopService(Intent intent)
        {
            var service = Service.Running.Find(s => s.GetType() == intent.Component);
            if (service == null)
            {
                return false;
            }
            Service.Running.Remove(service);
            service.OnDestroy();
            return true;
        }
    }

    public class Intent : IParcelable
    {
        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Type Component { get; }
        public string Action { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Extras.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Bundle value)
        {
            Extras.Values[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.GetString(name);

        public bool GetBooleanExtra(string name, bool defaultValue) =>
            Extras.Values.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;

        // A copy with the same component, action, flags and extras.
        internal Intent Copy()
        {
            var copy = new Intent(null, Component) { Action = Action, Flags = Flags };
            copy.Extras.PutAll(Extras);
            return copy;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);

        public IBinder PeekService(Context myContext, Intent service) =>
            Service.Running.Find(s => s.GetType() == service.Component)?.OnBind(service);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Standard,
        SingleTop,
        SingleTask,
        SingleInstance
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
