using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds every ball; BallScript adds itself in Start.
/// </summary>
public class BallManager : MonoBehaviour
{
    public static BallManager instance;
    [HideInInspector]
    public List<BallScript> allBalls;

    void Awake()
    {
        instance = this;
        allBalls = new List<BallScript>();
    }
}
