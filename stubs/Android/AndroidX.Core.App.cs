// Stand-in of AndroidX for this project: notification manager, notification builders and remote input, kept in memory.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        private static readonly NotificationManagerCompat instance = new NotificationManagerCompat();

        private readonly Dictionary<int, Notification> notifications = new Dictionary<int, Notification>();
        private readonly List<NotificationChannel> channels = new List<NotificationChannel>();

        private NotificationManagerCompat()
        {
        }

        public IReadOnlyDictionary<int, Notification> Notifications => notifications;
        public IList<NotificationChannel> NotificationChannels => channels;
        public static NotificationManagerCompat From(Context context) => instance;

        public void Notify(int id, Notification notification)
        {
            notifications[id] = notification;
        }

        public void Cancel(int id)
        {
            notifications.Remove(id);
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            var index = channels.FindIndex(c => c.Id == channel.Id);
            if (index < 0)
            {
                channels.Add(channel);
            }
            else
            {
                channels[index] = channel;
            }
        }
    }

    public class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification notification;

            public Builder(Context context, string channelId)
            {
                notification = new Notification { ChannelId = channelId, Actions = new Action[0] };
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                notification.LargeIcon = icon;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                notification.Style = style;
                return this;
            }

            public Builder SetColor(int argb)
            {
                notification.Color = argb;
                return this;
            }

            public Builder AddAction(Action action)
            {
                notification.Actions = notification.Actions.Append(action).ToArray();
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetDeleteIntent(PendingIntent intent)
            {
                notification.DeleteIntent = intent;
                return this;
            }

            /// <summary>
            /// Returns the same object on every call, so later builder calls change notifications
            /// already built, unlike AndroidX, which builds a new one each time.
            /// </summary>
            public Notification Build() => notification;
        }

        public class Style
        {
        }

        public class MessagingStyle : Style
        {
            public MessagingStyle(string userDisplayName)
            {
                UserDisplayName = userDisplayName;
            }

            public string UserDisplayName { get; }
            public IList<Message> Messages { get; } = new List<Message>();

            public MessagingStyle AddMessage(Message message)
            {
                Messages.Add(message);
                return this;
            }

            public class Message
            {
                public Message(string text, long timestamp, string sender)
                {
                    Text = text;
                    Timestamp = timestamp;
                    Sender = sender;
                }

                public string Text { get; }
                public long Timestamp { get; }
                public string Sender { get; }
            }
        }

        public class Action
        {
            public const int SemanticActionReply = 1;
            public const int SemanticActionMarkAsRead = 2;
            private RemoteInput[] remoteInputs;

            private Action()
            {
            }

            public int Icon { get; private set; }
            public string Title { get; private set; }
            public PendingIntent ActionIntent { get; private set; }
            public int SemanticAction { get; private set; }
            public bool ShowsUserInterface { get; private set; }

            public RemoteInput[] GetRemoteInputs() => remoteInputs;

            public class Builder
            {
                private readonly Action action = new Action();
                private readonly List<RemoteInput> remoteInputs = new List<RemoteInput>();

                public Builder(int icon, string title, PendingIntent intent)
                {
                    action.Icon = icon;
                    action.Title = title;
                    action.ActionIntent = intent;
                }

                public Builder SetSemanticAction(int semanticAction)
                {
                    action.SemanticAction = semanticAction;
                    return this;
                }

                public Builder SetShowsUserInterface(bool showsUserInterface)
                {
                    action.ShowsUserInterface = showsUserInterface;
                    return this;
                }

                public Builder AddRemoteInput(RemoteInput remoteInput)
                {
                    remoteInputs.Add(remoteInput);
                    return this;
                }

                public Action Build()
                {
                    action.remoteInputs = remoteInputs.ToArray();
                    return action;
                }
            }
        }
    }

    public class RemoteInput
    {
        private RemoteInput(string resultKey)
        {
            ResultKey = resultKey;
        }

        public string ResultKey { get; }

        /// <summary>
        /// The remote inputs are ignored and the whole bundle is stored as one extra, unlike
        /// AndroidX, which keeps each result under its input's key in the intent's clip data.
        /// </summary>
        public static void AddResultsToIntent(RemoteInput[] remoteInputs, Intent intent, Android.OS.Bundle results)
        {
            intent.PutExtra(Android.App.RemoteInput.ResultsKey, results);
        }

        public class Builder
        {
            private readonly string resultKey;

            public Builder(string resultKey)
            {
                this.resultKey = resultKey;
            }

            public RemoteInput Build() => new RemoteInput(resultKey);
        }
    }
}
