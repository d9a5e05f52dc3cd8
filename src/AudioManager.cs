using UnityEngine;

/// <summary>
/// Holds the game's clips and plays them with a random pitch and volume.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    [Header("dog")]
    public AudioClip[] barkClips0;
    public AudioClip[] barkClips1;
    public AudioClip[] barkClips2;
    public AudioClip[] barkClips3;
    public AudioClip[] dashClips0;
    public AudioClip[] popClips0;
    public AudioClip[] knockedClips0;
    public AudioClip[] waterClips0;
    [Header("bone")]
    public AudioClip[] boneClips0;
    public AudioClip[] boneAppearClips0;
    [Header("frog")]
    public AudioClip[] frogClips0;
    [Header("ball")]
    public AudioClip[] ballClips0;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A null source or clip plays nothing.
    /// </summary>
    public void PlaySound(AudioSource _source, AudioClip _clip, float _pitchMin, float _pitchMax, float _volumeMin, float _volumeMax)
    {
        if (_source != null && _clip != null)
        {
            _source.pitch = Random.Range(_pitchMin, _pitchMax);
            _source.volume = Random.Range(_volumeMin, _volumeMax);
            _source.clip = _clip;
            _source.Play();
        }
    }
}
