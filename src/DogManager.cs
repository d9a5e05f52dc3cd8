/*
 * Holds a scene-wide instance with lists of dog spheres (front, player-controlled front, and all),
 * created empty in `Awake` so other scripts can add to them, plus shared base materials and tongue
 * colours.
 */
using System.Collections.Generic;
using InControl;

using UnityEngine;

public class DogManager : MonoBehaviour
{
    public static DogManager instance;

    [HideInInspector]
    public List<DogSphere> frontDogSpheres;
    [HideInInspector]
    public List<DogSphere> playerFrontSpheres;
    [HideInInspector]
    public List<DogSphere> allDogSpheres;

    [Header("materials & colors")]
    public Material[] baseMaterials;
    public Color[] tongueColors;

    void Awake()
    {
        instance = this;
        frontDogSpheres = new List<DogSphere>();
        allDogSpheres = new List<DogSphere>();
        playerFrontSpheres = new List<DogSphere>();
    }
}
