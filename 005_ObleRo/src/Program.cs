using Ozeki;
using Ozeki.Droid;
using Android.Util;

namespace ObleRo
{
    /// <summary>
    /// Class for building the Chat Android application
    /// </summary>
    class Program
    {
        public static void Main(string[] args)
        {
            // The application profile is set before settings and Start, which depend on it.
            OzProgram.ApplicationProfile = new FenreRaProfile10();
            ProgramSettings10.Init();
            Log.Debug("APPDEBUG", "Server: " + Ozeki.Labeling.ProductTitle);
            // Start the application
            OzProgram.Start(args);
        }
    }
}
