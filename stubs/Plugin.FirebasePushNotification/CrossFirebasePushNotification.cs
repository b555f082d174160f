// Stand-in for Plugin.FirebasePushNotification's shared API (the plugin is not served): a push client that keeps
// its subscribed topics and hands a data message to the app's handlers only when its topic is subscribed.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; }

        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; }

        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
    }

    public class FirebasePushNotificationResponseEventArgs : FirebasePushNotificationDataEventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) : base(data) { }
    }

    public interface IFirebasePushNotification
    {
        string Token { get; }
        string[] SubscribedTopics { get; }
        void Subscribe(string topic);
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;
    }

    public class FirebasePushNotificationClient : IFirebasePushNotification
    {
        readonly HashSet<string> topics = new HashSet<string>();

        public string Token { get; private set; }

        public string[] SubscribedTopics
        {
            get { lock (topics) return new List<string>(topics).ToArray(); }
        }

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationAction;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;

        public void Subscribe(string topic)
        {
            lock (topics) topics.Add(topic);
            Console.WriteLine("Push: subscribed to topic \"" + topic + "\"");
        }

        /// <summary>Gives the client a fresh registration token, as the messaging service does at start.</summary>
        public void RefreshToken()
        {
            Token = Guid.NewGuid().ToString("N");
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(Token));
        }

        bool IsSubscribed(string topic)
        {
            lock (topics) return topics.Contains(topic);
        }

        /// <summary>Delivers a data message sent to a topic; returns whether it reached the app.</summary>
        public bool Deliver(string topic, IDictionary<string, object> data)
        {
            if (!IsSubscribed(topic)) return false;
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
            return true;
        }

        /// <summary>Opens (taps) a notification that came on a topic; returns whether it reached the app.</summary>
        public bool Open(string topic, IDictionary<string, object> data)
        {
            if (!IsSubscribed(topic)) return false;
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
            return true;
        }
    }

    public static class CrossFirebasePushNotification
    {
        static readonly FirebasePushNotificationClient current = new FirebasePushNotificationClient();

        public static IFirebasePushNotification Current => current;

        public static FirebasePushNotificationClient Client => current;
    }
}
