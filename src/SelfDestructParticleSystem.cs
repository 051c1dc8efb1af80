using UnityEngine;

/// <summary>
/// Destroys its GameObject once the object's particle system, children included, is no longer
/// alive.
/// </summary>
public class SelfDestructParticleSystem : MonoBehaviour
{
	private ParticleSystem effect;

	public void Awake()
	{
		effect = GetComponent<ParticleSystem>();
	}

	public void Update()
	{
		if(effect == null || !effect.IsAlive(true))
		{
			Destroy(gameObject);
		}
	}
}
