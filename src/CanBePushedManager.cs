/*
 * Singleton, assigned in Awake, that holds every CanBePushed registered in Start and calls
 * CustomUpdate on each of them every Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanBePushedManager : MonoBehaviour
{
    public static CanBePushedManager instance;

    [HideInInspector]
    public List<CanBePushed> allCanBePushedScripts;

    private void Awake()
    {
        instance = this;

        allCanBePushedScripts = new List<CanBePushed>();
    }

    private void Update()
    {
        if (allCanBePushedScripts != null && allCanBePushedScripts.Count > 0)
        {
            for (int i = 0, c = allCanBePushedScripts.Count; i < c; i++)
            {
                allCanBePushedScripts[i].CustomUpdate();
            }
        }
    }
}
