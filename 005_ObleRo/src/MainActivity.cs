/*
 * Supplies the settings of the app's Android launcher activity, a portrait-only, single-task
 * activity built on OzServiceStarterActivity. Its overrides give the product name, the kernel
 * service type, and flags for the chat button, service export and service auto-start. After the
 * permissions-granted hook runs, it starts logging and initializes program settings. A permission
 * filter decides which requested Android permissions count as required.
 */
using System;
using Android.App;
using Android.Content.PM;
using Ozeki;
using Ozeki.Droid;

namespace ObleRo
{
    /// <summary>
    /// Main activity
    /// </summary>
    [Activity(
        Label = "@string/app_name",
        LaunchMode = LaunchMode.SingleTask,
        Theme = "@style/AppTheme",
        MainLauncher = true,
        Icon = "@mipmap/square",
        ScreenOrientation = ScreenOrientation.Portrait,
        ResizeableActivity = false
        )]
    public class MainActivity : OzServiceStarterActivity
    {
        /// <summary>
        /// Product name
        /// </summary>
        protected override string ProductName
        {
            get
            {
                return "Chat Client";
            }
        }

        /// <summary>
        /// Service type
        /// </summary>
        protected override Type KernelServiceType
        {
            get
            {
                // This links the activity to OzChatClientService. That service names MainActivity
                // as its starter activity and starts the kernel by calling Program.Main with
                // "/run".
                return typeof(OzChatClientService);
            }
        }

        /// <summary>
        /// Tells if chat button enabled
        /// </summary>
        protected override bool ChatButtonEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Tells if kernel service exported
        /// </summary>
        protected override bool KernelServiceExported
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Tells if autostart is enabled
        /// </summary>
        protected override bool AutoStartKernelService
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// On permissions granted
        /// </summary>
        protected override void OnPermissionsGranted2()
        {
            // ProgramSettings10.Init is also called in Program.Main, so settings are initialized
            // on both the activity path and the service path.
            OzLog.StartLogging("ChatClientMainActivity");
            ProgramSettings10.Init();
        }

        /// <summary>
        /// Checks if permission is required
        /// </summary>
        /// <param name="permission">permission</param>
        /// <returns></returns>
        protected override bool IsPermissionRequired(string permission)
        {
            // Each check is an exact, case-sensitive string match. Only these six permissions
            // return true, so a request such as "android.permission.CAMERA" falls through to
            // false.
            if (permission == "android.permission.RECEIVE_BOOT_COMPLETED")
                return true;
            if (permission == "android.permission.ACCESS_NETWORK_STATE")
                return true;
            if (permission == "android.permission.ACCESS_WIFI_STATE")
                return true;
            if (permission == "android.permission.INTERNET")
                return true;
            if (permission == "android.permission.READ_EXTERNAL_STORAGE")
                return true;
            if (permission == "android.permission.WRITE_EXTERNAL_STORAGE")
                return true;
            return false;
        }

    }
}
