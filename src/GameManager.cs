using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the player and bone counts, collects a bone a player's dog has held for a short while,
/// and closes the park on Cancel.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    [Header("cameras")]
    public List<CameraScript> playerCameraScripts;

    [Header("fields")]
    public Transform voetbalveldBaseTransform;
    public Transform basketbalBaseTransform;

    [Header("audio")]
    public AudioSource mainAudioSource;
    public AudioSource mainAudioSource2;

    [HideInInspector]
    public int playerCount;
    [HideInInspector]
    public int boneCount;

    [HideInInspector]
    public bool redeemingBone;
    [HideInInspector]
    public bool collectingBone;
    [HideInInspector]
    public int redeemDur;
    [HideInInspector]
    public int redeemCounter;

    [HideInInspector]
    public bool parkIsClosing;

    void Awake()
    {
        instance = this;

        redeemDur = 30;
        redeemCounter = 0;
    }

    void Update()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            parkIsClosing = true;
        }

        // redeemingBone is written by the dog each frame it holds a bone, so it is read as "held
        // since the last frame" and cleared; a single stale frame never reaches redeemDur.
        if (redeemingBone)
        {
            if (redeemCounter < redeemDur)
            {
                redeemCounter++;
            }
            else if (!collectingBone)
            {
                collectingBone = true;
                redeemCounter = 0;
            }
        }
        else
        {
            redeemCounter = 0;
        }

        redeemingBone = false;
    }

    public void AddPlayer()
    {
        playerCount++;
    }

    public void AddBone()
    {
        boneCount++;
    }
}
