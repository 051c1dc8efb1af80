/*
 * Opens itself automatically whenever a server response carries a clientUpdate object, and its
 * update button hands off to Tools.OpenGameInMarket.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class ClientUpdateWindow : GenericWindow
{
	public ClientUpdateWindow() : base() {}
	
	public override void Awake()
	{
		base.Awake();
		
		ComManager.main.RegisterObjectListener("clientUpdate", ClientUpdateObjectHandler);
	}

	private void ClientUpdateObjectHandler(string p_object, JToken p_objectData, ComManager.RequestConfig p_requestConfig)
	{
		Open("Auto");
	}
	
	public void OnUpdateButton()
	{
		Tools.OpenGameInMarket();
	}
}
