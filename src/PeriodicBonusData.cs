/// <summary>
/// When the periodic bonus is ready (reply key "periodicBonus").
/// </summary>
public class PeriodicBonusData : DataObject<PeriodicBonusData>
{
	public int secondsUntilReady;
}
