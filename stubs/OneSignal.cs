// Stand-in for the OneSignal push service's SDK: StartInit(...).HandleNotificationOpened(...).EndInit()
// registers the app id, writes it to the output and keeps the handler. No notification is sent.
public class OSNotificationOpenedResult { }

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    /// <summary>The app id that EndInit registered.</summary>
    public static string appId;

    public static NotificationOpened notificationOpened;

    public static UnityBuilder StartInit(string appId, string googleProjectNumber) => new UnityBuilder { appId = appId };

    public class UnityBuilder
    {
        internal string appId;
        private NotificationOpened opened;

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            opened = handler;
            return this;
        }

        public void EndInit()
        {
            OneSignal.appId = appId;
            notificationOpened = opened;
            UnityEngine.Debug.Log("OneSignal: registered app " + appId);
        }
    }
}
