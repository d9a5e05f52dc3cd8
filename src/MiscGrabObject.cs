/*
 * Makes a loose physics object carriable in a DogHead's mouth. Grab turns off its collider and
 * makes its rigidbody kinematic, and while fullyGrabbed is set a coroutine snaps it in front of
 * the holder's mouth after each physics step; Release restores physics and, given a releaser,
 * tosses it up and forward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiscGrabObject : MonoBehaviour
{
	[HideInInspector]
	public Transform myTransform;
    [HideInInspector]
	public CapsuleCollider myCollider;
    [HideInInspector]
    public Rigidbody myRigidbody;
    [HideInInspector]
    public GrabbableScript myGrabbableScript;

    [HideInInspector]
    public bool canBeGrabbed;
    [HideInInspector]
    public DogHead grabbedBy;
    [HideInInspector]
    public int canBeGrabbedDur;
    /// <summary>
    /// canBeGrabbedCounter counts frames up to canBeGrabbedDur, and both Grab and Release reset it
    /// to zero.
    /// </summary>
    [HideInInspector]
    public int canBeGrabbedCounter;
    
    [HideInInspector]
    public bool fullyGrabbed;
    
    WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

    private void Start()
	{
		myTransform = transform;
        myRigidbody = GetComponent<Rigidbody>();
        myCollider = GetComponent<CapsuleCollider>();
        myGrabbableScript = GetComponent<GrabbableScript>();

        StartCoroutine(LateFixedUpdate());
    }

    void Update()
	{
        if (canBeGrabbedCounter<canBeGrabbedDur)
        {
            canBeGrabbedCounter++;
        }
    }

    IEnumerator LateFixedUpdate()
    {
        while (true)
        {
            // WaitForFixedUpdate resumes after each physics step, so the snapping below follows
            // that step's simulation.
            yield return waitForFixedUpdate;

            if (fullyGrabbed)
			{
                if (grabbedBy != null)
				{
                    Vector3 tempPos = grabbedBy.myMouth.position;
                    tempPos += grabbedBy.myFace.forward * 0.1125f;
                    myTransform.position = tempPos;
                    // The object sits 0.1125 units ahead of the mouth along the face's forward,
                    // turned a quarter turn about the up axis relative to that direction.
                    myTransform.rotation = Quaternion.LookRotation(grabbedBy.myFace.forward) * Quaternion.Euler(0f, 90f, 0f);
                }
                else
				{
                    // With no holder left, Release(null) restores physics without any toss.
                    Release(null,1f);
				}
            }
        }
    }

    public void Grab(DogHead _by)
	{
		myCollider.enabled = false;
		// Continuous detection is switched off before the body goes kinematic, and Release
		// restores it only after the body is dynamic again, since Unity does not support
		// Continuous mode on kinematic bodies.
		myRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
        myRigidbody.isKinematic = true;
        grabbedBy = _by;
        canBeGrabbedCounter = 0;
        _by.grabbing = true;
        fullyGrabbed = false;
    }

    public void Release(DogHead _by,float _upFac)
	{
        myCollider.enabled = true;
        myRigidbody.isKinematic = false;
        myRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        grabbedBy = null;
        canBeGrabbedCounter = 0;
        if (_by != null)
        {
            _by.grabbing = false;

            Vector3 tempDir = Vector3.up * (0.5f * _upFac);
            tempDir += _by.myFace.forward * 0.5f;
            // tempSpeed is 30 / 60 = 0.5 at any frame rate, so with _upFac 1 the impulse is 0.25
            // up plus 0.25 forward.
            float tempSpeed = 30f / 60f;
            myRigidbody.AddForce((tempDir * tempSpeed), ForceMode.Impulse);
        }

        fullyGrabbed = false;
    }
}
