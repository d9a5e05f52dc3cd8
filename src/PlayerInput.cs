/*
 * Keeps a global flag for whether InControl sees any input device, refreshed every frame;
 * inputDevices is only replaced while at least one device exists, so it keeps its last value after
 * all disconnect.
 */
using System.Collections.ObjectModel;
using InControl;
using UnityEngine;

public class PlayerInput : MonoBehaviour
{
    public static PlayerInput instance;

    public ReadOnlyCollection<InputDevice> inputDevices;
    [HideInInspector]
    public bool controllerConnected;

    void Awake()
    {
        instance = this;

        controllerConnected = false;
        UpdateAttachedDevices();
    }
	
	void Update ()
    {
        UpdateAttachedDevices();
    }

    void UpdateAttachedDevices()
    {
        controllerConnected = InputManager.Devices.Count > 0;

        if (controllerConnected)
        {
            inputDevices = InputManager.Devices;
        }
    }
}
