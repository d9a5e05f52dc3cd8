using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds every grabbable; GrabbableScript adds itself in Start and BoneScript removes a collected
/// bone.
/// </summary>
public class GrabbableManager : MonoBehaviour
{
    public static GrabbableManager instance;
    [HideInInspector]
    public List<GrabbableScript> allGrabbables;

    void Awake()
    {
        instance = this;
        allGrabbables = new List<GrabbableScript>();
    }
}
