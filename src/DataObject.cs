using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Data filled from server JSON. Populate copies the JSON onto this object's fields (lists,
/// arrays and dictionaries are replaced, not merged); Commit tells the listeners. While
/// lockDataChangedEvent is set, commits are held and one event goes out when it is cleared.
/// </summary>
public class DataObject<T>
{
	public delegate void DataChangedEventHandler(T p_data);
	public event DataChangedEventHandler dataChangedEvent;
	public void RaiseDataChangedEvent()
	{
		if(dataChangedEvent != null)
		{
			dataChangedEvent((T)(object)this);
		}
	}

	private static JsonSerializer serializer = new JsonSerializer { ObjectCreationHandling = ObjectCreationHandling.Replace };

	private bool _lockDataChangedEvent = false;
	private bool hasHeldDataChangedEvent = false;

	[JsonIgnore]
	public bool lockDataChangedEvent
	{
		get { return _lockDataChangedEvent; }
		set
		{
			_lockDataChangedEvent = value;

			if(!_lockDataChangedEvent && hasHeldDataChangedEvent)
			{
				hasHeldDataChangedEvent = false;
				RaiseDataChangedEvent();
			}
		}
	}

	public virtual void Populate(JToken p_data)
	{
		if(p_data == null || p_data.Type != JTokenType.Object)
		{
			return;
		}

		using(JsonReader reader = p_data.CreateReader())
		{
			serializer.Populate(reader, this);
		}
	}

	public void Commit()
	{
		if(_lockDataChangedEvent)
		{
			hasHeldDataChangedEvent = true;
			return;
		}

		RaiseDataChangedEvent();
	}
}
