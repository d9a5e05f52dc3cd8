/*
 * Makes the main camera render a depth texture for shaders.
 */
using UnityEngine;

public class TurnOnDepthBuffer : MonoBehaviour
{
    void Awake()
    {
        Camera.main.depthTextureMode = DepthTextureMode.Depth;
    }
}
