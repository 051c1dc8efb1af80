/// <summary>
/// One daily mission: its type (a localisation term "MISSION " + type) and its progress.
/// </summary>
public class DailyMissionData : DataObject<DailyMissionData>
{
	public class Progress
	{
		public int value;
		public int max;
	}

	public string type = string.Empty;
	public Progress progress = new Progress();
}
