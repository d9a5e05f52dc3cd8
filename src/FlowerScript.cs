/*
 * Builds a flower as a line-rendered stem from this object to a physics-driven top. Start rolls a
 * height, spawns root, top and optional water circle through PrefabManager, and registers with
 * FlowerManager, whose FixedUpdate calls CustomFixedUpdate. For the first 60 steps the spring
 * always runs; after that it runs only while a DogManager player front sphere is within 8 units,
 * and ActivateSpring or DeactivateSpring fire on each change. Every step the target is moved
 * height units along this object's up axis, and the line is redrawn.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class FlowerScript : MonoBehaviour
{
    /// <summary>
    /// True while spring forces are applied; it is also compared against nearPlayer so
    /// Activate/Deactivate run only on a change.
    /// </summary>
    private bool doUpdate;
    
    private bool nearPlayer;
    /// <summary>
    /// Stored squared so it compares directly with sqrMagnitude.
    /// </summary>
    private float updateThreshold;

    /// <summary>
    /// Warm-up length in fixed steps, during which the spring runs regardless of the player.
    /// </summary>
    private int updateOnStartDur;
    private int updateOnStartCounter;

    private Transform myTransform;
    [HideInInspector]
    public Transform myVisuals;

    [HideInInspector]
    public Transform flowerTopTransform;
    [HideInInspector]
    public Rigidbody flowerTopRigidbody;
    [HideInInspector]
    public SphereCollider flowerTopCollider;
    private float height;
    [HideInInspector]
    public Transform topTargetTransform;

    public float drag;
    public float force;

    /// <summary>
    /// Offset to the target and velocity, both in the top's local space; zeroed whenever the spring
    /// is toggled.
    /// </summary>
    private Vector3 localDst;
    private Vector3 localVel;

    private LineRenderer myLine;
    public Material lineMat;

    public int myIndex;
    public float heightMin;
    public float heightMax;

    public bool randomRot;

    public Vector3 rotOffset;

    /// <summary>
    /// Multiplies the top's base scale of 0.325, so 2 gives 0.65.
    /// </summary>
    public float sclFac;
    public float extraRotHeight;

    public bool lockOnY;

    public bool hasWaterCircle;
    [HideInInspector]
    public Transform waterCircleTransform;
    public LayerMask waterLayerMask;

    void Start()
    {
        doUpdate = false;
        nearPlayer = false;
        float distThreshold = 8f;
        updateThreshold = distThreshold * distThreshold;

        updateOnStartDur = 60;
        updateOnStartCounter = 0;

        myTransform = this.transform;
        if (randomRot)
        {
            float rotFac = 10f;
            // Each axis is tilted within ±10 degrees, which also tilts the up axis the target is
            // placed along.
            myTransform.rotation = Quaternion.Euler(Random.Range(-rotFac, rotFac), Random.Range(-rotFac, rotFac), Random.Range(-rotFac, rotFac));
        }

        height = Random.Range(heightMin, heightMax);

        GameObject topTargetO = new GameObject("topTargetO");
        topTargetTransform = topTargetO.transform;

        Transform rootTransform = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.flowerRoot0[0], myTransform.position, Quaternion.identity).transform;
        float rSclFac = 0.25f;
        rootTransform.localScale = Vector3.one * rSclFac;

        GameObject flowerTopO = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.flowerTop0[myIndex], myTransform.position, Quaternion.identity);
        flowerTopTransform = flowerTopO.transform;
        myVisuals = flowerTopTransform.Find("visuals");
        float topSclFac = 0.325f * sclFac;
        flowerTopTransform.localScale = Vector3.one * topSclFac;

        flowerTopRigidbody = flowerTopO.GetComponent<Rigidbody>();
        flowerTopCollider = flowerTopO.GetComponent<SphereCollider>();

        GameObject lineO = new GameObject("flowerLineO");
        LineRenderer line = lineO.AddComponent<LineRenderer>();
        float lineWidth = 0.1f;
        line.startWidth = lineWidth;
        line.endWidth = lineWidth;
        line.positionCount = 2;
        line.useWorldSpace = true;
        line.material = lineMat;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
        line.receiveShadows = false;
        myLine = line;

        if(hasWaterCircle)
        {
            GameObject waterCircleO = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.waterCircles0[0], Vector3.zero, Quaternion.identity);
            waterCircleTransform = waterCircleO.transform;
            float waterCircleSclFac = 0.325f;
            waterCircleTransform.localScale = Vector3.one * waterCircleSclFac;
        }

        // Registration comes last, so the manager never steps a flower whose references are still
        // unset.
        FlowerManager.instance.allFlowerScripts.Add(this);
    }

    public void CustomFixedUpdate()
    {
        // During warm-up doUpdate is forced true without ActivateSpring; at step 61 a flower with
        // no player near sees doUpdate true and calls DeactivateSpring.
        if(updateOnStartCounter < updateOnStartDur)
        {
            doUpdate = true;
            updateOnStartCounter++;
        }
        else
        {
            // With no DogManager instance, doUpdate keeps whatever state it had after warm-up.
            if(DogManager.instance != null)
            {
                // When the sphere list is null or empty, nearPlayer is not reset and keeps its
                // last value.
                if(DogManager.instance.playerFrontSpheres != null && DogManager.instance.playerFrontSpheres.Count > 0)
                {
                    nearPlayer = false;
                    int pSphereCount = DogManager.instance.playerFrontSpheres.Count;
                    for(int i = 0; i < pSphereCount; i++)
                    {
                        DogSphere dSphere = DogManager.instance.playerFrontSpheres[i];
                        if(dSphere != null && dSphere.myTransform != null)
                        {
                            // One close sphere is enough: a sphere 6 units away gives 36, within
                            // 64.
                            if((dSphere.myTransform.position - myTransform.position).sqrMagnitude <= updateThreshold)
                            {
                                nearPlayer = true;
                            }
                        }
                    }
                }

                if (nearPlayer)
                {
                    if (!doUpdate)
                    {
                        ActivateSpring();
                        doUpdate = true;
                    }
                }
                else
                {
                    if (doUpdate)
                    {
                        DeactivateSpring();
                        doUpdate = false;
                    }
                }
            }
        }

        // Both run even while inactive, so the target keeps following this object and the line
        // stays drawn.
        UpdateSpring();
        UpdateLine();
    }

    private void UpdateTop()
    {
        Vector3 targetPosition = myTransform.position;
        // With no tilt, height 1.5 and position at the origin, the target is (0, 1.5, 0).
        targetPosition += myTransform.up * height;

        topTargetTransform.position = targetPosition;
    }

    private void UpdateRotation()
    {
        Vector3 curPosA = myTransform.position;
        Vector3 curPosB = flowerTopTransform.position + (Vector3.up * extraRotHeight);
        Vector3 diff = (curPosB - curPosA).normalized;
        // The normalized vector has length 1, or 0 when the points coincide, so this only skips
        // the zero case.
        if(diff.magnitude > 0.0125f)
        {
            Quaternion targetRot = Quaternion.LookRotation(diff, myTransform.forward);
            // The -90 degree turn about X makes the visuals' up axis point along diff, then
            // rotOffset is applied in local space.
            targetRot *= Quaternion.Euler(-90f, 0f, 0f);
            targetRot *= Quaternion.Euler(rotOffset);
            // Called from FixedUpdate, so deltaTime is the fixed step; at 0.02 each step covers
            // 0.2 of the remaining angle.
            myVisuals.rotation = Quaternion.Slerp(myVisuals.rotation, targetRot, 10f * Time.deltaTime);
        }
    }

    private void UpdateSpring()
    {
        UpdateTop();
        if (doUpdate)
        {
            // The offset is converted to local space and applied as a relative force, so the net
            // pull is the world offset times force.
            localDst = flowerTopTransform.InverseTransformDirection(topTargetTransform.position - flowerTopTransform.position);
            flowerTopRigidbody.AddRelativeForce(localDst * force);

            localVel = flowerTopTransform.InverseTransformDirection(flowerTopRigidbody.velocity);
            // Damping opposes the current velocity in proportion to drag.
            flowerTopRigidbody.AddRelativeForce(-localVel * drag);

            UpdateRotation();

            if(lockOnY)
            {
                // Despite its name this is a world position; only its y is replaced by the
                // target's height.
                Vector3 localPos = myVisuals.position;
                localPos.y = topTargetTransform.position.y;
                myVisuals.position = localPos;
            }
        }
    }

    private void UpdateLine()
    {
        Vector3 linePosA = myTransform.position;
        if (hasWaterCircle)
        {
            Vector3 rayStart = topTargetTransform.position;
            Vector3 rayEnd = myTransform.position;
            RaycastHit hit;
            // Casting from the target down to the base finds the water surface; the 0.025 lift
            // keeps stem and circle just above it, and with no hit they sit at the base.
            if (Physics.Linecast(rayStart, rayEnd, out hit, waterLayerMask))
            {
                linePosA = hit.point + (Vector3.up * 0.025f);
            }
            waterCircleTransform.position = linePosA;
        }
        myLine.SetPosition(0, linePosA);
        // The stem ends 0.0125 below the top along the top's own down axis.
        myLine.SetPosition(1, flowerTopTransform.position + (flowerTopTransform.up * -0.0125f));
    }

    /// <summary>
    /// Clears velocity and wakes the body so the top restarts from rest; the collider is on only
    /// while the spring is active.
    /// </summary>
    public void ActivateSpring()
    {
        if (flowerTopRigidbody != null)
        {
            localDst = Vector3.zero;
            localVel = Vector3.zero;
            flowerTopRigidbody.velocity = Vector3.zero;
            flowerTopRigidbody.WakeUp();
        }
        if (flowerTopCollider != null)
        {
            flowerTopCollider.enabled = true;
        }
    }

    /// <summary>
    /// Stops and sleeps the top where it is and disables its collider.
    /// </summary>
    public void DeactivateSpring()
    {
        if (flowerTopRigidbody != null)
        {
            localDst = Vector3.zero;
            localVel = Vector3.zero;
            flowerTopRigidbody.velocity = Vector3.zero;
            flowerTopRigidbody.Sleep();
        }
        if (flowerTopCollider != null)
        {
            flowerTopCollider.enabled = false;
        }
    }

    void OnDrawGizmos()
    {
        Debug.DrawLine(transform.position, transform.position + Vector3.up, Color.magenta);
    }
}
