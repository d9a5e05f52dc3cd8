/*
 * Keeps a static FlowerManager instance and a list of flowers, both set in Awake. Flowers add
 * themselves from their own Start, and every FixedUpdate calls CustomFixedUpdate on each
 * registered flower in list order.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class FlowerManager : MonoBehaviour
{
    public static FlowerManager instance;
    [HideInInspector]
    public List<FlowerScript> allFlowerScripts;

    void Awake()
    {
        instance = this;
        allFlowerScripts = new List<FlowerScript>();
    }

    private void FixedUpdate()
    {
        if (allFlowerScripts != null && allFlowerScripts.Count > 0)
        {
            // Count is read once before the loop, so a flower added during the loop is first
            // stepped on the next FixedUpdate.
            int allCount = allFlowerScripts.Count;
            for (int i = 0; i < allCount; i++)
            {
                allFlowerScripts[i].CustomFixedUpdate();
            }
        }
    }
}
