// The server host's part: starts the program as the host does and prints what the host shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Examples.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // This must run first, because the reports below read the state of the started
            // program.
            OzProgram.Start(args);

            foreach (var app in FenreRaMan_Installed.Instance.Installed)
            {
                Console.WriteLine("App: " + app.AppName + " (icon " + app.Icon + ")");
                if (app.LogSource != null)
                {
                    Console.WriteLine("  log source " + app.LogSource.Name + ", file " + app.LogSource.LogFile + ", in syslog: " + app.LogSource.InSyslog);
                }

                // Depth 1 indents the app's sitemap by two spaces under the app line.
                printNode(app.AppSitemap, 1);
            }

            Console.WriteLine("Desktop: " + string.Join(", ", FenreRaMan_Installed.Instance.Desktop.Select(a => a.AppName + " (" + a.Icon + ")")));
            Console.WriteLine("Start menu:");
            foreach (var item in OzGPC_StartMenu.StartMenuItems)
            {
                Console.WriteLine("  " + item.Name + " -> " + item.Link);
            }

            Console.WriteLine("Started features: " + string.Join(", ", OzFeatureManager.Instance.Started.Select(f => f.EntityDescription.NiceTypeName)));
            Console.WriteLine("Connections: " + string.Join(", ", OzConnectionManager.Instance.Items.Select(u => u.NameAtDomain + " (" + u.ConnectionState + ")")));

            // The directory server GUI shows the call recording control; its second render shows the form.
            var request = new OzHttpRequestParams(OzHttpSessionManager.Instance.Create("admin", "localhost"), new Dictionary<string, string>());
            var callRecording = new OzGPC_ChatServer_CallRecording();
            callRecording.IndexB(request);
            callRecording.IndexB(request);
            Console.WriteLine("Directory server GUI, call recording:");
            Console.Write(callRecording.Render());
        }

        /// <summary>
        /// Prints one sitemap node and then its children, recursively, indented two spaces per
        /// level: depth 3 gives six spaces. A node without a page type shows "-". The
        /// allowed-groups part is left out when no group is set.
        /// </summary>
        private static void printNode(OzGSN node, int depth)
        {
            var groups = string.Join(", ", node.AllowedUserGroups.Select(g => g.Name));
            Console.WriteLine(new string(' ', depth * 2) + node.Name + " [" + (node.PageType == null ? "-" : node.PageType.Name) + ", " +
                              node.Visibility + (groups == "" ? "" : ", allowed: " + groups) +
                              (node.InitParam == null ? "" : ", given " + string.Join(", ", node.InitParam.Select(p => p.GetType().Name))) + "]");
            foreach (var child in node.Children)
            {
                printNode(child, depth + 1);
            }
        }
    }
}
