// Stand-in for Ez Pooly's spawner (Ez.Pooly.PoolySpawner): between StartSpawn and StopSpawn it spawns one
// of its prefabs at a random spawn point, at random intervals.
using System.Collections.Generic;
using UnityEngine;

namespace Ez.Pooly
{
    public class PoolySpawner : MonoBehaviour
    {
        public List<Transform> prefabs = new List<Transform>();
        public Transform[] spawnPoints = new Transform[0];
        public float minimumSpawnInterval = 1f;
        public float maximumSpawnInterval = 3f;

        bool spawning;
        float untilNext;
        readonly List<Transform> spawnedClones = new List<Transform>();

        public void StartSpawn()
        {
            spawning = true;
            untilNext = NextInterval();
        }

        public void StopSpawn(bool despawnClones)
        {
            spawning = false;
            if (!despawnClones) return;
            foreach (var clone in spawnedClones) Pooly.Despawn(clone);
            spawnedClones.Clear();
        }

        float NextInterval() => Random.Range(Mathf.Min(minimumSpawnInterval, maximumSpawnInterval), Mathf.Max(minimumSpawnInterval, maximumSpawnInterval));

        void Update()
        {
            if (!spawning) return;
            untilNext -= Time.deltaTime;
            if (untilNext > 0f) return;
            untilNext = NextInterval();
            SpawnOne();
        }

        void SpawnOne()
        {
            if (prefabs.Count == 0) return;
            var point = spawnPoints != null && spawnPoints.Length > 0 ? spawnPoints[Random.Range(0, spawnPoints.Length)] : null;
            if (point == null) point = transform;
            var clone = Pooly.Spawn(prefabs[Random.Range(0, prefabs.Count)], point.position, point.rotation);
            if (clone == null) return;
            spawnedClones.RemoveAll(c => c == null || !Pooly.IsSpawned(c));
            if (!spawnedClones.Contains(clone)) spawnedClones.Add(clone);
        }
    }
}
