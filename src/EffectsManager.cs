/*
 * Spawns particle and win-title prefabs under a child container, with particle output scaled by a
 * modifier. The constructor sets the static instance, and Awake creates the container, which both
 * spawn methods need. The inspector test fields let Update spawn the test prefab once each time
 * doTest is ticked.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectsManager : MonoBehaviour {
	public static EffectsManager instance;
	public GameObject fallingBillsPrefab;
	public GameObject fallingCoinsPrefab;
	public GameObject fireWorksGoldenPrefab;
	public GameObject fireSticksPrefab;
	public GameObject godRaysPrefab;
	public GameObject confettiRightPrefab;
	public GameObject confettiLeftPrefab;

	public List<GameObject> winEffectTitlesPrefabs = new List<GameObject>();
	
	private GameObject instancesContainer;
	
	public GameObject testPrefab;
	public float testModifier = 100;
	public bool testLoop;
	public bool testSelfDestruct = true;
	public bool doTest;
	
	public EffectsManager() {
		// Set when Unity constructs the component, so the most recently constructed EffectsManager
		// becomes instance.
		instance = this;
	}
	
	public void Awake() {
		instancesContainer = new GameObject("InstancesContainer");
		instancesContainer.transform.parent = transform;
		instancesContainer.transform.localPosition = Vector3.zero;
	}
	
	void Update() {
		if (doTest) {
			InstantiateParticleSystem(testPrefab, testModifier, testLoop, testSelfDestruct, "Camera2");
			doTest = false;
		}
	}
	
	public WinEffectTitle InstantiateWinTitle(GameObject p_prefab) {
		GameObject winTitleInstance = (GameObject) Instantiate(p_prefab);
		winTitleInstance.SetActive(true);
		winTitleInstance.transform.parent = instancesContainer.transform;

		WinEffectTitle winEffectTitle = winTitleInstance.GetComponent<WinEffectTitle>();
		return winEffectTitle;
	}
	
	public ParticleSystem InstantiateParticleSystem(GameObject p_prefab, float p_modifier, bool p_loop, bool p_selfDestruct, string p_layerName) {
		GameObject particleInstance = (GameObject) Instantiate(p_prefab);
		particleInstance.SetActive(true);
		particleInstance.transform.parent = instancesContainer.transform;
		ParticleSystem ps = particleInstance.GetComponent<ParticleSystem>();
		// The particle cap grows with both the modifier and the start lifetime: a cap of 50, a
		// modifier of 2 and a lifetime of 3 give 300.
		ps.maxParticles = (int)(ps.maxParticles * p_modifier * ps.startLifetime);
		ParticleSystem.EmissionModule p_emission = ps.emission;
		// The emission rate is scaled by the same modifier, so a modifier of 1 leaves the rate
		// unchanged.
		p_emission.rateMultiplier *= p_modifier;
		ps.loop = p_loop;
		
		// GetComponentsInChildren also returns the root's own system, so the loop flag ends up on
		// every system in the instance.
		ParticleSystem[] ps_list = particleInstance.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem loopPs in ps_list) {
			loopPs.loop = p_loop;
		}
		
		if(p_selfDestruct) {
			particleInstance.AddComponent<SelfDestructParticleSystem>();
		}

		ps.Play(true);
		
		Tools.ChangeLayer(particleInstance, p_layerName, true);
		return ps;
	}
	
	public void Clear() {
		// Only stops coroutines on this component; effect instances that were already spawned stay
		// in the container.
		StopAllCoroutines();
	}
}
