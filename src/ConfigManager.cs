using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Reads the settings file shipped in Resources (Config.json) and copies its values onto the
/// same-named public fields of the objects it is given.
/// </summary>
public class ConfigManager
{
	private static ConfigManager _instance = null;

	private JObject config = new JObject();
	private bool _isInitialized = false;

	public static ConfigManager instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new ConfigManager();
			}
			return _instance;
		}
	}

	public bool isInitialized
	{
		get { return _isInitialized; }
	}

	public void Init()
	{
		TextAsset configTextAsset = Resources.Load<TextAsset>("Config");

		// Without the file the objects keep their own defaults.
		if(configTextAsset != null)
		{
			config = JObject.Parse(configTextAsset.text);
		}
		else
		{
			Debug.Log("ConfigManager.Init: no Config in Resources");
		}

		_isInitialized = true;
	}

	public void GetObjectConfig(object p_object)
	{
		foreach(JProperty property in config.Properties())
		{
			FieldInfo field = p_object.GetType().GetField(property.Name, BindingFlags.Public | BindingFlags.Instance);
			if(field != null)
			{
				field.SetValue(p_object, property.Value.ToObject(field.FieldType));
			}
		}
	}
}
