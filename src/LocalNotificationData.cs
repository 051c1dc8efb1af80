using System.Collections.Generic;

/// <summary>
/// Local notifications an engagement asks for, each due deltaSeconds after its reference time.
/// </summary>
public class LocalNotificationData : DataObject<LocalNotificationData>
{
	public class Notification
	{
		public int deltaSeconds;
		public string title = string.Empty;
		public string alert = string.Empty;
		public string profile;
	}

	public List<Notification> notifications = new List<Notification>();
}
