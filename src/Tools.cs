using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using I2.Loc;
using PathologicalGames;

/// <summary>
/// Shared helpers: localisation refresh, device id, clocks, number formatting and hierarchy
/// utilities.
/// </summary>
public static class Tools
{
	/// <summary>
	/// Run on every localise event, each on its own, so one that throws does not stop the rest.
	/// </summary>
	public static List<Action> safeLocalizeDelegates = new List<Action>();

	public static void Init()
	{
		LocalizationManager.OnLocalizeEvent += OnLocalizeEvent;
	}

	private static void OnLocalizeEvent()
	{
		// The copy lets a delegate add others.
		foreach(Action safeLocalizeDelegate in safeLocalizeDelegates.ToArray())
		{
			try
			{
				safeLocalizeDelegate();
			}
			catch(Exception e)
			{
				Debug.Log("Tools.OnLocalizeEvent: " + e);
			}
		}
	}

	public static string uniqueDeviceId
	{
		get
		{
			return SystemInfo.deviceUniqueIdentifier;
		}
	}

	public static int CurrentUnixTimestampSeconds()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	/// <summary>
	/// Unix milliseconds wrapped into an int (modulo int.MaxValue): only differences of two values
	/// are meaningful, and they are right except across a wrap every 24.8 days.
	/// </summary>
	public static int CurrentUnixTimestampMilliseconds()
	{
		return (int)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % int.MaxValue);
	}

	/// <summary>
	/// Invariant digits: 1234567 gives "1,234,567", or "1234567" without separators; abbreviated,
	/// 1500 gives "1.5K" and 2000000 gives "2M" (values under 1000 stay whole).
	/// </summary>
	public static string FormatCurrency(long p_value, bool p_thousandsSeparator = true, bool p_abbreviate = false)
	{
		string format = p_thousandsSeparator ? "#,0" : "0";

		if(p_abbreviate)
		{
			string[] suffixes = { "K", "M", "B", "T" };
			for(int i = suffixes.Length - 1; i >= 0; i--)
			{
				double unit = Math.Pow(1000, i + 1);
				if(Math.Abs(p_value) >= unit)
				{
					return (Math.Floor(p_value / unit * 10) / 10).ToString(format + ".#", CultureInfo.InvariantCulture) + suffixes[i];
				}
			}
		}

		return p_value.ToString(format, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A copy of a UI element beside the original: same parent, position, scale and name.
	/// </summary>
	public static GameObject DuplicateUIElement(GameObject p_original)
	{
		GameObject duplicate = UnityEngine.Object.Instantiate(p_original);
		duplicate.name = p_original.name;
		duplicate.transform.SetParent(p_original.transform.parent, false);
		duplicate.transform.localPosition = p_original.transform.localPosition;
		duplicate.transform.localScale = p_original.transform.localScale;
		return duplicate;
	}

	public static void ChangeLayer(GameObject p_gameObject, string p_layerName, bool p_recursive)
	{
		int layer = LayerMask.NameToLayer(p_layerName);
		p_gameObject.layer = layer;

		if(p_recursive)
		{
			foreach(Transform child in p_gameObject.GetComponentsInChildren<Transform>(true))
			{
				child.gameObject.layer = layer;
			}
		}
	}

	public static void SetParticleSystemLoop(ParticleSystem p_particleSystem, bool p_loop, bool p_includeChildren)
	{
		p_particleSystem.loop = p_loop;

		if(p_includeChildren)
		{
			foreach(ParticleSystem child in p_particleSystem.GetComponentsInChildren<ParticleSystem>(true))
			{
				child.loop = p_loop;
			}
		}
	}

	public static void OpenGameInMarket()
	{
		Application.OpenURL("market://details?id=com." + Core.companyId + "." + Core.gameId);
	}

	public static void OpenSupportEMail()
	{
		Application.OpenURL("mailto:support@" + Core.companyId + ".com?subject=" + Uri.EscapeDataString(Core.gameId + " " + Application.version + " " + uniqueDeviceId));
	}

	/// <summary>
	/// The first descendant named p_name, nearest levels first; null when there is none.
	/// </summary>
	public static Transform FindDeepBreadthFirst(this Transform p_transform, string p_name)
	{
		Queue<Transform> queue = new Queue<Transform>();
		queue.Enqueue(p_transform);

		while(queue.Count > 0)
		{
			Transform current = queue.Dequeue();
			for(int i = 0; i < current.childCount; i++)
			{
				Transform child = current.GetChild(i);
				if(child.name == p_name)
				{
					return child;
				}
				queue.Enqueue(child);
			}
		}

		return null;
	}

	/// <summary>
	/// The first T on the object itself or up its parents; null when there is none.
	/// </summary>
	public static T GetComponentInParents<T>(this GameObject p_gameObject) where T : Component
	{
		for(Transform current = p_gameObject.transform; current != null; current = current.parent)
		{
			T component = current.GetComponent<T>();
			if(component != null)
			{
				return component;
			}
		}

		return null;
	}

	/// <summary>
	/// After an instance of p_pool was set up by hand, puts it back as the pool keeps it: one not
	/// spawned stays inactive under the pool's object, ready for the pool's next spawn.
	/// </summary>
	public static void MarkAsPooled(this GameObject p_gameObject, SpawnPool p_pool)
	{
		if(!p_pool.IsSpawned(p_gameObject.transform))
		{
			p_gameObject.SetActive(false);
			p_gameObject.transform.parent = p_pool.transform;
		}
	}
}
