/*
 * One mission row: a progress bar showing value/max of its DailyMissionData and redrawing whenever
 * that data raises its change event. Init must be called before it shows anything, and OnDestroy
 * unsubscribes so destroyed rows stop receiving events.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;

public class DailyMissionsWindowMission : GenericProgressBar 
{
	public Text titleText;
	public Text valueProgressText;

	private DailyMissionData dailyMissionData;

	public DailyMissionsWindowMission() : base() {}

	public void Init(DailyMissionData p_dailyMissionData)
	{
		dailyMissionData = p_dailyMissionData;

		titleText.text = LocalizationManager.GetTermTranslation("MISSION " + p_dailyMissionData.type).Replace("{MAX}", p_dailyMissionData.progress.max.ToString());

		p_dailyMissionData.dataChangedEvent += OnDailyMissionDataChange;
		Redraw();
	}

	private void OnDailyMissionDataChange(DailyMissionData p_data)
	{
		Redraw();
	}

	private void OnDestroy()
	{
		if(dailyMissionData != null)
		{
			dailyMissionData.dataChangedEvent -= OnDailyMissionDataChange;
		}
	}

	private void Redraw()
	{
		if(dailyMissionData != null)
		{
			// A zero max leaves the bar unchanged instead of dividing by zero; for example, 3 of 5
			// sets 0.6.
			if(dailyMissionData.progress.max > 0)
			{
				SetProgress((float)dailyMissionData.progress.value / (float)dailyMissionData.progress.max);
			}
			if(valueProgressText != null)
			{
				valueProgressText.text = dailyMissionData.progress.value.ToString() + "/" + dailyMissionData.progress.max.ToString();
			}
		}
	}
}
