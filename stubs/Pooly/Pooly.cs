// Stand-in for Ez Pooly (Ez.Pooly): the scene's pool of prefab clones. Prefabs are registered by name and
// by reference; Spawn reuses a despawned clone or instantiates one, places and activates it and
// broadcasts OnSpawned; Despawn broadcasts OnDespawned and deactivates it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ez.Pooly
{
    public class Pooly : MonoBehaviour
    {
        /// <summary>The prefabs this pool spawns by name; the host fills it.</summary>
        public List<Transform> prefabs = new List<Transform>();

        static Pooly instance;

        readonly Dictionary<Transform, List<Transform>> clonesByPrefab = new Dictionary<Transform, List<Transform>>();
        readonly Dictionary<Transform, Transform> prefabOfClone = new Dictionary<Transform, Transform>();
        readonly HashSet<Transform> spawned = new HashSet<Transform>();

        /// <summary>The scene's pool; one is made if the scene has none.</summary>
        static Pooly Instance
        {
            get
            {
                if (instance == null) instance = QuickEngine.Common.SceneInstance<Pooly>.Find();
                return instance;
            }
        }

        public static Transform Spawn(string name, Vector3 position, Quaternion rotation) => Spawn(name, position, rotation, null);

        public static Transform Spawn(string name, Vector3 position, Quaternion rotation, Transform parent)
        {
            var pool = Instance;
            var prefab = pool.prefabs.FirstOrDefault(p => p != null && p.name == name);
            if (prefab == null)
            {
                Debug.LogError("Pooly: no prefab named '" + name + "' is registered.");
                return null;
            }
            return pool.SpawnClone(prefab, position, rotation, parent);
        }

        public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation) => Spawn(prefab, position, rotation, null);

        public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (prefab == null)
            {
                Debug.LogError("Pooly: cannot spawn a null prefab.");
                return null;
            }
            return Instance.SpawnClone(prefab, position, rotation, parent);
        }

        /// <summary>Despawns a spawned clone; a transform that is no clone is just deactivated.</summary>
        public static void Despawn(Transform clone)
        {
            if (clone == null) return;
            var pool = Instance;
            if (!pool.prefabOfClone.ContainsKey(clone))
            {
                clone.gameObject.SetActive(false);
                return;
            }
            if (!pool.spawned.Remove(clone)) return;
            clone.BroadcastMessage("OnDespawned", null, SendMessageOptions.DontRequireReceiver);
            clone.gameObject.SetActive(false);
        }

        public static void DespawnAllClones()
        {
            foreach (var clone in Instance.spawned.ToList()) Despawn(clone);
        }

        /// <summary>True while the clone is out of the pool (spawned and not yet despawned).</summary>
        internal static bool IsSpawned(Transform clone) => clone != null && Instance.spawned.Contains(clone);

        Transform SpawnClone(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (!clonesByPrefab.TryGetValue(prefab, out var clones)) clonesByPrefab[prefab] = clones = new List<Transform>();
            foreach (var dead in clones.Where(c => c == null).ToList())
            {
                clones.Remove(dead);
                prefabOfClone.Remove(dead);
                spawned.Remove(dead);
            }
            var clone = clones.FirstOrDefault(c => !spawned.Contains(c));
            if (clone == null)
            {
                clone = parent != null ? Instantiate(prefab, position, rotation, parent) : Instantiate(prefab, position, rotation);
                clones.Add(clone);
                prefabOfClone[clone] = prefab;
            }
            else
            {
                clone.SetParent(parent, false);
                clone.position = position;
                clone.rotation = rotation;
            }
            spawned.Add(clone);
            clone.gameObject.SetActive(true);
            clone.BroadcastMessage("OnSpawned", null, SendMessageOptions.DontRequireReceiver);
            return clone;
        }
    }
}
