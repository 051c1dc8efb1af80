/*
 * Base type for components that act on an engagement response.
 */
using UnityEngine;

public abstract class DeltaDNAAction : MonoBehaviour
{
    public abstract void HandleResponse(string p_engagementPoint, Newtonsoft.Json.Linq.JObject p_response);
}
