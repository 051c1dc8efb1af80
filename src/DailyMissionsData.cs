/// <summary>
/// Today's missions (reply key "dailyMissions"); progress counts the completed ones.
/// </summary>
public class DailyMissionsData : DataObject<DailyMissionsData>
{
	public DailyMissionData[] missions = new DailyMissionData[0];
	public int progress;
	public GrantData grant = new GrantData();
	public bool allMissionsComplete;
	public int secondsUntilReady;
}
