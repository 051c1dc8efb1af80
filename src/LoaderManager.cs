using UnityEngine;

/// <summary>
/// Counts the pending loads; the loader object is shown while the count is above zero.
/// </summary>
public class LoaderManager : MonoBehaviour
{
	private static LoaderManager _instance;

	public GameObject loader;

	private int _loadersCount = 0;

	public LoaderManager()
	{
		_instance = this;
	}

	public static LoaderManager instance
	{
		get
		{
			return _instance;
		}
	}

	public int loadersCount
	{
		get
		{
			return _loadersCount;
		}
	}

	public void Awake()
	{
		Refresh();
	}

	public void AddLoader()
	{
		_loadersCount++;
		Refresh();
	}

	/// <summary>
	/// Never goes below zero.
	/// </summary>
	public void RemoveLoader()
	{
		if(_loadersCount > 0)
		{
			_loadersCount--;
		}
		Refresh();
	}

	private void Refresh()
	{
		if(loader != null)
		{
			loader.SetActive(_loadersCount > 0);
		}
	}
}
