using System;
using System.Collections;
using System.IO;
using BestHTTP;
using PathologicalGames;
using UnityEngine;

/// <summary>
/// Loads a game's asset bundle (from the cache, else from the game server) and keeps a spawn pool
/// of its prefabs. Several managers may share one bundle: only the one that loaded it unloads it.
/// </summary>
public class AssetsManager
{
	public delegate void AssetBundleEventHandler(AssetBundle p_assetBundle);
	public delegate void ProgressEventHandler(float p_progress);

	public AssetBundle assetBundle;
	public string bundleName = string.Empty;

	private string poolName = string.Empty;
	private SpawnPool spawnPool;
	private bool ownsAssetBundle = false;

	public void Init(BundlesManager.BundleData p_bundleData, string p_poolName)
	{
		bundleName = p_bundleData.bundleName;
		poolName = p_poolName;
	}

	/// <summary>
	/// The cached file name carries the version, so another version is not found.
	/// </summary>
	private static string GetCachePath(BundlesManager.BundleData p_bundleData)
	{
		return Path.Combine(Application.persistentDataPath, "Bundles", p_bundleData.bundleName + "." + p_bundleData.version);
	}

	private void LoadAssetBundle(string p_path)
	{
		assetBundle = AssetBundle.LoadFromFile(p_path);
		ownsAssetBundle = assetBundle != null;
	}

	public IEnumerator LoadLocalAssetBundle(BundlesManager.BundleData p_bundleData)
	{
		string path = GetCachePath(p_bundleData);
		if(File.Exists(path))
		{
			LoadAssetBundle(path);
		}
		yield break;
	}

	/// <summary>
	/// Gets the bundle from the game server at BundleData.url, caches it in place of older versions
	/// and loads it. On a failure the bundle stays null and no delegate is called.
	/// </summary>
	public IEnumerator DownloadAssetBundle(BundlesManager.BundleData p_bundleData, AssetBundleEventHandler p_loadedDelegate, ProgressEventHandler p_progressDelegate)
	{
		UriBuilder uriBuilder = new UriBuilder();
		uriBuilder.Host = ComManager.main.serverData.host;
		uriBuilder.Path = p_bundleData.url;
		uriBuilder.Scheme = ComManager.main.serverData.scheme;
		uriBuilder.Port = ComManager.main.serverData.port;

		bool isDone = false;
		HTTPResponse response = null;
		HTTPRequest request = new HTTPRequest(uriBuilder.Uri, HTTPMethods.Get, delegate(HTTPRequest p_request, HTTPResponse p_response)
		{
			response = p_response;
			isDone = true;
		});
		request.AddHeader("X-API-Version", Application.version);
		request.OnProgress = delegate(HTTPRequest p_request, long p_downloaded, long p_length)
		{
			if(p_length > 0 && p_progressDelegate != null)
			{
				p_progressDelegate((float)p_downloaded / p_length);
			}
		};
		request.Send();

		while(!isDone)
		{
			yield return null;
		}

		if(response == null || !response.IsSuccess)
		{
			Debug.Log("AssetsManager: could not download " + uriBuilder.Uri + (response == null ? string.Empty : ": " + response.StatusCode));
			yield break;
		}

		string path = GetCachePath(p_bundleData);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		foreach(string oldPath in Directory.GetFiles(Path.GetDirectoryName(path), p_bundleData.bundleName + ".*"))
		{
			File.Delete(oldPath);
		}
		File.WriteAllBytes(path, response.Data);
		LoadAssetBundle(path);

		if(p_progressDelegate != null)
		{
			p_progressDelegate(1f);
		}

		if(p_loadedDelegate != null)
		{
			p_loadedDelegate(assetBundle);
		}
	}

	/// <summary>
	/// Null without a bundle.
	/// </summary>
	public T GetAsset<T>(string p_name) where T : UnityEngine.Object
	{
		if(assetBundle == null)
		{
			return null;
		}
		return assetBundle.LoadAsset<T>(p_name);
	}

	public SpawnPool GetSpawnPool()
	{
		if(spawnPool == null)
		{
			spawnPool = PoolManager.Pools.Create(poolName);
		}
		return spawnPool;
	}

	public void PoolPrefab(string p_prefabName, string p_bundleName)
	{
		PoolPrefab(p_prefabName, p_bundleName, string.Empty, 1);
	}

	/// <summary>
	/// Pools the bundle's prefab p_prefabName under p_poolKey, or when that is empty under the
	/// prefab name without extension ("A.prefab" is spawned as "A"). A key already pooled is kept.
	/// </summary>
	public void PoolPrefab(string p_prefabName, string p_bundleName, string p_poolKey, int p_preloadAmount)
	{
		string key = string.IsNullOrEmpty(p_poolKey) ? Path.GetFileNameWithoutExtension(p_prefabName) : p_poolKey;
		SpawnPool pool = GetSpawnPool();
		if(pool.prefabPools.ContainsKey(key))
		{
			return;
		}

		GameObject prefab = GetAsset<GameObject>(p_prefabName);
		if(prefab == null)
		{
			return;
		}

		// The pool keys its prefabs by name.
		prefab.name = key;
		PrefabPool prefabPool = new PrefabPool(prefab.transform);
		prefabPool.preloadAmount = p_preloadAmount;
		pool.CreatePrefabPool(prefabPool);
	}

	public Transform SpawnPrefab(string p_symbolName, string p_bundleName)
	{
		PoolPrefab(p_symbolName + ".prefab", p_bundleName);
		return GetSpawnPool().Spawn(p_symbolName);
	}

	public void Despawn(GameObject p_gameObject)
	{
		Despawn(p_gameObject, 0f);
	}

	public void Despawn(GameObject p_gameObject, float p_delay)
	{
		if(spawnPool == null || p_gameObject == null)
		{
			return;
		}
		spawnPool.Despawn(p_gameObject.transform, p_delay);
	}

	/// <summary>
	/// Destroys the pool with its instances and unloads the bundle if this manager loaded it.
	/// </summary>
	public void Clear()
	{
		if(spawnPool != null)
		{
			SpawnPool registered;
			if(PoolManager.Pools.TryGetValue(poolName, out registered) && registered == spawnPool)
			{
				PoolManager.Pools.Remove(poolName);
			}
			GameObject.Destroy(spawnPool.gameObject);
		}
		spawnPool = null;

		if(ownsAssetBundle && assetBundle != null)
		{
			assetBundle.Unload(false);
		}
		assetBundle = null;
		ownsAssetBundle = false;
	}
}
