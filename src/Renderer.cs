/*
 * Declares a shared mesh-and-material component for instanced drawing and a per-entity spring
 * component holding forces, radii, attachment links and tracked points.
 */
using System;
using System.Security.Cryptography;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Burst;
using Unity.Jobs;


[Serializable]
public struct CustomRendererInstanced : ISharedComponentData
{
    public Mesh mesh;
    public Material material;
}


/// <summary>
/// Unlike the shared components, this is a per-entity unmanaged struct, so it holds only blittable
/// values such as ints, floats, float3 and Entity.
/// </summary>
[Serializable]
public struct ObjectSpringData : IComponentData
{
    public int mySceneIndex;

    public int canBeBumped;
    public int canBePushed;

    public float height;
    public float bumpRadius;
    public float bumpForce;
    public float pushRadius;
    public float pushForce;
    public float springForce;
    public float stopDst;
    public float mass;
    public float friction;

    /// <summary>
    /// Entity fields are references to other entities; an unset field defaults to Entity.Null.
    /// </summary>
    public Entity myEntity;
    public Entity attachedTo;
    public int attachedToBool;
    public float3 startRotEuler;

    public float3 pointOriginal;
    public float3 pointTarget;
    public float3 pointCur;

    //while being affected by some force that accumulates over multiple frames
    public float3 pointAdd;

    public float3 offToAttached;

    public float3 originalFwd;
}
