/*
 * Sets a static FrogManager instance and an empty FrogScript list in Awake; nothing here reads or
 * updates that list.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class FrogManager : MonoBehaviour
{
    public static FrogManager instance;
    [HideInInspector]
    public List<FrogScript> allFrogScripts;

    void Awake()
    {
        instance = this;
        allFrogScripts = new List<FrogScript>();
    }
}
