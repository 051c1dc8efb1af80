/*
 * Registers under the "store" action key and answers every engagement response by opening the
 * store window with "DDNA", ignoring the response content.
 */
using DeltaDNA;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class DeltaDNAStoreAction : DeltaDNAAction {
	public void Awake() {
		DeltaDNAActionsManager.instance.supportedActions.Add("store", this);
	}

	override public void HandleResponse(string p_engagementPoint, JObject p_response) {
		// Just open the store
		StoreWindow.instance.Open("DDNA");
	}
}
