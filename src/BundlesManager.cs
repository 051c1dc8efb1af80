using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Knows which asset bundle each game uses, from the server reply key "bundles". Created on first
/// access, which registers the listener, so it must be touched before the login reply arrives.
/// </summary>
public class BundlesManager
{
	public class BundleData
	{
		public string gameId = string.Empty;
		public string bundleName = string.Empty;
		public string url = string.Empty;
		public int version = 0;
	}

	private static BundlesManager _instance = null;

	public List<BundleData> bundles = new List<BundleData>();

	private ComManager comManager;

	public BundlesManager()
	{
		comManager = ComManager.main;
		comManager.RegisterObjectListener("bundles", BundlesObjectHandler);
	}

	public static BundlesManager instance
	{
		get
		{
			// Made again when the ComManager it listens to was destroyed.
			if(_instance == null || _instance.comManager == null)
			{
				_instance = new BundlesManager();
			}
			return _instance;
		}
	}

	private void BundlesObjectHandler(string p_object, JToken p_objectData, ComManager.RequestConfig p_config)
	{
		bundles = p_objectData.ToObject<List<BundleData>>();
	}

	/// <summary>
	/// Null when the game has no bundle.
	/// </summary>
	public BundleData GetBundleDataByGameId(string p_gameId)
	{
		foreach(BundleData bundleData in bundles)
		{
			if(bundleData.gameId == p_gameId)
			{
				return bundleData;
			}
		}
		return null;
	}
}
