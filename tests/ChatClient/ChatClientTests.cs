using System.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using AndroidX.Core.App;
using ObleRo;
using Ozeki;
using Ozeki.Droid;
using Ozeki.Platform.Ext.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChatClient.Tests
{
    // The steps of the device, as the tests take them.
    internal static class Device
    {
        private static MainActivity activity;

        // The launcher starts the app, once.
        public static MainActivity Launch()
        {
            if (activity == null)
            {
                Application.Context.StartActivity(new Intent(Application.Context, typeof(MainActivity)));
                activity = Activity.Running.OfType<MainActivity>().Single();
            }

            return activity;
        }
    }

    public class ChatClientTests
    {
        [Fact]
        public void LaunchAsksForTheRequiredPermissionsOnlyAndStartsTheKernelWithChats()
        {
            Assert.Equal("Chat Client", Device.Launch().Title);
            // The platform also asks about the camera, the microphone and the contacts: not required here.
            Assert.Equal(new[]
            {
                "android.permission.RECEIVE_BOOT_COMPLETED", "android.permission.ACCESS_NETWORK_STATE",
                "android.permission.ACCESS_WIFI_STATE", "android.permission.INTERNET",
                "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE"
            }, Activity.RequestedPermissions);
            var service = Assert.IsAssignableFrom<OzKernelService>(Assert.Single(Service.Running));
            Assert.Equal(("ObleRo.OzChatClientService", true, false), (service.GetType().FullName, service.IsForeground, service.Exported));
            Assert.Equal(new[]
            {
                "I/ChatClientMainActivity: Logging started", "I/ChatClientKernelService: Logging started", "D/APPDEBUG: Server: Ozeki 10"
            }, Log.Lines.Take(3));
            var channel = Assert.Single(NotificationManagerCompat.From(Application.Context).NotificationChannels);
            Assert.Equal(("Chats", NotificationImportance.High), (channel.Name, channel.Importance));
            Assert.Contains(OzChatNotificationBroadcastReceiver.MSG_CHAT_NOTIFICATION, OzFeatureAndroid.Instance.Callbacks);
        }
    }
}
