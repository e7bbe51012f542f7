// Stand-in of Android for this project: application, activities, services, notifications and pending intents.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public static readonly List<Activity> Running = new List<Activity>();

        public static readonly List<string> RequestedPermissions = new List<string>();

        public Intent Intent { get; set; }
        public string Title { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Grants every permission at once and calls OnRequestPermissionsResult before returning,
        /// unlike Android, which may ask the user and reports the result later.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            RequestedPermissions.AddRange(permissions);
            var grants = new Permission[permissions.Length];
            Array.Fill(grants, Permission.Granted);
            OnRequestPermissionsResult(requestCode, permissions, grants);
        }

        public void Stop()
        {
            OnPause();
            OnStop();
        }

        // Called by Context.StartActivity.
        internal void Launch()
        {
            OnCreate(null);
            OnStart();
            OnResume();
        }
    }

    public abstract class Service : Context
    {
        public static readonly List<Service> Running = new List<Service>();

        public bool IsForeground { get; private set; }

        // The last start id handed to OnStartCommand.
        internal int StartId;

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) =>
            StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// The id and notification are ignored and only the flag is set, unlike Android, which also
        /// posts the notification.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            IsForeground = true;
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool ResizeableActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    public class Notification
    {
        public string ChannelId { get; set; }
        public int SmallIcon { get; set; }
        public Graphics.Bitmap LargeIcon { get; set; }
        public AndroidX.Core.App.NotificationCompat.Style Style { get; set; }
        public int Color { get; set; }
        public AndroidX.Core.App.NotificationCompat.Action[] Actions { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public PendingIntent DeleteIntent { get; set; }
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    public class PendingIntent
    {
        // Android keeps one pending intent per request code, component and action;
        // UpdateCurrent gives it the newest extras.
        private static readonly Dictionary<(int, Type, string), PendingIntent> Kept = new Dictionary<(int, Type, string), PendingIntent>();

        private readonly Context context;
        private Intent intent;

        private PendingIntent(Context context)
        {
            this.context = context;
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Kept)
            {
                var key = (requestCode, intent.Component, intent.Action);
                if (!Kept.TryGetValue(key, out var pending))
                {
                    Kept[key] = pending = new PendingIntent(context);
                }

                pending.intent = intent;
                return pending;
            }
        }

        public void Send()
        {
            Deliver(intent);
        }

        public void Send(Context context, int code, Intent fillInIntent)
        {
            var copy = intent.Copy();
            copy.Extras.PutAll(fillInIntent.Extras);
            Deliver(copy);
        }

        private void Deliver(Intent delivered)
        {
            var receiver = (BroadcastReceiver)Activator.CreateInstance(delivered.Component, nonPublic: true);
            receiver.OnReceive(context, delivered);
        }
    }

    public class RemoteInput
    {
        // The extra under which AndroidX's RemoteInput.AddResultsToIntent puts the results.
        internal const string ResultsKey = "android.remoteinput.results";
        public static Bundle GetResultsFromIntent(Intent intent) => intent.Extras.GetParcelable(ResultsKey) as Bundle;
    }
}
