using System;
using System.Collections.Generic;
using DeltaDNA;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Asks DeltaDNA engagement what to do at a decision point and hands the answer's parameters to
/// the action registered under their "action" value ("offer", "store", "notification").
/// </summary>
public class DeltaDNAActionsManager : MonoBehaviour
{
	private static DeltaDNAActionsManager _instance = null;

	public Dictionary<string, DeltaDNAAction> supportedActions = new Dictionary<string, DeltaDNAAction>();

	public static DeltaDNAActionsManager instance
	{
		get
		{
			// Created on first use like ComManager, so the actions register again with a new scene.
			if(_instance == null)
			{
				GameObject go = new GameObject("DeltaDNAActionsManager");
				_instance = go.AddComponent<DeltaDNAActionsManager>();
			}
			return _instance;
		}
	}

	public void RequestEngagementPointAction(string p_decisionPoint, Dictionary<string, object> p_params = null)
	{
		Engagement engagement = new Engagement(p_decisionPoint);
		if(p_params != null)
		{
			foreach(KeyValuePair<string, object> pair in p_params)
			{
				engagement.AddParam(pair.Key, pair.Value);
			}
		}

		DDNA.Instance.RequestEngagement(engagement,
			delegate(Dictionary<string, object> p_response)
			{
				HandleEngagementResponse(p_decisionPoint, p_response);
			},
			delegate(Exception p_exception)
			{
				Debug.Log("DeltaDNAActionsManager: engagement " + p_decisionPoint + " failed: " + p_exception.Message);
			});
	}

	private void HandleEngagementResponse(string p_decisionPoint, Dictionary<string, object> p_response)
	{
		object parametersObject;
		if(this == null || p_response == null || !p_response.TryGetValue("parameters", out parametersObject) || parametersObject == null)
		{
			return;
		}

		JObject parameters = JToken.FromObject(parametersObject) as JObject;
		if(parameters == null || parameters["action"] == null)
		{
			return;
		}

		DeltaDNAAction action;
		if(supportedActions.TryGetValue((string)parameters["action"], out action) && action != null)
		{
			action.HandleResponse(p_decisionPoint, parameters);
		}
	}
}
