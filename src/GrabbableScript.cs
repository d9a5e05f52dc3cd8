/*
 * Gives dogs and humans a single handle on any carried item (ball, bone, stick or frog) and
 * forwards each grab, release and fully-grabbed change to the item's own script. Start caches the
 * components, registers the item with GrabbableManager and starts a loop that runs after each
 * physics step. While a human holds the item, that loop keeps it at the human's first hand and the
 * item stays kinematic with its collider off. HumanRelease reverses this and throws it. Update
 * recomputes canBeGrabbed every frame from the item script's own counter.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The one face that dogs and humans grab an item through. Grab, Release and SetFullyGrabbed are
/// handed on to the item's own BoneScript, MiscGrabObject or FrogScript. While a human holds the
/// item it is kinematic and kept at that human's hand.
/// </summary>
public class GrabbableScript : MonoBehaviour
{
    /// <summary>
    /// A tag for what kind of item this is. The forwarding itself picks its target by which script
    /// is present, not by this tag.
    /// </summary>
    public enum GrabType
    {
        Ball,
        Bone,
        Misc
    }

    public GrabType myGrabType;

    [HideInInspector]
    public Transform myTransform;
    Rigidbody myRigidbody;
    Collider myCollider;
    BoneScript myBoneScript;
    MiscGrabObject myMiscGrabObject;
    FrogScript myFrogScript;

    [HideInInspector]
    public DogHead grabbedBy;
    public HumanSphere humanGrabbedBy;
    [HideInInspector]
    public bool fullyGrabbed;
    [HideInInspector]
    public bool canBeGrabbed;

    /// <summary>
    /// A single instance reused on every iteration of the fixed-step loop.
    /// </summary>
    WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

    void Start()
    {
        myTransform = transform;
        myRigidbody = GetComponent<Rigidbody>();
        myCollider = GetComponent<Collider>();
        myBoneScript = GetComponent<BoneScript>();
        myMiscGrabObject = GetComponent<MiscGrabObject>();
        myFrogScript = GetComponent<FrogScript>();

        // An item that starts out in a human's hand goes kinematic with its collider off from the
        // start.
        if (humanGrabbedBy != null)
        {
            SetPhysics(false);
        }

        GrabbableManager.instance.allGrabbables.Add(this);

        StartCoroutine(LateFixedUpdate());
    }

    void Update()
    {
        // Each item counts its own cooldown.
        if (myBoneScript != null)
        {
            // Checks BoneScript first, then MiscGrabObject, then FrogScript. If none is present,
            // canBeGrabbed keeps its last value.
            canBeGrabbed = myBoneScript.canBeGrabbedCounter >= myBoneScript.canBeGrabbedDur;
        }
        else if (myMiscGrabObject != null)
        {
            canBeGrabbed = myMiscGrabObject.canBeGrabbedCounter >= myMiscGrabObject.canBeGrabbedDur;
        }
        else if (myFrogScript != null)
        {
            canBeGrabbed = myFrogScript.canBeGrabbedCounter >= myFrogScript.canBeGrabbedDur;
        }
    }

    IEnumerator LateFixedUpdate()
    {
        while (true)
        {
            // Waits until each physics step has finished, so the hand snap overrides any movement
            // the physics step gave the item.
            yield return waitForFixedUpdate;

            if (humanGrabbedBy != null && humanGrabbedBy.handTransforms != null && humanGrabbedBy.handTransforms.Count > 0)
            {
                // Only the first hand is followed.
                myTransform.position = humanGrabbedBy.handTransforms[0].position;
            }
        }
    }

    /// <summary>
    /// The dog head's fields are set before the item script is called. The call goes only to the
    /// first script found, in the same order as Update.
    /// </summary>
    public void Grab(ref DogHead _by)
    {
        grabbedBy = _by;
        _by.grabbing = true;
        _by.grabbableGrabbed = this;

        if (myBoneScript != null)
        {
            myBoneScript.Grab(_by);
        }
        else if (myMiscGrabObject != null)
        {
            myMiscGrabObject.Grab(_by);
        }
        else if (myFrogScript != null)
        {
            myFrogScript.Grab(_by);
        }
    }

    public void SetFullyGrabbed(bool _value)
    {
        fullyGrabbed = _value;

        if (myBoneScript != null)
        {
            myBoneScript.fullyGrabbed = _value;
        }
        else if (myMiscGrabObject != null)
        {
            myMiscGrabObject.fullyGrabbed = _value;
        }
        else if (myFrogScript != null)
        {
            myFrogScript.fullyGrabbed = _value;
        }
    }

    /// <summary>
    /// The item script is told first, while the head still shows it as holding this item, and the
    /// links are cleared afterwards.
    /// </summary>
    public void Release(ref DogHead _by, float _upFac)
    {
        if (myBoneScript != null)
        {
            myBoneScript.Release(_by, _upFac);
        }
        else if (myMiscGrabObject != null)
        {
            myMiscGrabObject.Release(_by, _upFac);
        }
        else if (myFrogScript != null)
        {
            myFrogScript.Release(_by, _upFac);
        }

        grabbedBy = null;
        _by.grabbing = false;
        _by.grabbableGrabbed = null;

        // BoneScript does not clear its own flag, so both are cleared here.
        SetFullyGrabbed(false);
    }

    /// <summary>
    /// The throw: from the hand, up and toward the dog closest to the human (forward when none),
    /// scaled by _fac.
    /// </summary>
    public void HumanRelease(ref HumanSphere _by, float _fac)
    {
        humanGrabbedBy = null;
        _by.humanGrabbableGrabbing = null;
        _by.justThrewBallCounter = 0;
        // The lower sphere is marked as having just thrown, which is what Status reports.
        _by.targetSphere.humanGrabbableJustThrown = this;

        SetPhysics(true);

        Vector3 throwDir = _by.myTransform.forward;
        if (_by.targetSphere.closestDog != null)
        {
            // Aims at the dog closest to the lower sphere. Without one, the throw goes along the
            // upper sphere's forward.
            throwDir = _by.targetSphere.closestDog.myTransform.position - myTransform.position;
        }
        throwDir.y = 0f;
        // Flattening then adding up gives a 45-degree throw. For example, a dog due east gives (1,
        // 1, 0). A dog straight above flattens to zero, so the throw goes straight up.
        throwDir = throwDir.normalized + Vector3.up;

        float throwSpeed = 8f;
        // VelocityChange ignores mass. With _fac 1, the east throw adds a velocity of (8, 8, 0).
        myRigidbody.AddForce(throwDir * (throwSpeed * _fac), ForceMode.VelocityChange);
    }

    void SetPhysics(bool _on)
    {
        myRigidbody.isKinematic = !_on;
        // A free item uses continuous collision detection; a held item uses discrete.
        myRigidbody.collisionDetectionMode = _on ? CollisionDetectionMode.Continuous : CollisionDetectionMode.Discrete;
        myCollider.enabled = _on;
    }
}
