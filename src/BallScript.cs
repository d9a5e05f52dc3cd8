using UnityEngine;

/// <summary>
/// A ball: registers with BallManager; dogs play its bounce on its own audio source.
/// </summary>
public class BallScript : MonoBehaviour
{
    [HideInInspector]
    public Transform myTransform;
    [HideInInspector]
    public AudioSource myMainAudioSource;

    void Start()
    {
        myTransform = transform;
        myMainAudioSource = GetComponent<AudioSource>();

        BallManager.instance.allBalls.Add(this);
    }
}
