/*
 * Shared component pairing a mesh and material with a scene index and flag; entities holding equal
 * values are grouped together.
 */
using System;
using System.Security.Cryptography;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Entities;
using Unity.Transforms;
using Unity.Burst;
using Unity.Jobs;

[Serializable]
public struct CustomRenderer : ISharedComponentData
{
    public int mySceneIndex;
    public Mesh mesh;
    public Material material;
    public bool firstFrameOnly;
}
