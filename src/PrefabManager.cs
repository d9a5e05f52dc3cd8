/*
 * Global registry of prefab arrays grouped by category, reached through the static instance
 * assigned in Awake, so callers must run after that. The spawn methods instantiate a given prefab
 * at a position and rotation and skip null prefabs.
 */
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; a second PrefabManager would overwrite it.
    /// </summary>
    public static PrefabManager instance;

    [Header("audioSources")]
    public GameObject[] audioSource2D0;
    public GameObject[] audioSource3D0;
    [Header("dog")]
    public GameObject[] dogSphere0;
    public GameObject[] dogHead0;
    public GameObject[] dogFoot0;
    public GameObject[] dogCreator0;
    [Header("human")]
    public GameObject[] humanSphere0;
    public GameObject[] humanHead0;
    public GameObject[] humanFoot0;
    [Header("ball")]
    public GameObject[] ball0;
    [Header("bone")]
    public GameObject[] bone0;
    [Header("stick")]
    public GameObject[] stick0;
    [Header("flower")]
    public GameObject[] flowerTop0;
    public GameObject[] flowerRoot0;
    [Header("particles")]
    public GameObject[] dustParticles0;
    public GameObject[] waterParticles0;

    [Header("water circles")]
    public GameObject[] waterCircles0;

    void Awake()
    {
        instance = this;
    }

    public void SpawnPrefab(GameObject _o, Vector3 _pos, Quaternion _rot)
    {
        if (_o != null)
        {
            Instantiate(_o, _pos, _rot);
        }
    }

    /// <summary>
    /// Returns the new instance, or null when _o is null, so callers must check the result.
    /// </summary>
    public GameObject SpawnPrefabAsGameObject(GameObject _o, Vector3 _pos, Quaternion _rot)
    {
        GameObject tempObject = null;

        if (_o != null)
        {
            tempObject = Instantiate(_o, _pos, _rot);
        }

        return tempObject;
    }
}
