/*
 * Pulls a rigidbody back toward where it started, like a damped spring; Start leaves an empty
 * object at the start position as the anchor.
 */
using UnityEngine;

public class SpringBackToOrigin : MonoBehaviour
{
	[HideInInspector]
	public Transform myTransform;
    [HideInInspector]
    public Rigidbody myRigidbody;
    [HideInInspector]
    public Transform targetTransform;

    [HideInInspector]
    public Vector3 localDst;
    [HideInInspector]
    public Vector3 localVel;

    [Header("settings")]
    public float force;
    public float drag;

    void Start()
	{
		myTransform = transform;
        myRigidbody = GetComponent<Rigidbody>();

        GameObject targetO = new GameObject("lilyTargetO");
        targetTransform = targetO.transform;
        targetTransform.position = myTransform.position;
    }

    void FixedUpdate()
    {
        // Force scales with distance: 2 units away with force 3 gives 6 toward the anchor, minus
        // velocity times drag; going through local space and AddRelativeForce keeps the same world
        // direction.
        localDst = myTransform.InverseTransformDirection(targetTransform.position - myTransform.position);
        myRigidbody.AddRelativeForce(localDst * force);
        localVel = myTransform.InverseTransformDirection(myRigidbody.velocity);
        myRigidbody.AddRelativeForce(-localVel * drag);

        Debug.DrawLine(myRigidbody.position, myRigidbody.position + myRigidbody.velocity.normalized, Color.red);
    }
}
