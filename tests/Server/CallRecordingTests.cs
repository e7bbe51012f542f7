/*
 * Tests the P2P call recording feature. Started starts the program, writes the enable flag into
 * the stored "Call recording" settings and restarts the feature, then fetches the service from the
 * connection manager under its fixed address. Messages reach the service as protocol units sent to
 * that address through the P2P feature. Outcomes are read from the recorded-conversation manager
 * and from the P2P log, which Log exposes. The control tests build the settings and recording
 * controls directly and drive them with IndexB calls and button clicks under an admin request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Ozeki;
using Xunit;

namespace Server.Tests
{
    public class CallRecordingTests
    {
        /// <summary>
        /// The service's key in the connection manager, and also the ToConnection of every message
        /// sent to it.
        /// </summary>
        private const string Address = "CallRecordingService@localhost";

        private static OzCallRecordingService Started(bool enabled)
        {
            OzProgram.Start(new string[0]);
            var settings = OzConfigManager.Instance.Select<OzConf_CallRecording>("Call recording", out _);
            settings.EnableCallRecording = enabled;
            OzConfigManager.Instance.UpdateItem(settings);
            // The feature is stopped and started again so that the service takes the setting just
            // saved; the Started(false) call after Started(true) below depends on this.
            OzFeatureP2PCallRecording.Instance.Stop();
            OzFeatureP2PCallRecording.Instance.Start();
            return (OzCallRecordingService)OzConnectionManager.Instance[Address];
        }

        /// <summary>
        /// Returns the live entry list itself, so a count taken earlier can be compared after later
        /// sends.
        /// </summary>
        private static List<string> Log
        {
            get { return OzFeatureP2P.Instance.LogSource.Entries; }
        }

        private static OzHttpRequestParams Request()
        {
            return new OzHttpRequestParams(Host.Session("admin"), new Dictionary<string, string>());
        }

        [Fact]
        public void StartAddsTheFeatureAfterItsDependenciesWithItsSettingsAndLog()
        {
            OzProgram.Start(new string[0]);
            var started = OzFeatureManager.Instance.Started;
            var feature = OzFeatureP2PCallRecording.Instance;
            // The recording feature must start after the P2P feature, and both P2P and MyComputer
            // must be among the started features.
            Assert.True(started.IndexOf(feature) > started.IndexOf(OzFeatureP2P.Instance));
            Assert.True(started.IndexOf(OzFeatureP2P.Instance) >= 0 && started.IndexOf(OzFeatureMyComputer.Instance) >= 0);
            Assert.NotNull(OzConfigManager.Instance["Call recording"] as OzConf_CallRecording);
            // Name, syslog flag and log file are compared together; the log file sits under a
            // "P2P" folder.
            Assert.Equal(new object[] { "P2P call recording", false, System.IO.Path.Combine("P2P", "P2P call recording") },
                new object[] { feature.LogSource.Name, feature.LogSource.InSyslog, feature.LogSource.LogFile });
        }

        [Fact]
        public void StartEnablesTheServiceAsTheSettingSays()
        {
            Assert.Equal(OzConnectionState.Connected, Started(true).ConnectionState);
            Assert.Equal(OzConnectionState.Disconnected, Started(false).ConnectionState);
        }

        [Fact]
        public void ServiceConnectsOnlyWhileTheLinkIsAvailableAndGivesItsEndPoint()
        {
            var service = Started(false);
            // With the P2P feature stopped, enabling leaves the service disconnected and logs why.
            OzFeatureP2P.Instance.Stop();
            service.EnableService(true);
            Assert.Equal(OzConnectionState.Disconnected, service.ConnectionState);
            Assert.Contains(Log, e => e.Contains("Cannot start call recording service"));

            // Once P2P runs again, enabling connects the service and disabling disconnects it.
            OzFeatureP2P.Instance.Start();
            service.EnableService(true);
            Assert.Equal(OzConnectionState.Connected, service.ConnectionState);
            service.EnableService(false);
            Assert.Equal(OzConnectionState.Disconnected, service.ConnectionState);

            // The endpoint reflects the network settings at the time of the call: with port 7790
            // stored, it returns the local IP followed by ":7790".
            var network = OzConfigManager.Instance.Select<OzConf_Network>("Network", out _);
            network.P2PListenerPort = 7790;
            OzConfigManager.Instance.UpdateItem(network);
            Assert.Equal(network.LocalIP + ":7790", service.GetServiceEndPoint());
            Assert.Equal(OzVisibility.OnlyLocalhost, service.GetVisiblity());
            // Assert.Same requires the service to use the encryption feature's own RSA key object.
            Assert.Same(OzFeatureEncryption.RSAKey, service.RSAKey);
        }

        [Fact]
        public void DeliveredChatMessagesAreRecordedAndReportsOfKnownConversationsTaken()
        {
            Started(true);
            var message = new OzPDU_U2U_ChatMessage { ToConnection = Address, FromConnection = "ann@localhost", ConversationID = "rec-1", Text = "hello" };
            // Send returns true when the service takes the message; the chat message is then
            // recorded under its conversation ID.
            Assert.True(OzFeatureP2P.Instance.Send(message));

            Assert.Equal("hello", OzRecordedConversationManager.Instance["rec-1"].Messages.Single().Text);
            // The recordings grid is found in a freshly built recording control. Opening the row
            // by conversation ID gives a details view in which the message is shown as "Me:
            // hello".
            var grid = Host.Find<OzGPC_Grid<OzConversation>>(new OzGPC_ChatServer_CallRecording());
            var details = Assert.IsType<OzGPC_ConversationDetails>(grid.OpenRow("rec-1", Request()));
            Assert.NotNull(Host.Find<OzGPC_Label>(Host.Find<OzGPC_Conversation>(details), l => l.Text == "Me: hello"));

            // Delivery and viewed reports for a known conversation are taken without adding any
            // log line.
            var logged = Log.Count;
            Assert.True(OzFeatureP2P.Instance.Send(new OzPDU_U2U_ChatMessage_Received { ToConnection = Address, ConversationID = "rec-1" }));
            Assert.True(OzFeatureP2P.Instance.Send(new OzPDU_U2U_ChatMessage_Viewed { ToConnection = Address, ConversationID = "rec-1" }));
            Assert.Equal(logged, Log.Count);
        }

        [Fact]
        public void UnknownConversationsCommandsNullAndDisconnectedAreRefusedWithTheirLogLines()
        {
            var service = Started(true);
            // Reports for unknown conversations still return true, but each one logs an error that
            // names its conversation ID.
            Assert.True(OzFeatureP2P.Instance.Send(new OzPDU_U2U_ChatMessage_Received { ToConnection = Address, ConversationID = "none-1" }));
            Assert.Contains("Error: Delivery report received. Could not find matching conversation. none-1", Log);
            Assert.True(OzFeatureP2P.Instance.Send(new OzPDU_U2U_ChatMessage_Viewed { ToConnection = Address, ConversationID = "none-2" }));
            Assert.Contains("Error: Viewed report received. Could not find matching conversation. none-2", Log);
            // An unknown command, and a null message passed straight to the handler, both return
            // false; the null case is logged.
            Assert.False(OzFeatureP2P.Instance.Send(new OzPDU_U2U { ToConnection = Address, Command = "unknown" }));
            Assert.False(service.OnP2PMessageReceived(null));
            Assert.Contains(Log, e => e.Contains("the message content is null"));

            // Once the service is disabled, a chat message is refused, nothing is recorded for it,
            // and the disabled network is logged.
            service.EnableService(false);
            Assert.False(OzFeatureP2P.Instance.Send(new OzPDU_U2U_ChatMessage { ToConnection = Address, ConversationID = "rec-2" }));
            Assert.False(OzRecordedConversationManager.Instance.ContainsKey("rec-2"));
            Assert.Contains(Log, e => e.Contains("the P2P network is disabled"));
        }

        [Fact]
        public void InstanceIsReadFromTheConnectionManagerUnderItsKey()
        {
            var service = Started(false);
            // Clearing the private static cache field forces Instance to look the service up
            // again; Assert.Same shows that the lookup returns the same object.
            typeof(OzCallRecordingService).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.Same(service, OzCallRecordingService.Instance);
        }

        [Fact]
        public void SetControlShowsTheIntroductionThenKeepsTheFormAndStoresANewKey()
        {
            Started(false);
            var control = new OzGPC_ChatServer_SetCallRecording();
            // The first IndexB shows the HTML introduction. Later calls show the form with the key
            // text area, and the form stays after a third call.
            control.IndexB(Request());
            Assert.IsType<OzGPC_HtmlInclude>(control.Content);
            control.IndexB(Request());
            control.IndexB(Request());
            var area = Host.Find<OzGPC_TextArea>(control);
            Assert.NotNull(area);
            // The text area is prefilled with the key currently held by the feature's
            // configuration.
            Assert.Equal(OzFeatureP2PCallRecording.Config.RSAKeyForCallRecording, area.Value);
            Assert.NotNull(Host.Find<OzGPC_Label>(control, l => l.Text == "Leave blank if unsure"));

            // OK with a blank key sends back no script.
            area.Value = "";
            Assert.Empty(Host.Button(control, "OK").Click().Response.Scripts);
            // A new GUID makes the key differ from the stored one. OK then answers with exactly
            // one success alert and saves the key to the settings.
            area.Value = "KEY-" + System.Guid.NewGuid();
            Assert.Equal("alert('Conversation recording successfully configured', 'Message');", Host.Button(control, "OK").Click().Response.Scripts.Single());
            Assert.Equal(area.Value, OzConfigManager.Instance.Select<OzConf_CallRecording>("Call recording", out _).RSAKeyForCallRecording);
            // Pressing OK again with the key already stored sends back no script.
            Assert.Empty(Host.Button(control, "OK").Click().Response.Scripts);
        }

        [Fact]
        public void RecordingControlSplitsTheFormFromTheKeyAndRecordingTabsAndAGeneratedKeyCanBeSet()
        {
            Started(false);
            var control = new OzGPC_ChatServer_CallRecording();
            // The form takes 40 and the tabs 60 of the split, and the second separator is 9 wide
            // with three colour stops.
            Assert.Equal(new[] { 40, 60 }, control.Ranges);
            Assert.Equal(9, control.SeparatorSizes[1]);
            Assert.Equal(new[] { "#f1f3f6", "#d6e1f5", "#f1f3f6" }, control.SeparatorColors[1].Colors.Select(c => c.Color.Html));
            var set = Assert.IsType<OzGPC_ChatServer_SetCallRecording>(control.Children.First());
            // Each tab becomes an array of its children: index 0 holds the title label and index 1
            // holds the tab's content control.
            var tabs = control.Children.Last().Children.Select(t => t.Children.ToArray()).ToArray();
            Assert.Equal(new[] { "RSA keys", "Recordings" }, tabs.Select(t => Host.Find<OzGPC_Label>(t[0]).Text));
            Assert.IsType<OzGPC_GWF4Conversation>(tabs[1][1]);

            var generator = Assert.IsType<OzGPC_RSAKeyGenerator>(tabs[0][1]);
            // After Generate, the private key PEM is loaded into an RSA object and its public key
            // is exported. It must equal the shown public key, which shows the two belong
            // together.
            Host.Button(generator, "Generate").Click();
            using (var rsa = RSA.Create())
            {
                rsa.ImportFromPem(generator.PrivateKey.Value);
                Assert.Equal(rsa.ExportSubjectPublicKeyInfoPem(), generator.PublicKey.Value);
            }

            // Two IndexB calls take the settings control past the introduction, so its text area
            // and OK button exist.
            control.IndexB(Request());
            control.IndexB(Request());
            // The generated public key is pasted into the form and saved with OK; the stored
            // setting must then equal it.
            Host.Find<OzGPC_TextArea>(set).Value = generator.PublicKey.Value;
            Host.Button(set, "OK").Click();
            Assert.Equal(generator.PublicKey.Value, OzConfigManager.Instance.Select<OzConf_CallRecording>("Call recording", out _).RSAKeyForCallRecording);
        }
    }
}
