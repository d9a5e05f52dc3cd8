/*
 * Drives one sphere of a two-sphere human figure. A lower sphere, with targetSphere unset, is
 * moved by hInput and vInput, looks for nearby dogs and grabbables, and stands on raycast spring
 * legs. An upper sphere, with targetSphere set, is pulled by a spring force toward a point above
 * that lower sphere and runs the ball-throw timer. Frame counters advanced in Update (knock
 * recovery, step cycle, throw wind-up) feed the physics and pose code in FixedUpdate. A coroutine
 * resumed after each physics step then rebuilds the body line, legs and arms from the settled
 * positions. The two spheres read each other's grab and throw state through targetSphere and
 * myTopSphere.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HumanSphere : MonoBehaviour
{
    /// <summary>
    /// A reference to this component that can be passed by ref to HumanRelease, because C# does not
    /// let this itself be passed by ref inside a class.
    /// </summary>
    private HumanSphere self;
    // 0 : normal
    // 1 : knocked over
    public enum PhysicsState { Normal, Knocked };
    public PhysicsState curPhysicsState;
    // 0 : roam
    // 1 : follow dog?
    // 2 : flee from something
    // 3 : knocked over
    public enum AIState { Roam, Follow, Flee, Knocked };
    public AIState curAIState;

    private int knockedDur;
    private int knockedCounter;

    [HideInInspector]
    public Transform myRefTransform;
    [HideInInspector]
    public HumanHead myHumanHead;

    [HideInInspector]
    public Transform myTransform;

    [HideInInspector]
    public Rigidbody myRigidbody;

    [HideInInspector]
    public MeshRenderer myMeshRenderer;

    [HideInInspector]
    public Transform myVisuals;

    [HideInInspector]
    public Vector3 visualsOffTarget;
    [HideInInspector]
    public Vector3 visualsOffCur;

    /// <summary>
    /// When set, this sphere is the upper body and follows that lower sphere. When null, this
    /// sphere is the lower one that takes input and searches for dogs and grabbables.
    /// </summary>
    [Header("target sphere")]
    public HumanSphere targetSphere;
    /// <summary>
    /// The upper sphere, as seen from the lower one: ApplyInput and UpdateLegs read its grabbed
    /// object and throw timer, so it must be assigned wherever those run.
    /// </summary>
    public HumanSphere myTopSphere;

    /// <summary>
    /// 0 or 1. Flips the bob direction in FixedUpdate, the stride sign in UpdateLegs and the
    /// running step phase, so the two rows move out of step.
    /// </summary>
    [HideInInspector]
    public int rowIndex;

    [HideInInspector]
    public bool grounded;
    [HideInInspector]
    public bool moving;
    [HideInInspector]
    public bool inAir;
    /// <summary>
    /// Index (0 or 1) of the leg whose step is under way; Update toggles it each time stepCounter
    /// passes stepRate.
    /// </summary>
    private int legTurn;
    private int stepRateBase, stepRate, stepCounter;


    private float desiredX, desiredZ, desiredOffX, desiredOffZ;

    [Header("movement")]
    [HideInInspector]
    public float hInput;
    [Header("movement")]
    [HideInInspector]
    public float vInput;

    [HideInInspector]
    public Vector3 moveDir;

    // roam
    private float tt;
    private int roamWaitDurMin, roamWaitDurMax, roamWaitDur, roamWaitCounter;
    private int roamDurMin, roamDurMax, roamDur, roamCounter;

    // following
    private DogSphere dogSphereFollow;
    private int stopRunningDur, stopRunningCounter;
    private int turningDur, turningCounter;

    [HideInInspector]
    public bool running;
    [HideInInspector]
    public float runFacTarget, runFacCur;

    private int throwBallDur, throwBallCounter;
    [HideInInspector]
    public int justThrewBallDur, justThrewBallCounter;


    [HideInInspector]
    public DogSphere closestDog;

    [HideInInspector]
    public List<DogSphere> myFollowers;

    [HideInInspector]
    public bool mouthOpen;

    /// <summary>
    /// Wind-up progress recomputed each frame from throwBallCounter; UpdateArms squares it to swing
    /// the arms back and forth.
    /// </summary>
    private float throwP;

    [HideInInspector]
    public Transform topTargetTransform;

    [HideInInspector]
    public bool hasLegs;
    [HideInInspector]
    public bool hasArms;

    [HideInInspector]
    public float myRadius;
    [HideInInspector]
    public float legLength;
    [HideInInspector]
    public float legWidth;
    [HideInInspector]
    public float footRadius;
    [HideInInspector]
    public float bodyLengthFac;
    [HideInInspector]
    public float massFactor;
    [HideInInspector]
    public float spdFactor;

    /// <summary>
    /// Three control points: this sphere's visuals, a spring-driven middle point, and the target
    /// sphere's visuals.
    /// </summary>
    [HideInInspector]
    public Vector3[] bodyPoints;
    [HideInInspector]
    public LineRenderer bodyLine;
    [HideInInspector]
    public Vector3 bodyMidPointTarget;
    [HideInInspector]
    public Vector3 bodyMidPointCur;
    [HideInInspector]
    public Vector3 bodyMidPointAdd;

    /// <summary>
    /// Per leg, [0] is the hip and [1] the foot. Target is rebuilt each physics step; Cur takes the
    /// hip directly and eases the foot toward its target.
    /// </summary>
    [HideInInspector]
    public List<Vector3[]> legPointsTarget;
    [HideInInspector]
    public List<Vector3[]> legPointsCur;
    /// <summary>
    /// Small random horizontal foot offset per leg, renewed when that leg ends its step while
    /// moving.
    /// </summary>
    [HideInInspector]
    public List<Vector3> legEndOff;
    [HideInInspector]
    public List<LineRenderer> myLegs;
    [HideInInspector]
    public List<Transform> footTransforms;
    /// <summary>
    /// Per-leg result of the last ground linecast; Update derives grounded from these.
    /// </summary>
    [HideInInspector]
    public List<bool> legGrounded;

    [HideInInspector]
    public List<Vector3[]> armPointsTarget;
    [HideInInspector]
    public List<Vector3[]> armPointsCur;
    [HideInInspector]
    public List<Vector3> armEndOff;
    [HideInInspector]
    public List<LineRenderer> myArms;
    [HideInInspector]
    public List<Transform> handTransforms;

    [HideInInspector]
    public GrabbableScript closestGrabbable;
    /// <summary>
    /// While non-null on the upper sphere, the throw timer can run and arm 0 takes the wind-up
    /// pose. The lower sphere's ApplyInput only turns the body while its myTopSphere holds
    /// something.
    /// </summary>
    public GrabbableScript humanGrabbableGrabbing;
    /// <summary>
    /// While set, the lower sphere turns its visuals relative to this object in FixedUpdate, and
    /// ApplyInput faces it.
    /// </summary>
    public GrabbableScript humanGrabbableJustThrown;


    /// <summary>
    /// One instance is reused by the coroutine on every step rather than allocating a new one each
    /// time.
    /// </summary>
    WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

    [Header("layerMasks")]
    public LayerMask groundLayerMask;
    public LayerMask avoidLayerMask;

    [Header("materials")]
    public Material limbMat;
    public Material bodyMat;
    public Material headMat;
    [HideInInspector]
    public Material bodyLineMat;


    /// <summary>
    /// Gain and damping of the upper sphere's pull toward topTargetTransform: force scales the
    /// offset and drag scales the velocity.
    /// </summary>
    public float drag, force;

    private Vector3 localDst;
    private Vector3 localVel;

    void Start()
    {
        self = this;

        // Random start time, so the time-based offsets of different spheres begin out of phase.
        tt = Random.Range(0f, 100000f);

        curPhysicsState = PhysicsState.Normal;

        // Durations here are counts of Update calls: 1 * 60 * 4 = 240, about four seconds at 60
        // frames per second.
        knockedDur = 1 * 60 * 4;
        // Starting the counter at its limit means a new sphere is not mid-recovery.
        knockedCounter = knockedDur;

        myTransform = transform;
        myRigidbody = GetComponent<Rigidbody>();
        // massFactor is added on top of whatever mass the Rigidbody already has.
        myRigidbody.mass += massFactor;

        // All animated offsets and rotations go to this child, not to the physics body.
        myVisuals = myTransform.Find("visuals");

        // The upper sphere takes its material from the lower sphere's bodyMat.
        if (targetSphere != null)
        {
            myMeshRenderer = myVisuals.GetComponent<MeshRenderer>();
            myMeshRenderer.material = targetSphere.bodyMat;
        }

        myFollowers = new List<DogSphere>();

        SetAIState(AIState.Roam);

        roamWaitDurMin = 1 * 60 * 1;
        roamWaitDurMax = 1 * 60 * 4;
        // Random.Range with int arguments excludes the maximum, so roamWaitDur falls in 60..239
        // and roamDur in 60..119.
        roamWaitDur = Mathf.RoundToInt(Random.Range(roamWaitDurMin, roamWaitDurMax));
        roamWaitCounter = 0;
        roamDurMin = 1 * 60 * 1;
        roamDurMax = 1 * 60 * 2;
        roamDur = Mathf.RoundToInt(Random.Range(roamDurMin, roamDurMax));
        roamCounter = 0;

        throwBallDur = 1 * 60 * 5;
        throwBallCounter = 0;
        // 60 + 30 = 90 ticks after a throw during which the lean-back and raised-limb poses hold.
        justThrewBallDur = 1 * 60 * 1 + 1 * 30;
        justThrewBallCounter = justThrewBallDur;

        stopRunningDur = 1 * 60 * 1;
        stopRunningCounter = 0;

        turningDur = 1 * 30;
        turningCounter = 0;

        desiredX = myTransform.position.x;
        desiredZ = myTransform.position.z;

        moving = false;
        // 12 ticks per step when walking; Update shortens it to 7 when running.
        stepRateBase = 1 * 12;
        stepRate = stepRateBase;
        stepCounter = 0;
        legTurn = 1;

        // Feet and hands are scaled by this, e.g. legWidth 0.1 gives spheres of size 0.2.
        footRadius = legWidth * 2;

        // white body line
        if (targetSphere != null)
        {
            GameObject bodyLineO = new GameObject("bodyLineO");
            LineRenderer myLine = bodyLineO.AddComponent<LineRenderer>();
            myLine.positionCount = 3;
            // The body line tapers from this sphere's diameter to the target sphere's diameter.
            float thickness = (myRadius * 2);
            myLine.startWidth = thickness;
            myLine.endWidth = targetSphere.myRadius * 2;
            myLine.material = bodyMat;
            myLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            myLine.receiveShadows = false;
            bodyLine = myLine;
            // The three control points are filled in UpdateBody, which also resets positionCount
            // after smoothing.
            bodyPoints = new Vector3[3];
        }

        // LEGS

        if (hasLegs)
        {
            myLegs = new List<LineRenderer>();
            legPointsTarget = new List<Vector3[]>();
            legPointsCur = new List<Vector3[]>();
            footTransforms = new List<Transform>();
            legGrounded = new List<bool>();
            legEndOff = new List<Vector3>();

            // Exactly two legs; Update and UpdateLegs assume indices 0 and 1 and toggle legTurn
            // between them.
            for (int i = 0; i < 2; i++)
            {
                legPointsTarget.Add(new Vector3[2]);
                legPointsCur.Add(new Vector3[2]);
                legEndOff.Add(Vector3.zero);

                GameObject humanLegO = new GameObject("humanLegO" + i.ToString());

                LineRenderer myLine = humanLegO.AddComponent<LineRenderer>();
                float thickness = legWidth;
                myLine.startWidth = thickness;
                myLine.endWidth = thickness;

                myLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                myLine.receiveShadows = false;
                myLine.material = limbMat;
                myLine.positionCount = 2;
                myLegs.Add(myLine);

                // shoe
                GameObject myFoot = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.humanFoot0[0], myTransform.position, Quaternion.identity);
                Transform myFootT = myFoot.transform;
                myFootT.localScale = Vector3.one * footRadius;
                MeshRenderer myFootR = myFoot.GetComponent<MeshRenderer>();
                myFootR.material = limbMat;
                footTransforms.Add(myFootT);
                legGrounded.Add(false);
            }
        }

        // arms
        if (hasArms)
        {
            myArms = new List<LineRenderer>();
            armPointsTarget = new List<Vector3[]>();
            armPointsCur = new List<Vector3[]>();
            handTransforms = new List<Transform>();

            for (int i = 0; i < 2; i++)
            {
                armPointsTarget.Add(new Vector3[3]);
                armPointsCur.Add(new Vector3[3]);

                GameObject humanArmO = new GameObject("humanArmO" + i.ToString());

                LineRenderer myLine = humanArmO.AddComponent<LineRenderer>();
                float thickness = legWidth;
                myLine.startWidth = thickness;
                myLine.endWidth = thickness;

                myLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                myLine.receiveShadows = false;
                myLine.material = limbMat;
                myLine.positionCount = 3;
                myArms.Add(myLine);

                // hand
                GameObject myHand = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.humanFoot0[0], myTransform.position, Quaternion.identity);
                Transform myHandT = myHand.transform;
                myHandT.localScale = Vector3.one * footRadius;
                MeshRenderer myHandR = myHand.GetComponent<MeshRenderer>();
                myHandR.material = limbMat;
                handTransforms.Add(myHandT);
            }
        }


        // The lower sphere gets refO. The upper sphere gets topTargetTransform, which FixedUpdate
        // writes before reading.
        if (targetSphere == null)
        {
            GameObject refO = new GameObject("refO");
            myRefTransform = refO.transform;
        }
        else
        {
            GameObject topTargetO = new GameObject("topTargetO");
            topTargetTransform = topTargetO.transform;
        }

        // The loop yields before doing any work, so the first limb update comes after the next
        // physics step.
        StartCoroutine(LateFixedUpdate());
    }
    void Update()
    {
        tt += Time.deltaTime;

        desiredOffX = Mathf.Sin(tt * 2f) * 1f;
        desiredOffZ = Mathf.Cos(tt * 1.25f) * 1f;

        // Only the lower sphere searches. The upper sphere reads targetSphere.closestDog instead
        // of finding its own.
        if (targetSphere == null)
        {
            closestGrabbable = GetClosestGrabbable(5);
            closestDog = GetClosestDog(12);
        }

        // A knocked sphere gets up after knockedDur ticks.
        if (curPhysicsState == PhysicsState.Knocked)
        {
            if (knockedCounter < knockedDur)
            {
                knockedCounter++;
            }
            else
            {
                // Recovery always returns the AI to Roam, not to the state held before the knock.
                SetAIState(AIState.Roam);
                SetPhysicsState(PhysicsState.Normal);
            }
        }



        // throw ball at dog
        if (targetSphere != null)
        {
            // Progress is mapped over the first 225 of the 300 wind-up ticks (0.75 of
            // throwBallDur).
            throwP = BasicFunctions.ConvertRange(throwBallCounter, 0, throwBallDur * 0.75f, 0, 1);

            // Counts up to 90 and stays there until something outside this method lowers it.
            if (justThrewBallCounter < justThrewBallDur)
            {
                justThrewBallCounter++;
            }

            // The wind-up needs both a dog within 12 units of the lower sphere and a held
            // grabbable; otherwise the counter drops to 0.
            if (targetSphere.closestDog != null && humanGrabbableGrabbing != null)
            {
                bool dogInRange = false;
                // Separately, some dog followed by a player camera must be within 8 units of this
                // sphere; one such dog is enough.
                for (int i = 0; i < GameManager.instance.playerCameraScripts.Count; i++)
                {
                    DogSphere followedDog = GameManager.instance.playerCameraScripts[i].dogSphereFollow;
                    if (followedDog != null && followedDog.myTransform != null)
                    {
                        float myDist = Vector3.Distance(myTransform.position, followedDog.myTransform.position);
                        float myMaxDist = 8;
                        if (myDist <= myMaxDist)
                        {
                            dogInRange = true;
                        }
                    }
                }

                if (dogInRange)
                {
                    // After 300 ticks in range, HumanRelease is called. The counter is not reset
                    // here, only on a frame where a condition fails.
                    if (throwBallCounter < throwBallDur)
                    {
                        throwBallCounter++;
                    }
                    else
                    {
                        humanGrabbableGrabbing.HumanRelease(ref self, 1);
                    }
                }
                else
                {
                    // Leaving the 8-unit range restarts the wind-up from zero.
                    throwBallCounter = 0;
                }
            }
            else
            {
                throwBallCounter = 0;
            }
        }




        // grounded
        if (hasLegs)
        {
            // Either leg touching ground counts as grounded, but a knocked sphere is never
            // grounded even with contact.
            if (curPhysicsState == PhysicsState.Normal)
            {
                grounded = (legGrounded[0] || legGrounded[1]) ? true : false;
            }
            else
            {
                grounded = false;
            }
        }

        // moving
        float thresh = 0.1f;
        Vector3 vel = myRigidbody.velocity;
        // Only horizontal speed counts, e.g. velocity (0.05, 3, 0.08) is not moving.
        if (grounded == true && (Mathf.Abs(vel.x) > thresh || Mathf.Abs(vel.z) > thresh))
        {
            moving = true;
        }
        else
        {
            moving = false;
        }

        // legs
        stepRate = (running == true) ? stepRateBase - 5 : stepRateBase;
        // The counter climbs from 0 to stepRate, and the next call swaps legs. A walking step
        // therefore lasts 13 Update calls and a running step 8.
        if (stepCounter < stepRate)
        {
            stepCounter++;
        }
        else
        {
            if (moving == true)
            {
                Vector3 offToAdd = Vector3.zero;
                float offMax = 0.125f;
                offToAdd.x = Random.Range(-offMax, offMax);
                offToAdd.z = Random.Range(-offMax, offMax);
                // The random offset goes to the leg finishing its turn, before legTurn flips to
                // the other leg.
                legEndOff[legTurn] = offToAdd;
            }
            legTurn = (legTurn == 1) ? 0 : 1;
            stepCounter = 0;
        }

        // running
        runFacTarget = (running == true) ? 1 : 0;
        // runFacCur eases toward 1 or 0 at a rate of 10 per second, giving the stride and bob
        // amplitudes a smooth blend.
        runFacCur = Mathf.Lerp(runFacCur, runFacTarget, 10 * Time.deltaTime);
    }
    void FixedUpdate()
    {
        if (targetSphere == null)
        {
            // target ball just thrown
            if (humanGrabbableJustThrown != null)
            {
                // Turns the lower sphere's visuals, level, so their forward axis points away from
                // the thrown object. Time.deltaTime inside FixedUpdate is the fixed timestep.
                Vector3 dst = myTransform.position;
                Vector3 target = humanGrabbableJustThrown.myTransform.position;
                target.y = dst.y;
                Vector3 dir = (target - dst).normalized;
                Quaternion targetRot = Quaternion.LookRotation(-dir);
                myVisuals.rotation = Quaternion.Lerp(myVisuals.rotation, targetRot, 6.75f * Time.deltaTime);
            }
            ApplyInput();
        }
        else
        {
            // The upper sphere's goal starts at the lower sphere's visuals and stacks offsets in
            // the lower sphere's axes.
            Vector3 target = targetSphere.myVisuals.position;
            if (targetSphere.moving)
            {
                // While the lower sphere walks, the goal circles with radius 0.05 at 20 radians
                // per second in its forward-up plane.
                float movBobbleFrequency = Time.time * 20;
                float movBobbleAmplitude = 0.05f;
                target += targetSphere.myTransform.forward * -(Mathf.Cos(movBobbleFrequency) * movBobbleAmplitude);
                target += targetSphere.myTransform.up * (Mathf.Sin(movBobbleFrequency) * movBobbleAmplitude);
            }
            // Resting perch: 0.875 above and 0.125 ahead of the lower sphere.
            target += targetSphere.myTransform.up * 0.875f;
            target += targetSphere.myTransform.forward * 0.125f;

            // Slow sway of 0.125 at 2 radians per second in the right-up plane.
            float swayTime = Time.time * 2;
            float swayAmount = 0.125f;
            target += targetSphere.myTransform.right * -(Mathf.Sin(swayTime) * swayAmount);
            target += targetSphere.myTransform.up * (Mathf.Cos(swayTime) * swayAmount);

            // For 90 ticks after a throw, the goal leans 0.375 back along this sphere's own visual
            // forward.
            if (justThrewBallCounter < justThrewBallDur)
            {
                target += myVisuals.forward * -0.375f;
            }

            topTargetTransform.position = target;

            // Converting to local space and then adding a relative force cancels out: the net
            // force is force * offset minus drag * velocity in world space. For example, with
            // force 10 and the goal 1 unit above, a body at rest gets 10 upward.
            localDst = myTransform.InverseTransformDirection(topTargetTransform.position - myTransform.position);
            myRigidbody.AddRelativeForce(localDst * force);
            localVel = myTransform.InverseTransformDirection(myRigidbody.velocity);
            myRigidbody.AddRelativeForce(-localVel * drag);

            // Both spheres' visuals share one rotation, so the upper body faces wherever the lower
            // sphere faces.
            myVisuals.rotation = targetSphere.myVisuals.rotation;

            Debug.DrawLine(myRigidbody.position, topTargetTransform.position, Color.black);

        }

        if (myVisuals != null)
        {
            // normal
            if (curPhysicsState == PhysicsState.Normal)
            {
                // moving animation
                if (moving == true)
                {
                    // The bob traces a circle of radius 0.325 when walking and up to 0.85 at full
                    // run; rowIndex 1 runs it with the opposite sign.
                    float an = Time.time * 20;
                    float amp = 0.325f + runFacCur * 0.525f;
                    float dir = (rowIndex == 0) ? 1 : -1;
                    visualsOffTarget.y = Mathf.Sin(an) * amp * dir;
                    visualsOffTarget.x = Mathf.Cos(an) * amp * dir;
                }
                else
                {
                    // When not moving, the goal decays toward zero offset.
                    visualsOffTarget = Vector3.Lerp(visualsOffTarget, Vector3.zero, 10 * Time.deltaTime);
                }
            }
            // knocked over
            if (curPhysicsState == PhysicsState.Knocked)
            {
                // Knocked only forces y to -0.25; x and z keep their last values and decay through
                // the smoothing below.
                visualsOffTarget.y = -0.25f;
            }

            // The current offset follows the goal at a rate of 5 per second, so the pose is
            // smoothed twice when stopping.
            visualsOffCur = Vector3.Lerp(visualsOffCur, visualsOffTarget, 5 * Time.deltaTime);
            myVisuals.localPosition = visualsOffCur;
        }
    }

    /// <summary>
    /// Resumed once per physics step, after FixedUpdate and the simulation, so limbs are drawn from
    /// the positions that step produced. Which parts update depends on targetSphere, hasLegs and
    /// hasArms.
    /// </summary>
    private IEnumerator LateFixedUpdate()
    {
        while (true)
        {
            yield return waitForFixedUpdate;
            // body line
            if (targetSphere != null)
            {
                UpdateBody();
            }
            // legs
            if (hasLegs == true)
            {
                UpdateLegs();
            }
            // arms
            if (hasArms == true)
            {
                UpdateArms();
            }
        }
    }

    private void ApplyInput()
    {
        // Input is read as a horizontal direction; y of the velocity is left untouched.
        Vector3 moveDirTemp = Vector3.zero;
        moveDirTemp.x = hInput;
        moveDirTemp.z = vInput;
        moveDir = moveDirTemp;

        // Adds 5 per second of input to the velocity each step; e.g. hInput 1 with a 0.02 s step
        // adds 0.1 to x per step, with no cap in this method.
        float moveSpeed = 5;
        moveSpeed *= Time.deltaTime;

        Vector3 tempVel = myRigidbody.velocity;
        tempVel.x += moveDir.x * moveSpeed;
        tempVel.z += moveDir.z * moveSpeed;
        myRigidbody.velocity = tempVel;



        // Facing defaults to the direction of horizontal velocity, and a just-thrown grabbable
        // overrides it.
        if (curPhysicsState != PhysicsState.Knocked)
        {
            // face direction of movement
            Vector3 src = myTransform.position;
            Vector3 target = src + myRigidbody.velocity;
            target.y = src.y;
            Vector3 dir = (target - src).normalized;

            // face target sphere if dog person
            if (targetSphere != null)
            {
                src = myTransform.position;
                target = targetSphere.myTransform.position;
                target.y = src.y;
                dir = (target - src).normalized;
            }

            // face thrown grabbable
            if (humanGrabbableJustThrown != null)
            {
                src = myTransform.position;
                target = humanGrabbableJustThrown.myTransform.position;
                target.y = src.y;
                dir = (target - src).normalized;
            }

            // normalized returns the zero vector for a near-zero input, so a body with no
            // horizontal velocity keeps its heading instead of snapping.
            if (dir.magnitude > 0.025f)
            {
                if (myTopSphere.humanGrabbableGrabbing != null)
                {
                    Quaternion targetRot = Quaternion.LookRotation(dir);
                    // The turn rate is 5 per second, dropping to 4.5 at full run.
                    float rotMult = 5;
                    rotMult -= runFacCur * 0.5f;
                    myTransform.rotation = Quaternion.Lerp(myTransform.rotation, targetRot, rotMult * Time.deltaTime);
                }
            }
        }
    }

    public void GetKnocked()
    {
        // Zeroing the counter before setting the state means the next Update starts the 240-tick
        // count from the beginning.
        knockedCounter = 0;
        SetAIState(AIState.Knocked);
        SetPhysicsState(PhysicsState.Knocked);
        // Resets the knocked timer; Update counts it back up.
        PrefabManager.instance.SpawnPrefab(PrefabManager.instance.dustParticles0[1], myVisuals.position, Quaternion.identity);
        Debug.Log("kablam || " + Time.time);
    }

    private void UpdateBody()
    {
        // The ends are pinned to both spheres' visuals; only the middle point has its own motion.
        bodyPoints[0] = myVisuals.position;
        bodyPoints[2] = targetSphere.myVisuals.position;
        // The middle point's goal is found by passing half the distance between the two ends.
        bodyMidPointTarget = BasicFunctions.LerpByDistance(bodyPoints[0], bodyPoints[2], Vector3.Distance(bodyPoints[0], bodyPoints[2]) * 0.5f);

        float spdMult = 0.01f;
        float maxSpd = 0.5f;
        float friction = 0.5f;
        float bouncyness = 0.875f;
        // bodyMidPointAdd carries over between steps as a velocity, and bodyMidPointCur integrates
        // it, so the body midsection lags and overshoots.
        bodyMidPointAdd = BasicFunctions.SpringVector(bodyMidPointAdd, bodyMidPointCur, bodyMidPointTarget,
            spdMult, maxSpd, friction, bouncyness);
        bodyMidPointCur += bodyMidPointAdd;

        bodyPoints[1] = bodyMidPointCur;

        var smoothedPoints = BasicFunctions.Chaikin(bodyPoints);

        // Smoothing returns more points than the three controls, so positionCount is set to match
        // before SetPositions.
        bodyLine.positionCount = smoothedPoints.Length;
        bodyLine.SetPositions(smoothedPoints);
    }

    private void UpdateLegs()
    {
        // Runs once per physics step. The ground spring below is applied here, so standing depends
        // on this coroutine running.
        for (int i = 0; i < myLegs.Count; i++)
        {
            Vector3 p = Vector3.zero;
            Vector3 pg = Vector3.zero;

            // Leg 0 sits on the +right side and leg 1 on the -right side.
            float rhSign = (i == 0) ? 1 : -1;
            // When walking, the stepping leg moves forward and the other back. When running, both
            // legs share one sign that flips each step, opposite between rows.
            float stepSign = (i == legTurn) ? 1 : -1;
            float rowSign = (rowIndex == 0) ? 1 : -1;
            if (running == true)
            {
                stepSign = (legTurn == rowIndex) ? 1 : -1;
            }
            // Phase of the current step, taken from stepCounter over stepRate.
            float lerpUp = BasicFunctions.ConvertRange(stepCounter, 0, stepRate, 0, 1);

            // Hip: half a radius down and 0.575 radius out to the side.
            p = myVisuals.position;
            p += myVisuals.up * -(myRadius * 0.5f);
            p += myVisuals.right * (myRadius * 0.575f * rhSign);

            // The foot guess starts from last step's hip, then drops legLength, leads by 0.1 s of
            // velocity, and splays 0.1 to the side. It also adds the random offset, and sets leg 0
            // forward and leg 1 back by 0.625.
            pg = legPointsCur[i][0];
            pg += myVisuals.up * -legLength;
            pg += myRigidbody.velocity * 0.1f;
            pg += myVisuals.right * (0.1f * rhSign);
            pg += legEndOff[i];
            float pfLen = 0.625f;
            pg += myVisuals.forward * (pfLen * rhSign);

            // ground check
            if (curPhysicsState == PhysicsState.Normal || curPhysicsState == PhysicsState.Knocked)
            {
                #region pre
                // The linecast starts at the hip's x and z but at the body centre's height, and
                // runs to the foot guess; a hit becomes the foot position.
                Vector3 seg0 = legPointsCur[i][0];
                seg0.y = myTransform.position.y;
                Vector3 seg1 = pg;
                RaycastHit rayHit;
                // A foot that touches ground pushes the body up by velocity change; at
                // rayHit.distance 0 the push is all of stiff, and it shrinks to zero at legDist.
                if (Physics.Linecast(seg0, seg1, out rayHit, groundLayerMask))
                {
                    pg = rayHit.point;

                    float legDist = legLength;
                    if (curPhysicsState == PhysicsState.Knocked)
                    {
                        legDist = legLength * 0.125f;
                    }

                    // With gravity at -9.81, stiff is 24.525. For example, legLength 1 with a hit
                    // at 0.6 gives diff 0.4 and an upward velocity change of 9.81, per leg and per
                    // step.
                    float stiff = -Physics.gravity.y * 2.5f;

                    // Beyond legDist the value turns negative and pulls down. For example, when
                    // knocked with legLength 1, legDist is 0.125 and a hit at 0.5 gives diff -3.
                    float diff = (legDist - rayHit.distance) / legDist;

                    Vector3 springForce = Vector3.up * diff * stiff;
                    myRigidbody.AddForce(springForce, ForceMode.VelocityChange);


                    legGrounded[i] = true;
                }
                else
                {
                    legGrounded[i] = false;
                }
                #endregion

            }
            else
            {
                legGrounded[i] = false;
            }

            if (curPhysicsState == PhysicsState.Knocked)
            {
                // A knocked body splays its feet out sideways by half a leg length.
                pg += myTransform.right * (legLength * 0.5f * rhSign);
            }

            // raise leg right after throwing
            if (i == 0)
            {
                // Leg 0 kicks forward and up while the upper sphere's just-threw timer runs, so
                // myTopSphere must be assigned.
                if (myTopSphere.justThrewBallCounter < myTopSphere.justThrewBallDur)
                {
                    pg += myVisuals.forward * 1.0f;
                    pg += myVisuals.up * 0.75f;
                }
            }

            // apply lift while walking
            if (moving == true && legGrounded[i] == true)
            {
                Vector3 stepDir = myRigidbody.velocity.normalized;
                stepDir.y = 0;

                // Only the stepping leg lifts. Row 0 uses a cosine of the phase and row 1 a sine,
                // with height 0.5 walking and up to 0.7 running.
                if (i == legTurn)
                {
                    float extra = (0.5f + runFacCur * 0.2f);
                    float peak = Mathf.Cos(lerpUp * 1.75f) * extra;
                    if (rowIndex == 1)
                    {
                        peak = Mathf.Sin(lerpUp * 1.25f) * extra;
                    }
                    stepDir.y = peak;
                }

                float liftSpeedMax = 0.5f;
                // Stride scales with speed to the power 1.5, clamped to 0.01..1, times 0.5. For
                // example, speed 0.5 gives about 0.18, and any speed of 1 or more gives 0.5.
                float distRamp = liftSpeedMax * (Mathf.Clamp(Mathf.Pow(myRigidbody.velocity.magnitude, 1.5f), 0.01f, 1));
                Vector3 offPlan = (stepDir);
                offPlan.y = 0;
                pg += offPlan * (distRamp * stepSign) * rowSign;
                // stepDir.y is zero for the leg that is not stepping, so only the stepping leg
                // rises.
                pg += myTransform.up * stepDir.y;

                float unsteadyLift = (runFacCur * 0.275f);
                pg += myVisuals.forward * unsteadyLift;
                pg += myRigidbody.velocity * 0.0125f;
                pg += myVisuals.forward * Mathf.Sin(lerpUp * 1.75f) * 0.125f;
            }

            legPointsTarget[i][0] = p;
            legPointsTarget[i][1] = pg;


            float speed = 10;
            // The hip snaps to its target, and the foot eases toward its target at a rate of 10
            // per second, which softens jumps from the linecast.
            legPointsCur[i][0] = legPointsTarget[i][0];
            legPointsCur[i][1] = Vector3.Lerp(legPointsCur[i][1], legPointsTarget[i][1], speed * Time.deltaTime);
            myLegs[i].SetPositions(legPointsCur[i]);

            Vector3 footDir = (legPointsCur[i][1] - legPointsCur[i][0]).normalized;
            // The foot sphere is set back along the leg by 0.475 of its size, so the line's end
            // sits inside it.
            footTransforms[i].position = legPointsCur[i][1] + (footDir) * -(footRadius * 0.475f);
        }
    }

    private void UpdateArms()
    {
        // The lift block reads legGrounded, so a sphere with hasArms also needs hasLegs for that
        // list to exist.
        for (int i = 0; i < myArms.Count; i++)
        {
            Vector3 p0 = Vector3.zero;
            Vector3 p1 = Vector3.zero;
            Vector3 p2 = Vector3.zero;

            float rhSign = (i == 0) ? 1 : -1;
            float stepSign = (i == legTurn) ? 1 : -1;
            float lerpUp = BasicFunctions.ConvertRange(stepCounter, 0, stepRate, 0, 1);

            // throwing
            bool throwingStatus = (i == 0 && humanGrabbableGrabbing != null) ? true : false;

            // Shoulder: 0.875 radius out to the side at the visuals' height.
            p0 = myVisuals.position;
            p0 += myVisuals.right * (myRadius * 0.875f * rhSign);

            float armLength = 0.875f;
            // The hand starts from last step's shoulder, 0.875 down and about 0.66 out.
            p1 = armPointsCur[i][0];
            p1 += myVisuals.up * -armLength;
            p1 += myVisuals.right * (armLength * 0.75f * rhSign);
            if (throwingStatus == true)
            {
                p1 += myVisuals.right * (0.525f * rhSign);
                p1 += myVisuals.up * (0.875f);
                p1 += myVisuals.forward * -0.125f;

                // The wind-up grows with the square of throwP, e.g. throwP 0.5 moves the hand 0.25
                // forward and about 0.1 down.
                p1 += myVisuals.forward * Mathf.Pow(throwP * 1.0f, 2);
                p1 += myVisuals.up * -Mathf.Pow(throwP * 0.625f, 2);

                // The hand circles with radius 0.25 at 10 radians per second, plus a slower rise
                // and fall at 2.5 radians per second.
                float circleTime = Time.time * 10;
                float circleAmount = 0.25f;
                p1 += myVisuals.up * (Mathf.Sin(circleTime) * circleAmount);
                p1 += myVisuals.right * (Mathf.Cos(circleTime) * circleAmount);
                p1 += myVisuals.forward * -(Mathf.Cos(circleTime) * (circleAmount * 0.75f));
                p1 += myVisuals.up * (Mathf.Sin(circleTime * 0.25f) * (circleAmount * 1.25f));


                // avoid dogs
                Vector3 avoidance = Vector3.zero;
                // Each front dog within 5 units pushes the hand away by 0.125 of the offset
                // between them. A dog 2 units away adds 0.25, two such dogs add 0.5, and the total
                // is clamped to 0.375.
                for (int j = 0; j < DogManager.instance.frontDogSpheres.Count; j++)
                {
                    DogSphere dog = DogManager.instance.frontDogSpheres[j];
                    if (dog != null)
                    {
                        float dst = Vector3.Distance(p1, dog.myVisuals.position);
                        if (dst <= 5)
                        {
                            Vector3 dir = p1 - dog.myVisuals.position;
                            float str = 0.125f;
                            avoidance += dir * str;
                        }
                    }
                }
                avoidance = Vector3.ClampMagnitude(avoidance, 0.375f);
                p1 += avoidance;

            }
            // throw lil animation?
            if (throwingStatus == false)
            {
                // For 90 ticks after a throw, the free throwing arm is flung 1.75 back and 1.5 up.
                if (i == 0)
                {
                    if (justThrewBallCounter < justThrewBallDur)
                    {
                        p1 += myVisuals.forward * -1.75f;
                        p1 += myVisuals.up * 1.5f;
                    }
                }
            }

            // throw notch
            if (i == 1 && humanGrabbableGrabbing != null)
            {
                p1 += myVisuals.forward * -Mathf.Pow(throwP * 1.25f, 2);
                p1 += myVisuals.up * Mathf.Pow(throwP * 1f, 2);
            }

            // The elbow is placed from the hand before the knocked offset below, so a knock shifts
            // only the hand and the elbow stays put.
            p2 = BasicFunctions.LerpByDistance(p0, p1, Vector3.Distance(p0, p1) * 0.5f);
            if (throwingStatus == true)
            {
                p2 += myTransform.up * -0.625f;
            }
            if (curPhysicsState == PhysicsState.Knocked)
            {
                p1 += myVisuals.right * (legLength * 0.5f * rhSign);
            }

            // apply lift while walking
            if (moving == true && legGrounded[i] == true)
            {
                Vector3 stepDir = myRigidbody.velocity.normalized;
                stepDir.y = 0;

                if (i == legTurn)
                {
                    float extra = (0.5f + runFacCur * 0.2f);
                    float peak = Mathf.Cos(lerpUp * 1.75f) * extra;
                    if (rowIndex == 1)
                    {
                        peak = Mathf.Sin(lerpUp * 1.25f) * extra;
                    }
                    stepDir.y = peak;
                }

                float liftSpeedMax = 0.5f;
                float distRamp = liftSpeedMax * (Mathf.Clamp(Mathf.Pow(myRigidbody.velocity.magnitude, 1.5f), 0.01f, 1));
                Vector3 offPlan = (stepDir);
                offPlan.y = 0;
                p1 += offPlan * (distRamp * stepSign);
                p1 += myVisuals.up * stepDir.y;

                float unsteadyLift = (runFacCur * 0.275f);
                p1 += myVisuals.forward * unsteadyLift;
                p1 += myRigidbody.velocity * 0.0125f;
                p1 += myVisuals.forward * Mathf.Sin(lerpUp * 1.75f) * 0.125f;
            }

            // Points are ordered shoulder, elbow, hand; only the elbow and hand ease toward their
            // targets.
            armPointsTarget[i][0] = p0;
            armPointsTarget[i][1] = p2;
            armPointsTarget[i][2] = p1;


            float speed = 10;
            armPointsCur[i][0] = armPointsTarget[i][0];
            armPointsCur[i][1] = Vector3.Lerp(armPointsCur[i][1], armPointsTarget[i][1], speed * Time.deltaTime);
            armPointsCur[i][2] = Vector3.Lerp(armPointsCur[i][2], armPointsTarget[i][2], speed * Time.deltaTime);
            // Two passes of smoothing round the three points into a curved arm.
            var smoothedPoints = BasicFunctions.Chaikin(BasicFunctions.Chaikin(armPointsCur[i]));
            myArms[i].positionCount = smoothedPoints.Length;
            myArms[i].SetPositions(smoothedPoints);

            // The hand sits on the unsmoothed hand point.
            handTransforms[i].position = armPointsCur[i][2];
        }
    }

    private BallScript GetClosestBall(float _range)
    {
        BallScript returnObj = null;

        // The range is the starting best distance, so only objects strictly closer than it count.
        // Ties keep the earlier entry, and the result is null when none qualifies.
        float closestDistance = _range;

        if (BallManager.instance != null && BallManager.instance.allBalls != null)
        {
            if (BallManager.instance.allBalls.Count > 0)
            {
                for (int i = 0; i < BallManager.instance.allBalls.Count; i++)
                {
                    BallScript curBall = BallManager.instance.allBalls[i];
                    float myDistance = Vector3.Distance(myTransform.position, curBall.myTransform.position);
                    if (myDistance < closestDistance)
                    {
                        closestDistance = myDistance;
                        returnObj = curBall;
                    }
                }
            }
        }

        return returnObj;
    }

    private DogSphere GetClosestDog(float _range)
    {
        DogSphere returnObj = null;

        float closestDistance = _range;

        if (DogManager.instance != null && DogManager.instance.frontDogSpheres != null)
        {
            if (DogManager.instance.frontDogSpheres.Count > 0)
            {
                for (int i = 0; i < DogManager.instance.frontDogSpheres.Count; i++)
                {
                    DogSphere curSphere = DogManager.instance.frontDogSpheres[i];
                    // Entries that are null or lack a transform are skipped, so the search
                    // tolerates gaps in the manager's list.
                    if (curSphere != null && curSphere.myTransform != null)
                    {
                        if (myTransform != null)
                        {
                            float myDistance = Vector3.Distance(myTransform.position, curSphere.myTransform.position);
                            if (myDistance < closestDistance)
                            {
                                if (curSphere != this)
                                {
                                    closestDistance = myDistance;
                                    returnObj = curSphere;
                                }
                            }
                        }
                    }
                }
            }
        }

        return returnObj;
    }

    private GrabbableScript GetClosestGrabbable(float _range)
    {
        GrabbableScript returnObj = null;

        float closestDistance = _range;

        if (GrabbableManager.instance != null && GrabbableManager.instance.allGrabbables != null)
        {
            if (GrabbableManager.instance.allGrabbables.Count > 0)
            {
                // The count is read once before the loop.
                int len = GrabbableManager.instance.allGrabbables.Count;
                for (int i = 0; i < len; i++)
                {
                    GrabbableScript curObj = GrabbableManager.instance.allGrabbables[i];
                    float myDistance = Vector3.Distance(myTransform.position, curObj.myTransform.position);
                    if (myDistance < closestDistance)
                    {
                        closestDistance = myDistance;
                        returnObj = curObj;
                    }
                }
            }
        }

        return returnObj;
    }

    public void GetFollower(DogSphere _sphere)
    {
        // List.Add accepts duplicates, so adding the same dog twice records it twice.
        myFollowers.Add(_sphere);
    }

    public void LoseFollower(DogSphere _sphere)
    {
        // Removes only the first matching entry and does nothing if the dog is absent.
        myFollowers.Remove(_sphere);
    }

    public void SetAIState(AIState _value)
    {
        // A plain setter with no side effects; recovery and knocking go through Update and
        // GetKnocked.
        curAIState = _value;
    }

    public void SetPhysicsState(PhysicsState _value)
    {
        curPhysicsState = _value;
    }
}
