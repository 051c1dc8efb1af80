/*
 * Schedules device notifications from engagement responses. On Awake it registers under the
 * "notification" action key and starts a loop that asks for the inactivity engagement every 60
 * seconds. It also asks for the periodic bonus and daily mission engagements whenever the server
 * sends those objects. Each response cancels the notifications that were scheduled earlier for the
 * same engagement point, then schedules the new ones relative to a readiness countdown. The IDs of
 * each group are kept in PlayerPrefs as JSON so that a later session can still cancel them.
 */
using DeltaDNA;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DeltaDNALocalNotificationAction : DeltaDNAAction {
	// Used to keep track of local notifications
	// Dictionary<asset name, List<UTNotifications notificationId>>
	private static bool didLoadNotificationGroups = false;
	/// <summary>
	/// Keys are the engagement point names passed to HandleResponse. LoadNotificationGroups
	/// replaces the whole dictionary on the first response.
	/// </summary>
	private static Dictionary<string, List<int>> notificationGroups = new Dictionary<string, List<int>>();

	// Get next available notification ID
	int nextAvailableNotificationId {
		// Each read has a side effect: it stores ID + 1, so no two reads return the same value.
		// With nothing stored, the first read returns 1 and leaves 2 behind.
		get {
			int ID = PlayerPrefs.GetInt("DeltaDNALocalNotificationAction.nextAvailableKey", 1);
			PlayerPrefs.SetInt("DeltaDNALocalNotificationAction.nextAvailableKey", ID + 1);
			return ID;
		}
	}
	
	public void Awake() {
		DeltaDNAActionsManager.instance.supportedActions.Add("notification", this);
		StartCoroutine(NotificationPolling());
		// The bonus and mission groups are asked each time the server sends their readiness.
		ComManager.main.RegisterObjectListener("periodicBonus", delegate { DeltaDNAActionsManager.instance.RequestEngagementPointAction("Client_Configuration_PeriodicBonus"); });
		ComManager.main.RegisterObjectListener("dailyMissions", delegate { DeltaDNAActionsManager.instance.RequestEngagementPointAction("Client_Configuration_DailyMission"); });
	}
	
	public IEnumerator NotificationPolling() {
		while(true) {
			// Checked again at the start of every cycle, so setting disableInactivityNotifications
			// pauses the requests until the flag is cleared.
			while(!(DDNA.Instance.HasStarted) || GlobalFlags.instance.disableInactivityNotifications) {
				yield return 0;
			}

			Dictionary<string, object> actionParams = new Dictionary<string, object>();
			DeltaDNAActionsManager.instance.RequestEngagementPointAction("Client_Configuration_InactivityNotification", actionParams);

			yield return new WaitForSeconds(60);
		}
	}

	override public void HandleResponse(string p_engagementPoint, JObject p_response) {
		// Runs once per process, before any group is cleared or added to, so that IDs stored by an
		// earlier session can be cancelled.
		if(!didLoadNotificationGroups) {
			didLoadNotificationGroups = true;
			LoadNotificationGroups();
		}

		LocalNotificationData localNotificationsData = new LocalNotificationData();
		localNotificationsData.Populate(p_response);

		int secondsUntilReady = 0;

		// Bonus and mission notifications are offset from the server's countdown. If the countdown
		// is already at or below zero, the method returns before clearing, so the notifications
		// already scheduled stay. Any other point, such as the inactivity one, uses a base of 0,
		// so its delays are just deltaSeconds.
		switch(p_engagementPoint) {
		case "Client_Configuration_PeriodicBonus":
			secondsUntilReady = ComDataManager.main.GetDataObject<PeriodicBonusData>().secondsUntilReady;
			if(secondsUntilReady <= 0) {
				return;
			}
			break;
		case "Client_Configuration_DailyMission":
			secondsUntilReady = ComDataManager.main.GetDataObject<DailyMissionsData>().secondsUntilReady;
			if(secondsUntilReady <= 0) {
				return;
			}
			break;
		}

		// Clear the notification group
		ClearNotificationGroup(p_engagementPoint);

		foreach(LocalNotificationData.Notification notification in localNotificationsData.notifications) {
			// We will schedule all at once
			int localSecondsUntilReady = secondsUntilReady + notification.deltaSeconds;
			int notificationId = nextAvailableNotificationId;
			UTNotifications.Manager.Instance.ScheduleNotification(localSecondsUntilReady, notification.title, notification.alert, notificationId, null, notification.profile, -1);
			// The groups are written to PlayerPrefs after each ID is added.
			AddToNotificationGroup(p_engagementPoint, notificationId);
		}
	}

	private void AddToNotificationGroup(string p_notificationGroup, int p_id) {
		if(!notificationGroups.ContainsKey(p_notificationGroup)) {
			notificationGroups.Add(p_notificationGroup, new List<int>());
		}

		notificationGroups[p_notificationGroup].Add(p_id);

		StoreNotificationGroups();
	}

	/// <summary>
	/// The key stays with an empty list. The emptied list reaches PlayerPrefs only through the next
	/// AddToNotificationGroup call.
	/// </summary>
	private void ClearNotificationGroup(string p_notificationGroup) {
		if(notificationGroups.ContainsKey(p_notificationGroup)) {
			// Clear all IDs
			foreach(int id in notificationGroups[p_notificationGroup]) {
				UTNotifications.Manager.Instance.CancelNotification(id);
			}
			// Also clear the id array
			notificationGroups[p_notificationGroup].Clear();
		}
	}

	private void LoadNotificationGroups() {
		// The "{}" default parses to an empty dictionary when nothing has been stored yet.
		string notificationGroupsJson = PlayerPrefs.GetString("DeltaDNALocalNotificationAction.notificationGroups", "{}");
		notificationGroups = JObject.Parse(notificationGroupsJson).ToObject<Dictionary<string, List<int>>>();
	}

	private void StoreNotificationGroups() {
		// Writes an object that maps group names to ID arrays, the shape that
		// LoadNotificationGroups reads back.
		JObject jsonObj = JObject.FromObject(notificationGroups);
		PlayerPrefs.SetString("DeltaDNALocalNotificationAction.notificationGroups", jsonObj.ToString());
	}
}
