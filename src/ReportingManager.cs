/*
 * Forwards each analytics event, by name and with its parameters, to the DeltaDNA SDK's shared
 * instance through a singleton created on first access.
 */
using System.Collections.Generic;

/// <summary>
/// Sends the game's analytics events to DeltaDNA.
/// </summary>
public class ReportingManager
{
	private static ReportingManager _instance = null;

	public static ReportingManager instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new ReportingManager();
			}
			return _instance;
		}
	}

	public void RecordEvent(string p_eventName, Dictionary<string, object> p_params)
	{
		DeltaDNA.DDNA.Instance.RecordEvent(p_eventName, p_params);
	}
}
