// Stands in for the Unity engine's event system (not rebuilt; plain stand-in): components the scripts hold.
namespace UnityEngine.EventSystems;

public class UIBehaviour : MonoBehaviour { }

public class EventTrigger : MonoBehaviour { }
