/*
 * Test runs are serial because every helper works on shared singletons. Session starts the program
 * and adds the user to the given groups before it creates the session. Open, Find and Button look
 * up pages and controls, and WaitForJobs blocks on queued background jobs.
 */
using System.Linq;
using System.Threading.Tasks;
using Ozeki;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>
    /// The host's steps as the tests take them: start, a session, opening a link, waiting for jobs.
    /// </summary>
    internal static class Host
    {
        public static OzHttpSession Session(string user, params OzUserGroup[] groups)
        {
            // Start runs on each call, so the tests rely on a repeated start doing no harm.
            OzProgram.Start(new string[0]);
            foreach (var group in groups)
            {
                group.Members.Add(user);
            }

            return OzHttpSessionManager.Instance.Create(user, "localhost");
        }

        public static OzBrowserPage Open(string link, OzHttpSession session)
        {
            return OzSiteMap.Instance.Open(link, session);
        }

        public static T Find<T>(OzGPC root, System.Func<T, bool> match = null) where T : OzGPC
        {
            // Returns the first descendant of type T that matches, or null when none does; a null
            // match accepts any T.
            return root.Descendants().OfType<T>().FirstOrDefault(c => match == null || match(c));
        }

        public static OzGPC_Button Button(OzGPC root, string text)
        {
            return Find<OzGPC_Button>(root, b => b.Text == text);
        }

        public static void WaitForJobs()
        {
            var runner = OzFeatureBackground.Instance.BackgroundThreadCPUAsync;
            Task[] jobs;
            // The job list is copied under its lock, because jobs can be added from other threads.
            // Jobs queued after the copy is taken are not waited on.
            lock (runner.Jobs)
            {
                jobs = runner.Jobs.ToArray();
            }

            Task.WaitAll(jobs);
        }
    }
}
