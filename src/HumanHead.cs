using UnityEngine;

/// <summary>
/// A human's head; HumanSphere only keeps a reference to it.
/// </summary>
public class HumanHead : MonoBehaviour
{
}
