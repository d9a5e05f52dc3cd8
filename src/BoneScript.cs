/*
 * A bone pickup that spawns dust, plays two sounds and adds itself to BoneManager's list when it
 * starts. A DogHead can take it with Grab once a 30-Update cooldown has run out. While
 * fullyGrabbed is set, a coroutine that runs after each physics step pins the bone in front of the
 * holder's mouth. Release turns physics back on and throws the bone with an impulse and a random
 * spin. If GameManager's collectingBone flag is set at release, Collect runs 15 Updates later; it
 * removes the bone from the list, destroys it and calls AddBone.
 */
using UnityEngine;
using System.Collections;

public class BoneScript : MonoBehaviour
{
    [HideInInspector]
    public Transform myTransform;
    [HideInInspector]
    public Rigidbody myRigidbody;
    [HideInInspector]
    public MeshCollider myCollider;
    [HideInInspector]
    public GrabbableScript myGrabbableScript;
    [HideInInspector]
    public DogHead grabbedBy;

    /// <summary>
    /// Grab cooldown measured in Update calls: Grab and Release reset the counter to 0, and Update
    /// counts it back up to canBeGrabbedDur.
    /// </summary>
    [HideInInspector]
    public int canBeGrabbedDur;
    [HideInInspector]
    public int canBeGrabbedCounter;

    [HideInInspector]
    public bool fullyGrabbed;

    /// <summary>
    /// Set by Release while collecting. From then on Update only counts collectCounter up to
    /// collectDur and then calls Collect.
    /// </summary>
    [HideInInspector]
    public bool doCollect;
    [HideInInspector]
    public int collectDur;
    [HideInInspector]
    public int collectCounter;

    /// <summary>
    /// One WaitForFixedUpdate instance is reused by every loop of the coroutine.
    /// </summary>
    WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

    void Start()
    {
        myTransform = transform;

        myRigidbody = GetComponent<Rigidbody>();
        myCollider = GetComponent<MeshCollider>();
        myGrabbableScript = GetComponent<GrabbableScript>();

        grabbedBy = null;

        canBeGrabbedDur = 30;
        canBeGrabbedCounter = 0;

        collectDur = 15;
        collectCounter = 0;

        PrefabManager.instance.SpawnPrefab(PrefabManager.instance.dustParticles0[5], myTransform.position, Quaternion.identity);

        AudioManager.instance.PlaySound(GameManager.instance.mainAudioSource, AudioManager.instance.boneClips0[0], 0.675f, 0.8f, 0.300f, 0.325f);
        AudioManager.instance.PlaySound(GameManager.instance.mainAudioSource2, AudioManager.instance.boneAppearClips0[0], 0.675f, 0.8f, 0.300f, 0.325f);

        StartCoroutine(LateFixedUpdate());

        // Collect removes this entry again before destroying the object.
        BoneManager.instance.allBoneScripts.Add(this);
    }

    void Update()
    {
        if (doCollect)
        {
            // Example with collectDur 15: the counter goes from 0 to 15 over 15 Updates, and
            // Collect is called on the 16th.
            if (collectCounter < collectDur)
            {
                collectCounter++;
            }
            else
            {
                Collect();
            }

            // Returning here freezes the grab cooldown while the bone waits to be collected.
            return;
        }

        if (canBeGrabbedCounter < canBeGrabbedDur)
        {
            canBeGrabbedCounter++;
        }
    }

    //need this in a lateFixedUpdate, else doesnt follow properly on framerate drops
    IEnumerator LateFixedUpdate()
    {
        while (true)
        {
            yield return waitForFixedUpdate;

            // Having grabbedBy set is not enough to follow the mouth; fullyGrabbed must also be
            // true.
            if (fullyGrabbed)
            {
                if (grabbedBy != null)
                {
                    Vector3 targetPos = grabbedBy.myMouth.position;

                    // The bone sits 0.1125 units in front of the mouth, along the direction the
                    // face points.
                    targetPos += (grabbedBy.myFace.forward * 0.1125f);

                    myTransform.position = targetPos;
                    // The extra 90° turn about y lays the bone across the face direction, not
                    // along it.
                    myTransform.rotation = Quaternion.LookRotation(grabbedBy.myFace.forward) * Quaternion.Euler(0f, 90f, 0f);
                }
                else
                {
                    //drop cause grabbedby object got destroyed
                    Release(null, 1f);
                }
            }
        }
    }

    public void DisablePhysics()
    {
        if (myRigidbody != null)
        {
            // Collision detection drops to Discrete while the body is kinematic. EnablePhysics
            // makes the body dynamic first and then restores Continuous.
            myRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            myRigidbody.isKinematic = true;
            myRigidbody.useGravity = false;
        }

        if (myCollider != null)
        {
            myCollider.enabled = false;
        }
    }

    public void EnablePhysics()
    {
        if (myRigidbody != null)
        {
            myRigidbody.isKinematic = false;
            myRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
            myRigidbody.useGravity = true;
        }

        if (myCollider != null)
        {
            myCollider.enabled = true;
        }
    }

    public void Grab(DogHead _by)
    {
        // Calls made during the cooldown are ignored. A successful grab restarts the cooldown, so
        // the bone cannot be released and grabbed again at once.
        if (canBeGrabbedCounter >= canBeGrabbedDur)
        {
            DisablePhysics();
            grabbedBy = _by;

            canBeGrabbedCounter = 0;
        }
    }

    public void Release(DogHead _by, float _upFac)
    {
        grabbedBy = null;
        canBeGrabbedCounter = 0;

        // The flag is cleared below, so only one release consumes a collect request.
        if (GameManager.instance.collectingBone)
        {
            doCollect = true;
            collectCounter = 0;

            if (myGrabbableScript != null)
            {
                // The script is taken out of the manager's list before the component is destroyed,
                // so the list keeps no entry for it.
                if (GrabbableManager.instance != null && GrabbableManager.instance.allGrabbables.Count > 0)
                {
                    GrabbableManager.instance.allGrabbables.Remove(myGrabbableScript);
                }

                Destroy(myGrabbableScript);
            } 

            GameManager.instance.collectingBone = false;          
        }

        

        // Physics comes back in both paths, so a bone that is about to be collected still falls
        // for its 15 Updates.
        EnablePhysics();

        // Example with _by given and _upFac 1: the direction is (0, 0.5, 0) plus half the face's
        // forward. Scaled by 5/60, that is about 0.042 upward and 0.042 forward.
        Vector3 releaseUpForce = Vector3.up * (0.5f * _upFac);
        if (_by != null)
        {
            releaseUpForce += _by.myFace.forward * 0.5f;
        }

        // Impulses do not depend on the frame rate: releaseSpeed is 5 / 60 ≈ 0.083, so a plain
        // drop adds an impulse of about 0.042 upward.
        float releaseSpeed = 5f / 60f;
        myRigidbody.AddForce(releaseUpForce * releaseSpeed, ForceMode.Impulse);

        //rotation
        float sign0 = Mathf.Sign(Random.Range(-1f, 1f));
        float sign1 = Mathf.Sign(Random.Range(-1f, 1f));
        float sign2 = Mathf.Sign(Random.Range(-1f, 1f));
        
        float add = 50000f;
        Vector3 torqueVec = Vector3.zero;
        // Each axis gets 30000 to 50000, which over 60 gives roughly 500 to 833 torque impulse at
        // any frame rate.
        torqueVec.x = Random.Range(add * 0.6f, add) * sign0;
        torqueVec.y = Random.Range(add * 0.6f, add) * sign1;
        torqueVec.z = Random.Range(add * 0.6f, add) * sign2;

        myRigidbody.AddTorque(torqueVec / 60f, ForceMode.Impulse);
    }

    public void Collect()
    {
        PrefabManager.instance.SpawnPrefab(PrefabManager.instance.dustParticles0[5], myTransform.position, Quaternion.identity);

        // The Contains check keeps Remove from running for a bone that is not registered.
        if (BoneManager.instance.allBoneScripts.Contains(this))
        {
            BoneManager.instance.allBoneScripts.Remove(this);
        }

        Destroy(gameObject);

        GameManager.instance.AddBone();
    }
}
