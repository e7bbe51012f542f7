// The Android host's part: launches the Chat Client as the launcher does and prints what the device shows.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Util;
using AndroidX.Core.App;
using Ozeki;
using Ozeki.Droid;
using Ozeki.Platform.Ext.Android;

namespace Examples.ChatClient
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Takes the one type in that assembly whose Activity attribute marks it as the main
            // launcher. Single throws if there is none or more than one.
            var launcher = Assembly.Load("005_ObleRo").GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            // The activity runs OnCreate, OnStart and OnResume before this returns, so the lines
            // below see its state.
            Application.Context.StartActivity(new Intent(Application.Context, launcher));

            foreach (var activity in Activity.Running)
            {
                // The as-cast gives null for other activity types, so their button state prints as
                // empty.
                Console.WriteLine("Activity: " + activity.GetType().FullName + ", title: " + activity.Title +
                                  ", Chat button shown: " + (activity as OzServiceStarterActivity)?.ChatButtonShown);
            }

            Console.WriteLine("Permissions asked for: " + string.Join(", ", Activity.RequestedPermissions));
            foreach (var service in Service.Running.OfType<OzKernelService>())
            {
                Console.WriteLine("Service: " + service.GetType().FullName + ", foreground: " + service.IsForeground + ", exported: " + service.Exported);
            }

            foreach (var channel in NotificationManagerCompat.From(Application.Context).NotificationChannels)
            {
                Console.WriteLine("Notification channel: " + channel.Name + " (" + channel.Id + ", importance " + channel.Importance + ")");
            }

            Console.WriteLine("Service message callbacks: " + string.Join(", ", OzFeatureAndroid.Instance.Callbacks));
            Console.WriteLine("Settings loaded: " + ProgramSettings10.Loaded + ", product: " + Labeling.ProductTitle);
            Console.WriteLine("Log:");
            Log.Lines.ForEach(line => Console.WriteLine("  " + line));
            Console.WriteLine("Started features: " + string.Join(", ", OzFeatureManager.Instance.Started.Select(f => f.EntityDescription.NiceTypeName)));
        }
    }
}
