/*
 * Shows Android chat notifications for the logged-in chat user and carries out the notification's
 * reply, mark-as-read, open and dismiss actions. Browser login and logout callbacks set the
 * current account and subscribe to or unsubscribe from conversation events. New incoming messages
 * then build a messaging-style notification, and a viewed message removes it. Each notification
 * action is a broadcast to the receiver, which relays it to the service; the service passes it
 * back here through the callback registered in DoStart. Conversation ids map to a small pool of
 * notification ids, all guarded by a lock on that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.App;
using Ozeki.Platform.Ext.Android;
using Action = System.Action;
using Application = Android.App.Application;
using Context = Android.Content.Context;
using Intent = Android.Content.Intent;
using Message = Ozeki.OzMessage;
using MessagingStyleMessage = AndroidX.Core.App.NotificationCompat.MessagingStyle.Message;

namespace Ozeki.Droid
{
    public class OzFeatureP2PAndroid : OzFeature
    {
        private const string LOG_TAG = "Ozeki_OzFeatureP2PAndroid";
            
        private const string ACTION_OPEN_CHAT = "OPEN_CONVERSATION";
        private const string ACTION_CANCEL = "CANCEL_NOTIFICATION";
        private const string ACTION_REPLY = "REPLY";
        private const string ACTION_MARK_AS_READ = "MARK_AS_READ";
        private const string EXTRA_CONVERSATION_ID_KEY = "conversation_id";
        private const string REMOTE_INPUT_RESULT_KEY = "reply_input";

        private const string NotificationChannel_Chats = "OzekiNotifChannel_Chats";

        /// <summary>
        /// Notification ids are drawn from 100 up to 114, one per conversation, giving at most 15
        /// chat notifications at once.
        /// </summary>
        private const int ID_CHAT_NOTIFICATON_START = 100;
        private const int MAX_CHAT_NOTIFICATION_COUNT = 15;

        /// <summary>
        /// Created once from the application context when the singleton is constructed, and used
        /// for every notify and cancel call.
        /// </summary>
        private readonly AndroidX.Core.App.NotificationManagerCompat _notifManager = 
            AndroidX.Core.App.NotificationManagerCompat.From(Application.Context);
        
        //
        // Current user
        //

        private OzChatAccount? _myself = null;
        
        //
        // Notification id management
        //
        
        private Dictionary<string, int> _notificationIdsByConversationId = new Dictionary<string, int>();

        /// <summary>
        /// Reuses an existing id for the conversation; otherwise it takes the lowest free id in the
        /// pool. Example: with A mapped to 100 and B to 101, C gets 102; after B is cancelled, D
        /// gets 101. Returns -1 when all 15 ids are taken.
        /// </summary>
        private int getOrRegisterNotificationId(string conversationId)
        {
            lock (_notificationIdsByConversationId)
            {
                if (_notificationIdsByConversationId.ContainsKey(conversationId))
                {
                    return _notificationIdsByConversationId[conversationId];
                }

                // Snapshot of the taken ids, scanned linearly; the pool has only 15 slots, so this
                // stays small.
                var usedIds = _notificationIdsByConversationId.Values.ToArray();
                for (var i = 0; i < MAX_CHAT_NOTIFICATION_COUNT; i++)
                {
                    var newId = ID_CHAT_NOTIFICATON_START + i;
                    if (usedIds.Contains(newId))
                    {
                        continue;
                    }

                    _notificationIdsByConversationId.Add(conversationId, newId);
                    return newId;
                }

                return -1;
            }
        }

        /// <summary>
        /// Removing the mapping before cancelling frees the id for reuse by another conversation;
        /// an unknown id is ignored.
        /// </summary>
        private void cancelNotification(string conversationId)
        {
            lock (_notificationIdsByConversationId)
            {
                if (!_notificationIdsByConversationId.ContainsKey(conversationId))
                {
                    return;
                }

                var notificationId = _notificationIdsByConversationId[conversationId];
                _notificationIdsByConversationId.Remove(conversationId);
                _notifManager.Cancel(notificationId);
            }
        }

        /// <summary>
        /// Ids are copied out before clearing so each posted notification can still be cancelled
        /// after the map is emptied.
        /// </summary>
        private void cancelNotifications()
        {
            lock (_notificationIdsByConversationId)
            {
                var notificationIds = _notificationIdsByConversationId.Values.ToArray();
                _notificationIdsByConversationId.Clear();
                foreach (var id in notificationIds)
                {
                    _notifManager.Cancel(id);
                }
            }
        }

        //
        // Notifications
        //

        private void showNotification(string conversationId, List<Message> messagesUnviewed, OzFriend myself)
        {
            // Each unviewed message becomes one line of the messaging style, shown in the order of
            // the list passed in.
            var messages = messagesUnviewed.Select(convertToAndroidMessage).ToArray();
            var style = new NotificationCompat.MessagingStyle(myself.GetName());
            foreach (var message in messages)
            {
                style.AddMessage(message);
            }

            var context = Application.Context;
            // The notification carries reply and mark-as-read buttons, opens the chat on tap and
            // reports dismissal, all through broadcasts to the notification receiver.
            Notification notification =
                new NotificationCompat.Builder(context, NotificationChannel_Chats)
                    .SetSmallIcon(Android.Resource.Drawable.StatNotifyChat)
                    .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Mipmap.square))
                    .SetStyle(style)
                    .SetColor((int)new Color(13840175))
                    .AddAction(createActionReply(context, conversationId))
                    .AddAction(createActionMarkAsRead(context, conversationId))
                    .SetContentIntent(createPendingIntentOpenChat(context, conversationId))
                    .SetDeleteIntent(createPendingIntentRemoveNotification(context, conversationId))
                    .Build();

            // The notification is built before the id is known; with no free id the result is
            // dropped and nothing is posted.
            var notificationId = getOrRegisterNotificationId(conversationId);
            if(notificationId < ID_CHAT_NOTIFICATON_START){
                return;
            }
            _notifManager.Notify(notificationId, notification);
        }

        private MessagingStyleMessage convertToAndroidMessage(Message message)
        {
            // The sender's display name comes from the message's origin connection and address.
            var sender = new OzFriend(message.FromConnection, message.FromAddress);
            return new MessagingStyleMessage(getMessageText(message), OzDateTime.DateTimeToUnix(message.CreateDate), sender.GetName());
        }

        /// <summary>
        /// Plain text is returned unchanged when it does not decode as a system message; a file
        /// message shows its content parameter, and any other system command shows as an empty
        /// line.
        /// </summary>
        private static string getMessageText(Message message)
        {
            var ozMessage = OzMessageSystem.Decode(message.Text);
            if (ozMessage == null)
            {
                return message.Text;
            }

            if (ozMessage.Command == "FILE_MESSAGE")
            {
                if (ozMessage.Params.TryGetValue("CONTENT", out var content))
                {
                    return "New file: " + content;
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// The reply, mark-as-read, open and dismiss pending intents share one request code per
        /// conversation. Android tells pending intents apart by action and target, not by extras,
        /// so the four stay distinct. UpdateCurrent refreshes their extras on reuse.
        /// </summary>
        private static NotificationCompat.Action createActionReply(Context context, string conversationId)
        {
            var intent = createIntent(context, ACTION_REPLY, conversationId);
            var pendingIntent = PendingIntent.GetBroadcast(context, conversationId.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);
            // No icon resource is given. Not showing user interface lets the reply be handled in
            // the background, and the remote input adds an inline text field whose result is read
            // back under REMOTE_INPUT_RESULT_KEY.
            return new NotificationCompat.Action.Builder(-1, "Reply", pendingIntent)
                .SetSemanticAction(NotificationCompat.Action.SemanticActionReply)
                .SetShowsUserInterface(false)
                .AddRemoteInput(createRemoteInputReply(context))
                .Build();
        }

        private static AndroidX.Core.App.RemoteInput createRemoteInputReply(Context context)
        {
            return new AndroidX.Core.App.RemoteInput.Builder(REMOTE_INPUT_RESULT_KEY)
                .Build();
        }

        private static NotificationCompat.Action createActionMarkAsRead(Context context, string conversationId)
        {
            var intent = createIntent(context, ACTION_MARK_AS_READ, conversationId);
            var pendingIntent = PendingIntent.GetBroadcast(context, conversationId.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);
            return new NotificationCompat.Action.Builder(-1, "Mark as Read", pendingIntent)
                .SetSemanticAction(NotificationCompat.Action.SemanticActionMarkAsRead)
                .SetShowsUserInterface(false)
                .Build();
        }

        private static PendingIntent createPendingIntentOpenChat(Context context, string conversationId)
        {
            var intent = createIntent(context, ACTION_OPEN_CHAT, conversationId);
            return PendingIntent.GetBroadcast(context, conversationId.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);
        }

        private static PendingIntent createPendingIntentRemoveNotification(Context context, string conversationId)
        {
            var intent = createIntent(context, ACTION_CANCEL, conversationId);
            return PendingIntent.GetBroadcast(context, conversationId.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);
        }

        /// <summary>
        /// Every action targets the notification broadcast receiver, with the action name selecting
        /// the handler and the conversation id as an extra.
        /// </summary>
        private static Intent createIntent(Context context, string action, string conversationId)
        {
            var intent = new Intent(context, typeof(OzChatNotificationBroadcastReceiver));
            intent.SetAction(action);
            intent.PutExtra(EXTRA_CONVERSATION_ID_KEY, conversationId);
            return intent;
        }

        //
        // Notification actions
        //

        private void handleChatNotificationAction(Bundle bundle)
        {
            // The bundle comes from the broadcast receiver, which stores the original intent under
            // its PARCELABLE_DATA key.
            var intent = bundle.GetParcelable(OzChatNotificationBroadcastReceiver.PARCELABLE_DATA) as Intent;
            if (intent == null)
            {
                OzLog.Error(LOG_TAG, "Failed to handle chat notification action. Bundle does not contain data.");
                return;
            }

            var conversationId = intent.GetStringExtra(EXTRA_CONVERSATION_ID_KEY);
            if (conversationId == null)
            {
                OzLog.Error(LOG_TAG, "Failed to handle chat notification action. Intent does not contain conversation id.");
                return;
            }

            // Only the four actions created in this class are handled; any other action is
            // silently ignored.
            switch (intent.Action)
            {
                case ACTION_OPEN_CHAT:
                    handleActionOpenChat(conversationId);
                    break;
                
                case ACTION_CANCEL:
                    handleActionCancel(conversationId);
                    break;

                case ACTION_MARK_AS_READ:
                    handleActionMarkAsRead(conversationId);
                    break;

                case ACTION_REPLY:
                    // Reads the text the user typed in the notification's inline reply field.
                    var message = Android.App.RemoteInput.GetResultsFromIntent(intent).GetString(REMOTE_INPUT_RESULT_KEY);
                    handleActionReply(conversationId, message);
                    break;
            }
        }

        private void handleActionOpenChat(string conversationId)
        {
            // The notification is gonna disappear after it is clicked.
            // It has to be removed, so it does not stay when another friend send a chat message.
            cancelNotification(conversationId);

            // NewTask is needed because the activity is started from the application context
            // rather than an activity; SingleTop reuses the browser activity if it is already on
            // top.
            var intent = new Intent(Application.Context, typeof(OzBrowserActivity));
            intent.SetFlags(Android.Content.ActivityFlags.SingleTop | Android.Content.ActivityFlags.NewTask);
            intent.PutExtra("url", getUrlFriendList());
            // The conversation id is wrapped in single quotes to form a JavaScript string argument
            // for the page's OpenConversation function.
            intent.PutExtra("javascript", 
                OzBrowserActivity.ExecuteJS_IfDefined("OpenConversation", "'" + conversationId + "'"));
            Application.Context.StartActivity(intent);
        }

        private string getUrlFriendList()
        {
            // The trailing slash is trimmed so appending "/?a=" never yields a double slash; the
            // random suffix keeps the page from being served from cache.
            return OzKernelService.GetChatGuiUrl().TrimEnd('/') + "/?a=" + OzHttpUtility.UrlEncode("Chat client home") +
                   OzCommonStrings.NoCacheRandomString();
        }

        private void handleActionCancel(string conversationId)
        {
            cancelNotification(conversationId);
        }

        private void handleActionMarkAsRead(string conversationId)
        {
            // The notification is removed first, so it disappears even when the conversation or
            // user lookup below fails.
            cancelNotification(conversationId);

            var conversation = OzConversationManagerLocal.Instance[conversationId];
            if (conversation == null)
            {
                OzLog.Error(LOG_TAG,
                    "Failed to mark massage as read. Cannot find conversation with id " + conversationId);
                return;
            }

            if (_myself == null)
            {
                OzLog.Error(LOG_TAG, "Failed to mark message as read. No user logged in.");
                return;
            }

            showText("Marking massage as read...");
            markAsRead(conversation, _myself.ToFriend());
        }

        private void handleActionReply(string conversationId, string text)
        {
            cancelNotification(conversationId);

            var conversation = OzConversationManagerLocal.Instance[conversationId];
            if (conversation == null)
            {
                OzLog.Error(LOG_TAG, "Failed to reply to message. Cannot find conversation with id " + conversationId);
                return;
            }

            if (_myself == null)
            {
                OzLog.Error(LOG_TAG, "Failed to reply to message. No user logged in.");
                return;
            }

            showText("Sending message...");
            // Replying also marks the conversation as read, so the answered messages do not notify
            // again.
            markAsRead(conversation, _myself.ToFriend());
            reply(conversation, _myself.ToFriend(), text);
        }

        private void markAsRead(OzConversation conversation, OzFriend myself)
        {
            conversation.CreateViewReport_ViewedOnGUI(myself);
        }

        private void reply(OzConversation conversation, OzFriend myself, string text)
        {
            // The new message is appended to the local conversation before it is handed on for
            // sending to the peer-to-peer network.
            var mes = conversation.CreateOzMessage(myself);
            mes.Text = text;

            conversation.Messages.AppendItem(mes);

            conversation.CallOnMessageAddedFromGUI_SendToP2PNetwork(mes, false);
        }

        private void showText(string text)
        {
            runOnUIThread(() => { Toast.MakeText(Application.Context, text, ToastLength.Long).Show(); });
        }

        /// <summary>
        /// Toasts need a thread with a looper, so the action is posted to a handler on the main
        /// looper and runs later, not inline.
        /// </summary>
        private void runOnUIThread(Action action)
        {
            // Get UI thread
            var looper = Application.Context.MainLooper;
            var handler = new Handler(looper);
            handler.Post(action);
        }

        //
        // Notification triggers
        //

        private void conversationManagerLocal_OnMessageAdded(object sender,
            OzEventArgs<OzConversation, OzMessage> e)
        {
            // No notification is posted while the chat page is in the foreground.
            if (OzFeatureBrowser.Instance.Browser.IsBrowserWindowActive)
            {
                return;
            }

            // A logout on another thread may clear _myself while this runs.
            var myself = _myself;
            if (myself == null)
            {
                return;
            }

            // Only messages sent by someone else directly to the logged-in user produce a
            // notification.
            if (e.Item2.FromConnection == myself.NameAtDomain)
            {
                return;
            }

            if (e.Item2.ToConnection != myself.NameAtDomain)
            {
                return;
            }

            // Up to 15 unviewed messages are fetched for the user; the list is reversed before
            // display, and an empty result posts nothing.
            var messages = OzConversationManagerLocal.Instance[e.Item1.ID].GetUnviewedMessagesForParticipant(myself.ToFriend(), MAX_CHAT_NOTIFICATION_COUNT);
            if (messages.Count == 0)
            {
                return;
            }

            messages.Reverse();
            showNotification(e.Item1.ID, messages, myself.ToFriend());
        }

        private void conversationManagerLocal_OnMessageViewed(object sender,
            OzEventArgs<OzConversation, OzMessage, OzFriend> e)
        {
            // Skipped while the chat page is active; otherwise a viewed message addressed to the
            // user clears that conversation's notification.
            if (OzFeatureBrowser.Instance.Browser.IsBrowserWindowActive)
            {
                return;
            }

            var myself = _myself;
            if (myself == null)
            {
                return;
            }

            if (e.Item2.FromConnection == myself.NameAtDomain)
            {
                return;
            }

            if (e.Item2.ToConnection != myself.NameAtDomain)
            {
                return;
            }

            cancelNotification(e.Item1.ID);
        }

        //
        // Start & Stop
        //

        protected override void DoStart()
        {
            // The channel must exist before any notification is posted to it. The callback id is
            // the same What code the broadcast receiver sends, which links notification actions to
            // this class.
            base.DoStart();

            createNotificationChannel();
            OzFeatureAndroid.Instance.RegisterCallback(OzChatNotificationBroadcastReceiver.MSG_CHAT_NOTIFICATION, handleChatNotificationAction);
            OzFeatureAndroid.Instance.OnActivityStateModified += featureAndroid_OnActivityStateModified;
            OzFeatureBrowser.Instance.Browser.OnBrowserCallback += browser_OnBrowserCallback;
        }

        private void createNotificationChannel()
        {
            // High importance lets chat notifications show as heads-up alerts on devices that
            // support them.
            var chatsChannel = new NotificationChannel(
                NotificationChannel_Chats, 
                "Chats", 
                NotificationImportance.High);

            _notifManager.CreateNotificationChannel(chatsChannel);
        }

        /// <summary>
        /// All chat notifications are cleared when the app's activity reports it is stopping; other
        /// states are ignored.
        /// </summary>
        private void featureAndroid_OnActivityStateModified(object sender, OzActivityState e)
        {
            if (e != OzActivityState.Stopping)
            {
                return;
            }

            cancelNotifications();
        }

        private void browser_OnBrowserCallback(object sender, OzEventArgs<OzBCM> e)
        {
            if (e.Item.Command == OzBCMCommandTypes.SuccessfulLogin)
            {
                // Any previous user is logged out first, so conversation handlers are never
                // subscribed twice across consecutive logins.
                var info = (OzBCM_SuccessfulLogin)e.Item;
                handleUserLogout();
                handleUserLogin(info.Domain, info.UserName);
                return;
            }

            if (e.Item.Command == OzBCMCommandTypes.WebInterfaceLogout)
            {
                handleUserLogout();
                return;
            }
        }

        /// <summary>
        /// Handlers are detached before the user is cleared, and posted notifications are removed
        /// last.
        /// </summary>
        protected override void DoStop()
        {
            base.DoStop();

            OzFeatureAndroid.Instance.UnregisterCallback(OzChatNotificationBroadcastReceiver.MSG_CHAT_NOTIFICATION);
            OzFeatureAndroid.Instance.OnActivityStateModified -= featureAndroid_OnActivityStateModified;
            OzFeatureBrowser.Instance.Browser.OnBrowserCallback -= browser_OnBrowserCallback;

            handleUserLogout();
            cancelNotifications();
        }

        /// <summary>
        /// Empty domain or user name is ignored. Otherwise the session cookie must match, and the
        /// chat account must be found, before conversation events are subscribed.
        /// </summary>
        private void handleUserLogin(string domain, string username)
        {
            if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(username))
            {
                return;
            }

            // An "@" inside the user name is replaced so the id keeps a single "@", e.g. user
            // "a@b" on domain "d" becomes "a[at]b@d".
            var nameAtDomain = username.Replace("@", "[at]") + "@" + domain;
            if (!validateUser(domain, username))
            {
                showText("Chat notifications turned off");
                OzLog.Warn(LOG_TAG, "Chat notifications turned off. User validation failed: " + nameAtDomain);
                return;
            }

            // _myself is assigned before the check, so a failed lookup leaves it null and no
            // handlers are subscribed.
            _myself = OzChatAccountManager.Instance.FindChatAccount(nameAtDomain);
            if (_myself == null)
            {
                showText("Chat notifications turned off");
                OzLog.Warn(LOG_TAG, "Chat notifications turned off. Cannot find user: " + nameAtDomain);
                return;
            }

            OzConversationManagerLocal.Instance.OnMessageAdded += conversationManagerLocal_OnMessageAdded;
            OzConversationManagerLocal.Instance.OnMessageViewed += conversationManagerLocal_OnMessageViewed;
        }

        /// <summary>
        /// Checks the chat page's cookies for the session-id cookie and requires that session to
        /// exist with the same user and domain. Only the first matching cookie decides; no cookies
        /// or no session cookie gives false.
        /// </summary>
        private bool validateUser(string domain, string username)
        {
            var cookies = CookieManager.Instance.GetCookie(OzKernelService.GetChatGuiUrl());
            if (cookies == null)
            {
                return false;
            }

            foreach (var cookie in cookies.Split("; ", StringSplitOptions.RemoveEmptyEntries))
            {
                if (!cookie.StartsWith(OzHttpSessionManager.SessionIDCookieName + "="))
                {
                    continue;
                }

                // Skips the cookie name and the "=" sign to leave just the session id.
                var sessionId = cookie.Substring(OzHttpSessionManager.SessionIDCookieName.Length + 1);
                var session = OzHttpSessionManager.Instance.Find(sessionId);
                if (session == null)
                {
                    return false;
                }
                
                if (session.UserID != username)
                {
                    return false;
                }
                
                if (session.Domain != domain)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handlers are removed only when a user is set, which matches handleUserLogin, the only
        /// place that subscribes them after setting _myself.
        /// </summary>
        private void handleUserLogout()
        {
            if (_myself == null)
            {
                return;
            }

            OzConversationManagerLocal.Instance.OnMessageAdded -= conversationManagerLocal_OnMessageAdded;
            OzConversationManagerLocal.Instance.OnMessageViewed -= conversationManagerLocal_OnMessageViewed;
            _myself = null;
        }

        private static OzFeatureP2PAndroid? _instance = null;

        private static readonly object _sync = new object();

        /// <summary>
        /// Double-checked locking: the unlocked read serves the common case, and the second check
        /// under the lock stops two threads from each creating an instance.
        /// </summary>
        public static OzFeatureP2PAndroid Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzFeatureP2PAndroid();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private so the Instance property is the only way to get the feature.
        /// </summary>
        private OzFeatureP2PAndroid()
        {
        }
    }
}
