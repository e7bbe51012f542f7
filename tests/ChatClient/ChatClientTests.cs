/*
 * Drives the Android chat client end to end through xUnit: launching the app, turning chat
 * notifications on and off by login, posting messaging-style notifications for incoming chat
 * messages, and handling their tap, dismiss, mark-as-read and reply actions, including failure
 * paths. Device stands for the launcher, the browser and the user, and Chat feeds messages into a
 * conversation held by the local conversation manager. Every test shares the one launched
 * activity, the notification manager, Toast.Shown, Log.Lines and the P2P Sent list, so parallel
 * runs are disabled, and tests take counts before acting and check only what was added after them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.App;
using ObleRo;
using Ozeki;
using Ozeki.Droid;
using Ozeki.Platform.Ext.Android;
using Xunit;
using RemoteInput = AndroidX.Core.App.RemoteInput;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChatClient.Tests
{
    // The steps of the device, the network and the user, as the tests take them.
    internal static class Device
    {
        /// <summary>
        /// Set by the first Launch and kept for every later test, so the app is started only once
        /// per run.
        /// </summary>
        private static MainActivity activity;

        /// <summary>
        /// Keyed by notification ID and read afresh on each access from the notification manager of
        /// the application context.
        /// </summary>
        public static IReadOnlyDictionary<int, Notification> Posted => NotificationManagerCompat.From(Application.Context).Notifications;

        // The launcher starts the app, once.
        public static MainActivity Launch()
        {
            if (activity == null)
            {
                Application.Context.StartActivity(new Intent(Application.Context, typeof(MainActivity)));
                // Single throws unless exactly one MainActivity is running after the start.
                activity = Activity.Running.OfType<MainActivity>().Single();
            }

            return activity;
        }

        // The browser reports a login while the chat GUI's cookie holds that session (no cookie for null).
        public static void BrowserLogin(string user, string session)
        {
            Launch();
            // Cookies are cleared first, so that a null session really leaves no cookie from an
            // earlier login.
            CookieManager.Instance.RemoveAllCookie();
            if (session != null)
            {
                // The session ID goes into a cookie on the chat GUI URL under the session
                // manager's cookie name, so the login handler can read it from there.
                CookieManager.Instance.SetCookie(OzKernelService.GetChatGuiUrl(), OzHttpSessionManager.SessionIDCookieName + "=" + session);
            }

            // The callback reports the user at "localhost"; the login test expects notifications
            // to turn on only when this matches the user and domain of the cookie's session.
            OzFeatureBrowser.Instance.Browser.CallOnBrowserCallback(new OzBCM_SuccessfulLogin { Domain = "localhost", UserName = user });
        }

        // A user with a chat account logs in; gives the account's name.
        public static string Login(string user)
        {
            // The user's "@" becomes "[at]" so the account name keeps a single "@": "ann@home"
            // gives "ann[at]home@localhost".
            var account = new OzChatAccount { NameAtDomain = user.Replace("@", "[at]") + "@localhost" };
            OzChatAccountManager.Instance.Add(account);
            // The account is added before the login and the session is created for the same user
            // at "localhost", the matching case.
            BrowserLogin(user, OzHttpSessionManager.Instance.Create(user, "localhost").ID);
            return account.NameAtDomain;
        }

        public static void Logout() => OzFeatureBrowser.Instance.Browser.CallOnBrowserCallback(new OzBCM { Command = OzBCMCommandTypes.WebInterfaceLogout });

        // The user types a reply in the notification and sends it.
        public static void Reply(PendingIntent intent, string text)
        {
            var results = new Bundle();
            results.PutString("reply_input", text);
            var fillIn = new Intent();
            // Puts the text in the result bundle under "reply_input", the key the Reply action
            // declares, and attaches it to the fill-in intent as the system does when a user
            // replies.
            RemoteInput.AddResultsToIntent(new[] { new RemoteInput.Builder("reply_input").Build() }, fillIn, results);
            // Sending with the fill-in intent merges the typed reply into the pending intent's own
            // intent.
            intent.Send(Application.Context, 0, fillIn);
        }
    }

    // A conversation of the user with a friend, as the local conversation manager holds it.
    internal class Chat
    {
        public readonly string Me, Friend;
        public readonly OzConversation Conversation;

        public Chat(string me, string friend)
        {
            (Me, Friend) = (me, friend + "@localhost");
            var conversation = new OzConversation();
            conversation.Participants.Add(new OzFriend(Me, "127.0.0.1"));
            conversation.Participants.Add(new OzFriend(Friend, "127.0.0.1"));
            OzConversationManagerLocal.Instance.Add(conversation);
            // Read back from the manager by ID, so later calls act on the object that the manager
            // hands out.
            Conversation = OzConversationManagerLocal.Instance[conversation.ID];
        }

        // The posted notifications that show the friend's messages.
        public Notification[] Posted => Device.Posted.Values.Where(n => Messages(n).Any(m => m.Sender + "@localhost" == Friend)).ToArray();

        /// <summary>
        /// The cast throws if a notification was built with another style than MessagingStyle.
        /// </summary>
        public static IList<NotificationCompat.MessagingStyle.Message> Messages(Notification n) => ((NotificationCompat.MessagingStyle)n.Style).Messages;

        // A message arrives from the P2P network: from the friend to the user unless told otherwise.
        public OzMessage Receive(string text = "Hi", string from = null, string to = null)
        {
            // With no arguments the message goes from the friend to the user, from the address
            // 127.0.0.1.
            var message = new OzMessage { FromConnection = from ?? Friend, FromAddress = "127.0.0.1", ToConnection = to ?? Me, Text = text };
            // Delivered straight to the conversation's ReceiveMessage, without passing through the
            // P2P feature's Send.
            Conversation.ReceiveMessage(message);
            return message;
        }
    }

    public class ChatClientTests
    {
        /// <summary>
        /// Log lines are matched as level letter, "/", this tag and the message, as in "W/" + Tag +
        /// text.
        /// </summary>
        private const string Tag = "Ozeki_OzFeatureP2PAndroid: ";

        [Fact]
        public void LaunchAsksForTheRequiredPermissionsOnlyAndStartsTheKernelWithChats()
        {
            var launched = Device.Launch();
            Assert.Equal(("Chat Client", true), (launched.Title, launched.ChatButtonShown));
            // The platform also asks about the camera, the microphone and the contacts: not required here.
            Assert.Equal(new[]
            {
                "android.permission.RECEIVE_BOOT_COMPLETED", "android.permission.ACCESS_NETWORK_STATE",
                "android.permission.ACCESS_WIFI_STATE", "android.permission.INTERNET",
                "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE"
            }, Activity.RequestedPermissions);
            // Exactly one service must be running, and it must be a kernel service.
            var service = Assert.IsAssignableFrom<OzKernelService>(Assert.Single(Service.Running));
            Assert.Equal(("ObleRo.OzChatClientService", true, false), (service.GetType().FullName, service.IsForeground, service.Exported));
            // Only the first three log lines are compared; later lines may vary.
            Assert.Equal(new[]
            {
                "I/ChatClientMainActivity: Logging started", "I/ChatClientKernelService: Logging started", "D/APPDEBUG: Server: Ozeki 10"
            }, Log.Lines.Take(3));
            var channel = Assert.Single(NotificationManagerCompat.From(Application.Context).NotificationChannels);
            Assert.Equal(("Chats", NotificationImportance.High), (channel.Name, channel.Importance));
            Assert.Contains(OzChatNotificationBroadcastReceiver.MSG_CHAT_NOTIFICATION, OzFeatureAndroid.Instance.Callbacks);

            // Pressing the chat button must open the browser activity on the chat GUI URL as a
            // new, single-top task.
            launched.PressChat();
            var browser = Assert.IsType<OzBrowserActivity>(Activity.Running.Last());
            Assert.Equal((OzKernelService.GetChatGuiUrl(), ActivityFlags.SingleTop | ActivityFlags.NewTask), (browser.Intent.GetStringExtra("url"), browser.Intent.Flags));
        }

        [Fact]
        public void LoginTurnsNotificationsOnForTheSessionsUserOnlyAndLogoutOff()
        {
            // Login gives "ann[at]home@localhost"; the friend is "amy@localhost".
            var chat = new Chat(Device.Login("ann@home"), "amy");
            chat.Receive();
            Assert.Single(chat.Posted);

            // No cookie, a session of another user or domain, an unknown session, a user with no chat account.
            var sessions = OzHttpSessionManager.Instance;
            // Each case first logs in properly (so notifications are on), then reports a login
            // that does not match a chat account's session; each must turn notifications off with
            // one toast and one warning line.
            foreach (var (user, session) in new[]
            {
                ("ann@home", null), ("ann@home", sessions.Create("eve", "localhost").ID),
                ("ann@home", sessions.Create("ann@home", "elsewhere").ID), ("ann@home", "unknown"),
                ("nochat", sessions.Create("nochat", "localhost").ID)
            })
            {
                Device.Login("ann@home");
                var toasts = Toast.Shown.Count;
                Device.BrowserLogin(user, session);
                // This message arrives while notifications are off; the final check shows that
                // none of these "Hello?" texts were added.
                chat.Receive("Hello?");
                Assert.Equal("Chat notifications turned off", Assert.Single(Toast.Shown.Skip(toasts)));
                Assert.StartsWith("W/" + Tag + "Chat notifications turned off. ", Log.Lines.Last());
            }

            Device.Login("ann@home");
            // Logging out also turns notifications off: the message received afterwards is not
            // shown, and the one remaining notification still holds only "Hi".
            Device.Logout();
            chat.Receive("Hello?");
            Assert.Equal(new[] { "Hi" }, Chat.Messages(Assert.Single(chat.Posted)).Select(m => m.Text));
        }

        [Fact]
        public void MessagesToTheUserPostOneNotificationOfTheLast15UntilViewed()
        {
            var chat = new Chat(Device.Login("cat"), "cid");
            // 14 numbered texts, then a file message and a call make 16 messages in all.
            for (var i = 1; i <= 14; i++)
            {
                chat.Receive(i.ToString());
            }

            chat.Receive(OzMessageSystem.Encode("FILE_MESSAGE", new Dictionary<string, string> { ["CONTENT"] = "a.txt" }));
            var last = chat.Receive(OzMessageSystem.Encode("CALL", new Dictionary<string, string>()));

            var notification = Assert.Single(chat.Posted);
            Assert.Equal("OzekiNotifChannel_Chats", notification.ChannelId);
            var messages = Chat.Messages(notification);
            // Only the last 15 are shown: texts 2 to 14 (Range(2, 13)), the file message as "New
            // file: a.txt" and the call as an empty text; "1" is dropped.
            Assert.Equal(Enumerable.Range(2, 13).Select(i => i.ToString()).Append("New file: a.txt").Append(""), messages.Select(m => m.Text));
            // The last entry's timestamp is the call's creation time converted to Unix time.
            Assert.Equal(OzDateTime.DateTimeToUnix(last.CreateDate), messages.Last().Timestamp);
            Assert.Equal((Ozeki.Droid.Resource.Mipmap.square, 13840175), (notification.LargeIcon.ResourceId, notification.Color));
            Assert.Equal(new[] { "Reply", "Mark as Read" }, notification.Actions.Select(a => a.Title));
            // The Reply action's remote input uses "reply_input", the key that Device.Reply fills.
            Assert.Equal("reply_input", notification.Actions[0].GetRemoteInputs().Single().ResultKey);

            // Once the user views the conversation in the GUI, its notification is gone.
            chat.Conversation.CreateViewReport_ViewedOnGUI(new OzFriend(chat.Me, "127.0.0.1"));
            Assert.Empty(chat.Posted);
        }

        [Fact]
        public void OwnForeignBrowserActiveAnd16thChatPostNothingAndActivityStopCancelsAll()
        {
            var chat = new Chat(Device.Login("dan"), "dee");
            var browser = OzFeatureBrowser.Instance.Browser;
            var posted = Device.Posted.Count;
            try
            {
                // A note from the user to the user, a message to another connection and a message
                // while the browser window is active must each post nothing.
                chat.Receive("A note to myself", chat.Me, chat.Me);
                chat.Receive("Hi", chat.Friend, "dom@localhost");
                browser.IsBrowserWindowActive = true;
                chat.Receive();
                browser.IsBrowserWindowActive = false;
                Assert.Equal(posted, Device.Posted.Count);

                // Names the new chats from the current count on, so that the notifications already
                // posted plus these chats make 16: with 3 posted, chats "d3" to "d15" add 13.
                var chats = Enumerable.Range(posted, 16 - posted).Select(i => new Chat(chat.Me, "d" + i)).ToList();
                chats.ForEach(c => c.Receive());
                // Only 15 notifications exist, with IDs 100 to 114; the 16th chat gets none.
                Assert.Equal(Enumerable.Range(100, 15), Device.Posted.Keys.Order());
                Assert.Empty(chats.Last().Posted);
            }
            finally
            {
                browser.IsBrowserWindowActive = false;
                // The finally block clears the window flag even if an assert fails; stopping the
                // activity must cancel every notification.
                Device.Launch().Stop();
            }

            Assert.Empty(Device.Posted);
        }

        [Fact]
        public void TapOpensChatDismissCancelsMarkAsReadAndReplyMarkViewedAndReplySends()
        {
            var chat = new Chat(Device.Login("fay"), "fin");
            var newer = new Chat(chat.Me, "flo");
            chat.Receive();
            newer.Receive();
            // Tapping one chat's notification cancels that notification only; the other chat's
            // stays.
            Assert.Single(chat.Posted).ContentIntent.Send();
            Assert.Empty(chat.Posted);
            Assert.Single(newer.Posted);
            var browser = Assert.IsType<OzBrowserActivity>(Activity.Running.Last());
            Assert.Equal(ActivityFlags.SingleTop | ActivityFlags.NewTask, browser.Intent.Flags);
            // The browser opens the chat client home page, and its JavaScript extra opens the
            // tapped conversation by ID.
            Assert.StartsWith(OzKernelService.GetChatGuiUrl() + "?a=Chat+client+home&", browser.Intent.GetStringExtra("url"));
            Assert.Contains("OpenConversation('" + chat.Conversation.ID + "')", browser.Intent.GetStringExtra("javascript"));

            chat.Receive();
            // Dismissing the notification cancels it.
            Assert.Single(chat.Posted).DeleteIntent.Send();
            Assert.Empty(chat.Posted);

            var toasts = Toast.Shown.Count;
            chat.Receive();
            // Actions[1] is "Mark as Read": it cancels the notification and marks every message of
            // the conversation viewed.
            Assert.Single(chat.Posted).Actions[1].ActionIntent.Send();
            Assert.Empty(chat.Posted);
            Assert.All(chat.Conversation.Messages, m => Assert.True(m.Viewed));

            var lunch = chat.Receive("Lunch?");
            // The other chat gets a newer message first, so the reply must still reach the
            // conversation of the notification it came from.
            newer.Receive();
            // Replying marks the conversation read, adds the reply from the user to the friend,
            // and sends it as a chat PDU over P2P.
            Device.Reply(Assert.Single(chat.Posted).Actions[0].ActionIntent, "Yes");
            Assert.Empty(chat.Posted);
            Assert.Equal(new[] { "Marking massage as read...", "Sending message..." }, Toast.Shown.Skip(toasts));
            Assert.True(lunch.Viewed);
            var reply = chat.Conversation.Messages.Last();
            Assert.Equal((chat.Me, chat.Friend, "Yes"), (reply.FromConnection, reply.ToConnection, reply.Text));
            var pdu = Assert.IsType<OzPDU_U2U_ChatMessage>(OzFeatureP2P.Instance.Sent.Last());
            Assert.Equal((chat.Conversation.ID, chat.Me, chat.Friend, "Yes"), (pdu.ConversationID, pdu.FromConnection, pdu.ToConnection, pdu.Text));
        }

        [Fact]
        public void ActionsOnUnknownConversationsOrWithNoUserOnlyLogErrors()
        {
            var me = Device.Login("hal");
            var (read, replied) = (new Chat(me, "hue"), new Chat(me, "hux"));
            var messages = new[] { read.Receive(), replied.Receive() };
            var (toasts, sent) = (Toast.Shown.Count, OzFeatureP2P.Instance.Sent.Count);
            foreach (var action in new[] { "MARK_AS_READ", "REPLY" })
            {
                // The action of a notification of a conversation that this process does not hold.
                var intent = new Intent(Application.Context, typeof(OzChatNotificationBroadcastReceiver)).SetAction(action).PutExtra("conversation_id", "gone");
                // Device.Reply adds a "reply_input" result to both actions; mark-as-read is
                // expected to ignore it.
                Device.Reply(PendingIntent.GetBroadcast(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent), "Hello");
            }

            // The real action intents are taken while logged in and sent only after the logout.
            var markAsRead = Assert.Single(read.Posted).Actions[1].ActionIntent;
            var reply = Assert.Single(replied.Posted).Actions[0].ActionIntent;
            Device.Logout();
            markAsRead.Send();
            Device.Reply(reply, "Hello");

            // The last four log lines, with the error level, tag and "Failed to " stripped, must
            // be these four errors in this order.
            Assert.Equal(new[]
            {
                "mark massage as read. Cannot find conversation with id gone", "reply to message. Cannot find conversation with id gone",
                "mark message as read. No user logged in.", "reply to message. No user logged in."
            }, Log.Lines.TakeLast(4).Select(l => l.Replace("E/" + Tag + "Failed to ", "")));
            // None of the failures may toast or send a PDU, and no message may be marked viewed.
            Assert.Equal((toasts, sent), (Toast.Shown.Count, OzFeatureP2P.Instance.Sent.Count));
            Assert.All(messages, m => Assert.False(m.Viewed));
        }

        [Fact]
        public void ReceiverToastsWhenTheServiceIsUnknownOrNotRunning()
        {
            // A tap that reaches a process where no kernel service was started.
            var process = new AssemblyLoadContext(null, true);
            var dlls = new[] { "Android", "Ozeki.Platform", "Ozeki.Platform.Droid", "004_OzekiDroid" }
                .Select(n => process.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, n + ".dll"))).ToArray();
            // Typed as dynamic because types loaded in the other context are not the test's types,
            // so they cannot be cast to them.
            dynamic receiver = dlls[3].CreateInstance(typeof(OzChatNotificationBroadcastReceiver).FullName);
            // The receiver gets that copy's application context and an empty intent.
            receiver.OnReceive((dynamic)dlls[0].GetType("Android.App.Application").GetProperty("Context").GetValue(null), (dynamic)dlls[0].CreateInstance("Android.Content.Intent"));
            Assert.Equal(new[] { "Ozeki service is not available" }, dlls[0].GetType("Android.Widget.Toast").GetField("Shown").GetValue(null) as List<string>);
            // Unloading lets the other context's assemblies be collected.
            process.Unload();

            // A tap here while the kernel service is stopped.
            var chat = new Chat(Device.Login("ida"), "ivy");
            chat.Receive();
            var service = new Intent(Application.Context, OzKernelService.GetServiceClass(Application.Context));
            // With the kernel service stopped, a dismiss must only toast and leave the
            // notification posted.
            Application.Context.StopService(service);
            var toasts = Toast.Shown.Count;
            try
            {
                Assert.Single(chat.Posted).DeleteIntent.Send();
                Assert.Equal(new[] { "Ozeki service is not running" }, Toast.Shown.Skip(toasts));
                Assert.Single(chat.Posted);
            }
            finally
            {
                // Restarted in finally so later tests find the service running.
                Application.Context.StartService(service);
            }
        }

        [Fact]
        public void FeatureStopCancelsNotificationsAndUnhooks()
        {
            var chat = new Chat(Device.Login("jon"), "joe");
            chat.Receive();
            Assert.Single(chat.Posted);
            // Stopping the P2P Android feature must cancel all notifications and remove the chat
            // callback, so even after a new login messages post nothing.
            OzFeatureP2PAndroid.Instance.Stop();
            try
            {
                Assert.Empty(Device.Posted);
                Assert.DoesNotContain(OzChatNotificationBroadcastReceiver.MSG_CHAT_NOTIFICATION, OzFeatureAndroid.Instance.Callbacks);
                Device.Login("jon");
                chat.Receive();
                Assert.Empty(Device.Posted);
            }
            finally
            {
                // Restarted in finally so later tests get notifications again.
                OzFeatureP2PAndroid.Instance.Start();
            }
        }
    }
}
