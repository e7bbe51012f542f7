/*
 * Forwards taps and replies on chat notifications to the already running kernel service as a
 * messenger message, showing a toast and doing nothing else when the service class is unknown or
 * not bound.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Ozeki.Droid
{
    [BroadcastReceiver]
    public class OzChatNotificationBroadcastReceiver : BroadcastReceiver
    {
        public const int MSG_CHAT_NOTIFICATION = 100;

        public const string PARCELABLE_DATA = "data";

        public override void OnReceive(Context context, Intent intent)
        {
            var serviceClass = OzKernelService.GetServiceClass(context);
            if (serviceClass == null)
            {
                Toast.MakeText(Application.Context, "Ozeki service is not available", ToastLength.Long).Show();
                return;
            }
            var serviceIntent = new Intent(Application.Context, serviceClass);
            // PeekService only returns a binder for a service that is already running and never
            // starts one, so a stopped service yields null here.
            var binder = PeekService(Application.Context, serviceIntent);
            if (binder == null)
            {
                Toast.MakeText(Application.Context, "Ozeki service is not running", ToastLength.Long).Show();
                return;
            }

            var bundle = new Bundle();
            // The whole incoming intent is wrapped, so its action, conversation extra and any
            // remote-input reply text reach the service's handler intact.
            bundle.PutParcelable(PARCELABLE_DATA, intent);
            var msg = new Message
            {
                What = MSG_CHAT_NOTIFICATION,
                Data = bundle,
            };

            var serviceMessenger = new Messenger(binder);
            serviceMessenger.Send(msg);
        }
    }
}
