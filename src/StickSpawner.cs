/*
 * Scatters stickCount random stick prefabs around the world origin at startup, each with a random
 * yaw.
 */
using UnityEngine;

public class StickSpawner : MonoBehaviour
{
    public int stickCount;
    public float rangeMax;

	void Start()
	{
		if (stickCount>0)
		{
			for (int i=0;i<stickCount;i++)
			{
				Vector3 tempPos = Random.insideUnitSphere * Random.Range(rangeMax*0.25f,rangeMax);
				// Only x and z of the sphere point survive, so horizontal distance stays within
				// rangeMax.
				tempPos.y = 0.5f;
				PrefabManager.instance.SpawnPrefab(BasicFunctions.PickRandomObjectFromArray(PrefabManager.instance.stick0), tempPos, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
			}
		}
	}
}
