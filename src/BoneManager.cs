using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds every bone in the park; BoneScript adds itself in Start and removes itself when collected.
/// </summary>
public class BoneManager : MonoBehaviour
{
    public static BoneManager instance;
    [HideInInspector]
    public List<BoneScript> allBoneScripts;

    void Awake()
    {
        instance = this;
        allBoneScripts = new List<BoneScript>();
    }
}
