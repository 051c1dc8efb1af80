// Stand-in for UTNotifications (local notifications), written from the game's calls: keeps the list of scheduled notifications.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    /// <summary>
    /// Manager.Instance only records notifications: scheduling replaces any entry with the same id,
    /// cancelling removes entries, and nothing is delivered. Initialize ignores its arguments and
    /// returns true.
    /// </summary>
    public class ScheduledNotification
    {
        public int id, triggerInSeconds, badgeNumber;
        public string title, text, notificationProfile;
        public IDictionary<string, string> userData;
    }

    public class Manager
    {
        public static Manager Instance { get; } = new Manager();

        public bool initialized;
        public readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();

        public event Action<string, string> OnSendRegistrationId;

        public bool Initialize(bool p_willHandleReceivedNotifications, int p_startId = 0, bool p_incrementalId = false)
        {
            initialized = true;
            return true;
        }

        public void ScheduleNotification(int p_triggerInSeconds, string p_title, string p_text, int p_id, IDictionary<string, string> p_userData = null, string p_notificationProfile = null, int p_badgeNumber = -1)
        {
            CancelNotification(p_id);
            scheduled.Add(new ScheduledNotification { id = p_id, triggerInSeconds = p_triggerInSeconds, title = p_title, text = p_text, userData = p_userData, notificationProfile = p_notificationProfile, badgeNumber = p_badgeNumber });
        }

        public void CancelNotification(int p_id) { scheduled.RemoveAll(n => n.id == p_id); }

        public void CancelAllNotifications() { scheduled.Clear(); }
    }
}
