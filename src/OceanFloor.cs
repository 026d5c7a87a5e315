/*
 * Rebuilds the sea-floor backdrop each time SetupFloor runs. It picks a random floor sprite and
 * returns the decor and statues spawned by the previous call to the Pooly pool. It then chooses a
 * random SpawnData layout and spawns a random decor or statue prefab at every non-null point of
 * it. Each spawned object copies its point's position, rotation and scale, and is recorded so the
 * next call can despawn it.
 */
using UnityEngine;
using System.Collections.Generic;

public class OceanFloor : MonoBehaviour
{
    //------------ Public Members ------------

    public SpawnData[] spawnData;
    public Transform[] decorReferences;
    public Transform[] statueReferences;

    public Sprite[] oceanFloorSpriteReferences;

    /// <summary>
    /// One layout: the points where decor and the points where statues are placed.
    /// </summary>
    [System.Serializable]
    public class SpawnData
    {
        public Transform[] decorSpawnPoint;
        public Transform[] statueSpawnPoint;
    }

	[Space(20)]
	
	public SpriteRenderer floorSpriteRenderer; // current sprite

	//------------ Private Members ------------

	SpawnData currentSpawnSetup;
	/// <summary>
	/// Objects spawned by the last SetupFloor, kept so the next call can return them. Both lists
	/// are created lazily on the first call.
	/// </summary>
	List<Transform> spawnedDecor;
    List<Transform> spawnedStatues;
    
    //------------ Public Methods ------------
    
	public void SetupFloor(){

		floorSpriteRenderer.sprite = oceanFloorSpriteReferences[Random.Range(0, oceanFloorSpriteReferences.Length)];

		if(spawnedDecor == null) {
			spawnedDecor = new List<Transform>();
		}

		if(spawnedDecor != null && spawnedDecor.Count>0) {
			for (int i = 0; i<spawnedDecor.Count; i++)
			{
				// Null entries are skipped, and the list is cleared afterwards either way.
				if(spawnedDecor[i] == null) continue;
				Ez.Pooly.Pooly.Despawn(spawnedDecor[i].transform);
			}
		}
		spawnedDecor.Clear();

        if(spawnedStatues == null) {
            spawnedStatues = new List<Transform>();
        }

        if(spawnedStatues != null && spawnedStatues.Count>0) {
            for (int i = 0; i<spawnedStatues.Count; i++)
            {
                if(spawnedStatues[i] == null) continue;
                Ez.Pooly.Pooly.Despawn(spawnedStatues[i].transform);
            }
        }
        spawnedStatues.Clear();

		// A layout is picked at random. spawnData, decorReferences and statueReferences must each
		// be non-empty for the indexing below to work.
		currentSpawnSetup = spawnData[Random.Range(0, spawnData.Length)];

		for (int i = 0; i < currentSpawnSetup.decorSpawnPoint.Length; i++)
		{
			if(currentSpawnSetup.decorSpawnPoint[i] == null) continue;
			Transform t = Ez.Pooly.Pooly.Spawn(decorReferences[Random.Range(0, decorReferences.Length)], currentSpawnSetup.decorSpawnPoint[i].position, 
				currentSpawnSetup.decorSpawnPoint[i].rotation);
			t.localScale = currentSpawnSetup.decorSpawnPoint[i].localScale;
			spawnedDecor.Add(t);
		}

        for (int i = 0; i < currentSpawnSetup.statueSpawnPoint.Length; i++)
        {
            if(currentSpawnSetup.statueSpawnPoint[i] == null) continue;
            Transform t = Ez.Pooly.Pooly.Spawn(statueReferences[Random.Range(0, statueReferences.Length)], currentSpawnSetup.statueSpawnPoint[i].position, 
                currentSpawnSetup.statueSpawnPoint[i].rotation);
            t.localScale = currentSpawnSetup.statueSpawnPoint[i].localScale;
            spawnedStatues.Add(t);
        }
	}

}
