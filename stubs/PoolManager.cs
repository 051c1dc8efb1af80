// Stand-in for Path-o-logical Games' PoolManager, written from the game's calls: pools of prefab instances kept inactive under the pool's object.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    /// <summary>
    /// Pools register by name in PoolManager.Pools, and each SpawnPool keeps, per prefab name, a
    /// list of spawned and a list of despawned instances. Instances are parented under the pool's
    /// object when created and again on despawn. Spawn reuses the first despawned instance or
    /// instantiates a new one, then activates it and sends OnSpawned. Despawn broadcasts
    /// OnDespawned and deactivates the instance. Timed despawns are checked against Time.time on
    /// each EngineHost frame update, and an instance that is already despawned by then is skipped.
    /// </summary>
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict : Dictionary<string, SpawnPool>
    {
        public SpawnPool Create(string p_poolName)
        {
            SpawnPool pool = new GameObject(p_poolName + "Pool").AddComponent<SpawnPool>();
            pool.poolName = p_poolName;
            this[p_poolName] = pool;
            return pool;
        }

        public new bool TryGetValue(string p_poolName, out SpawnPool p_pool)
        {
            if (base.TryGetValue(p_poolName, out p_pool) && p_pool == null) { Remove(p_poolName); p_pool = null; }
            return p_pool != null;
        }
    }

    public class PrefabPool
    {
        public Transform prefab;
        public int preloadAmount = 1;
        public SpawnPool spawnPool;
        public List<Transform> spawned = new List<Transform>();
        public List<Transform> despawned = new List<Transform>();

        public PrefabPool() { }
        public PrefabPool(Transform p_prefab) { prefab = p_prefab; }

        internal Transform NewInstance()
        {
            GameObject instance = Object.Instantiate(prefab.gameObject);
            instance.name = prefab.name + (spawned.Count + despawned.Count + 1).ToString("000");
            instance.SetActive(false);
            instance.transform.parent = spawnPool.transform;
            despawned.Add(instance.transform);
            return instance.transform;
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";
        public Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();
        readonly List<KeyValuePair<Transform, float>> delayed = new List<KeyValuePair<Transform, float>>();

        public void CreatePrefabPool(PrefabPool p_prefabPool)
        {
            p_prefabPool.spawnPool = this;
            prefabPools[p_prefabPool.prefab.name] = p_prefabPool;
            while (p_prefabPool.despawned.Count + p_prefabPool.spawned.Count < p_prefabPool.preloadAmount) p_prefabPool.NewInstance();
        }

        public Transform Spawn(string p_prefabName)
        {
            PrefabPool prefabPool;
            if (!prefabPools.TryGetValue(p_prefabName, out prefabPool))
            {
                Debug.Log("SpawnPool " + poolName + ": no prefab pool for " + p_prefabName);
                return null;
            }
            return Spawn(prefabPool);
        }

        public Transform Spawn(Transform p_prefab)
        {
            foreach (PrefabPool pool in prefabPools.Values) if (pool.prefab == p_prefab) return Spawn(pool);
            PrefabPool prefabPool = new PrefabPool(p_prefab) { preloadAmount = 0 };
            CreatePrefabPool(prefabPool);
            return Spawn(prefabPool);
        }

        Transform Spawn(PrefabPool p_pool)
        {
            p_pool.despawned.RemoveAll(t => t == null);
            p_pool.spawned.RemoveAll(t => t == null);
            Transform instance = p_pool.despawned.Count > 0 ? p_pool.despawned[0] : p_pool.NewInstance();
            p_pool.despawned.Remove(instance);
            p_pool.spawned.Add(instance);
            instance.gameObject.SetActive(true);
            instance.gameObject.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
            return instance;
        }

        PrefabPool PoolOf(Transform p_instance)
        {
            foreach (PrefabPool pool in prefabPools.Values) if (pool.spawned.Contains(p_instance)) return pool;
            return null;
        }

        public bool IsSpawned(Transform p_instance)
        {
            return PoolOf(p_instance) != null;
        }

        public void Despawn(Transform p_instance)
        {
            PrefabPool pool = PoolOf(p_instance);
            if (pool == null)
            {
                Debug.Log("SpawnPool " + poolName + ": " + (p_instance != null ? p_instance.name : "null") + " was not spawned by this pool");
                return;
            }
            p_instance.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
            p_instance.gameObject.SetActive(false);
            p_instance.parent = transform;
            pool.spawned.Remove(p_instance);
            pool.despawned.Add(p_instance);
        }

        public void Despawn(Transform p_instance, float p_seconds)
        {
            if (p_seconds <= 0) { Despawn(p_instance); return; }
            delayed.Add(new KeyValuePair<Transform, float>(p_instance, Time.time + p_seconds));
            EngineHost.frameUpdate -= StepDelayed;
            EngineHost.frameUpdate += StepDelayed;
        }

        void StepDelayed()
        {
            if (this == null) { EngineHost.frameUpdate -= StepDelayed; return; }
            foreach (KeyValuePair<Transform, float> pair in delayed.ToArray())
            {
                if (Time.time < pair.Value) continue;
                delayed.Remove(pair);
                if (pair.Key != null && IsSpawned(pair.Key)) Despawn(pair.Key);
            }
        }

        void OnDestroy()
        {
            SpawnPool registered;
            if (PoolManager.Pools.TryGetValue(poolName, out registered) && registered == this) PoolManager.Pools.Remove(poolName);
            EngineHost.frameUpdate -= StepDelayed;
        }
    }
}
