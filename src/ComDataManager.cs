using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Keeps one data object per type; ListenTo fills it from a server reply key and commits it.
/// </summary>
public class ComDataManager : MonoBehaviour
{
	private static ComDataManager _main = null;

	private Dictionary<Type, object> dataObjects = new Dictionary<Type, object>();
	private HashSet<string> listenedKeys = new HashSet<string>();

	public static ComDataManager main
	{
		get
		{
			// Created on first use like ComManager, so it goes with the scene.
			if(_main == null)
			{
				GameObject go = new GameObject("ComDataManager");
				_main = go.AddComponent<ComDataManager>();
			}
			return _main;
		}
	}

	public T GetDataObject<T>() where T : DataObject<T>, new()
	{
		object dataObject;
		if(!dataObjects.TryGetValue(typeof(T), out dataObject))
		{
			dataObject = new T();
			dataObjects.Add(typeof(T), dataObject);
		}
		return (T)dataObject;
	}

	/// <summary>
	/// Every reply holding p_key populates the data object of type T and commits it. Listening to
	/// a key again only returns the data object.
	/// </summary>
	public T ListenTo<T>(string p_key) where T : DataObject<T>, new()
	{
		T dataObject = GetDataObject<T>();

		if(listenedKeys.Add(p_key))
		{
			ComManager.main.RegisterObjectListener(p_key, delegate(string p_object, JToken p_objectData, ComManager.RequestConfig p_config)
			{
				dataObject.Populate(p_objectData);
				dataObject.Commit();
			});
		}

		return dataObject;
	}
}
