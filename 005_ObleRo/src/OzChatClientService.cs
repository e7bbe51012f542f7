using System;
using Ozeki.Droid;
using Android.App;

namespace ObleRo
{
    /// <summary>
    /// Service for using the Chat Client on Android
    /// </summary>
    [Service]
    internal class OzChatClientService : OzKernelService
    {
        /// <summary>
        /// Activity type
        /// </summary>
        protected override Type StarterActivityType
        {
            get
            {
                return typeof(MainActivity);
            }
        }

        /// <summary>
        /// Return true if run in foreground
        /// </summary>
        protected override bool RunInForeground
        {
            get
            {
                // Running in the foreground keeps the service alive while the activity is closed.
                return true;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OzChatClientService()
        {
            // Logging starts in the constructor, so it is active before StartKernel runs.
            OzLog.StartLogging("ChatClientKernelService");
        }

        /// <summary>
        /// Starts the Chat Client to run deamon mode
        /// </summary>
        protected override void StartKernel()
        {
            // The "/run" argument starts the client core in daemon mode inside the service.
            Program.Main(new string[] { "/run" });
        }
    }
}
