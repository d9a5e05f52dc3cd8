/*
 * Drives one sphere of a segmented dog. A sphere with no targetSphere reads player input or runs a
 * roam, follow, chase, flee and knocked AI; a sphere with a targetSphere steers to a point behind
 * the sphere ahead and draws the body line to it. Update turns input or AI decisions into hInput
 * and vInput and advances frame-counted timers for jump, dash, knock and stepping. FixedUpdate
 * applies that input as velocity and bobs the visuals, and a coroutine run after each physics step
 * places legs, feet, tail and water particles and adds the leg spring forces that hold the sphere
 * up. Jump, dash and knock start on the leading sphere and are copied to myBackSphere, and the
 * physics state decides which branches each method takes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using InControl;

public class DogSphere : MonoBehaviour {
	/// <summary>
	/// One WaitForFixedUpdate instance, reused by LateFixedUpdate on each loop rather than creating
	/// a new one per yield.
	/// </summary>
	private WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

    // enums
    public enum AIState {
        Roam = 0,
        Follow = 1,
        Chase = 2,
        Flee = 3,
        Knocked = 4
    }

    /// <summary>
    /// Movement mode that gates grounding, leg placement, visual offsets and which input is read.
    /// Jump and Dash go back to Normal only in Update, once their counter has run out and ground is
    /// found below.
    /// </summary>
    public enum PhysicsState {
        Normal = 0,
        Jump = 1,
        Dash = 2,
        Knocked = 3,
        Sit = 4
    }
    
    //
    public PhysicsState curPhysicsState;

    /// <summary>
    /// Durations and counters in this class count Update calls (frames), not seconds. Each counter
    /// climbs to its duration and stops there, and a phase counts as finished once counter &gt;=
    /// duration. jumpDur is the minimum time spent in Jump before landing is checked.
    /// </summary>
    private int jumpDur;
    private int jumpCounter;
    /// <summary>
    /// jumpedCounter restarts at each jump and feeds jumpP, which FixedUpdate uses to shape the
    /// vertical visual offset during the jump.
    /// </summary>
    private int jumpedDur;
    private int jumpedCounter;
    [HideInInspector] public float jumpP;
    /// <summary>
    /// jumpDirTarget is set by InitJump and InitDash and decays toward zero, while jumpDirCur
    /// chases it and is applied as an impulse each physics step. A launch is therefore spread over
    /// several steps instead of one kick.
    /// </summary>
    private Vector3 jumpDirTarget;
    private Vector3 jumpDirCur;

    /// <summary>
    /// dashCounter times the Dash state itself. canDashCounter is a separate cooldown of 60 frames
    /// that the chase AI waits for before dashing again.
    /// </summary>
    private int dashDur;
    private int dashCounter;
    private int canDashDur;
    private int canDashCounter;

    /// <summary>
    /// Knocked lasts 150 frames. GetKnocked resets knockedCounter to 0, and recovery happens when
    /// it reaches knockedDur.
    /// </summary>
    private int knockedDur;
    private int knockedCounter;

    /// <summary>
    /// Fixed per-dog offsets in -0.5..0.5, added to the goal when chasing a human who carries the
    /// ball, so several dogs do not pile onto one point.
    /// </summary>
    private float chaseOffX;
    private float chaseOffZ;
    /// <summary>
    /// Private clock started at a random value in Start, so the sin/cos wobble in desiredOffX and
    /// desiredOffZ is out of phase between dogs.
    /// </summary>
    private float tt;

    /// <summary>
    /// Rank used for following: a dog only starts following a nearby dog whose odorStrength is
    /// higher. It is drawn in 0..100 for spheres without targetSphere; other spheres keep the
    /// default 0.
    /// </summary>
    [HideInInspector] public float odorStrength;
    public AIState curAIState;

    /// <summary>
    /// desiredX and desiredZ are the AI's world-space goal on the ground plane. desiredOffX and
    /// desiredOffZ are a ±1 wobble from sin/cos of tt, added when following or chasing a loose
    /// ball.
    /// </summary>
    private float desiredX;
    private float desiredZ;
    private float desiredOffX;
    private float desiredOffZ;

    /// <summary>
    /// Roam pause length in frames. It is redrawn with the int overload of Random.Range, whose
    /// maximum is excluded, each time a new roam goal is picked.
    /// </summary>
    int roamWaitDurMin;
    int roamWaitDurMax;
    int roamWaitDur;
    int roamWaitCounter;

    int roamDurMin;
    int roamDurMax;
    int roamDur;
    int roamCounter;

    /// <summary>
    /// Hysteresis for stopping a run while following: after the goal drops under 4 units the dog
    /// keeps running for up to 60 frames, or stops at once when within 1 unit.
    /// </summary>
    private int stopRunningDur;
    private int stopRunningCounter;

    /// <summary>
    /// After a flee goal has been pushed off an obstacle, turningCounter restarts. The forward flee
    /// goal is not recomputed until the counter reaches turningDur (30 frames), so the turn has
    /// time to take effect.
    /// </summary>
    private int turningDur;
    private int turningCounter;

    /// <summary>
    /// Update counts barkCounter up to barkDur, and Start sets it to barkDur. While it is below
    /// barkDur, a player's mouth is forced open, and grabbing and random AI barks are blocked.
    /// </summary>
    [HideInInspector] public int barkDur;
    [HideInInspector] public int barkCounter;

    //
    private DogSphere dogSphereFollow;
    [HideInInspector] public GrabbableScript closestGrabbable;
    [HideInInspector] public BallScript closestBall;
    [HideInInspector] public DogSphere closestDog;

    /// <summary>
    /// Dogs currently following this one. GetFollower and LoseFollower maintain the list, and
    /// Update only adds a follower while the count is under 3.
    /// </summary>
    [HideInInspector] public List<DogSphere> myFollowers;
    [HideInInspector] public GrabbableScript grabbableChasing;

    //
    [HideInInspector] public Transform myRefTransform;
    [HideInInspector] public DogHead myDogHead;
    /// <summary>
    /// The sphere behind this one. Jump, dash, knock, sit and recovery are forwarded to it from
    /// here, and for rowIndex 0 its hideVisuals decides whether the first water particle system
    /// plays.
    /// </summary>
    [HideInInspector] public DogSphere myBackSphere;

    [HideInInspector] public Transform myTransform;
    [HideInInspector] public Rigidbody myRigidbody;

    [HideInInspector] public MeshRenderer myMeshRendererHigh;
    [HideInInspector] public MeshRenderer myMeshRendererMid;
    [HideInInspector] public MeshRenderer myMeshRendererLow;

    [HideInInspector] public Transform myVisuals;
    /// <summary>
    /// FixedUpdate sets visualsOffTarget per physics state (bob, jump, dash, knock, sit, water
    /// surface). visualsOffCur eases toward it at a rate of 5 per second and becomes the local
    /// position of the visuals child.
    /// </summary>
    [HideInInspector] public Vector3 visualsOffTarget;
    [HideInInspector] public Vector3 visualsOffCur;

    //
    [Header("target sphere")]
    public DogSphere targetSphere;

    //
    [HideInInspector] public int rowIndex;
    /// <summary>
    /// grounded is true in Normal state when either leg's ground cast hit in the last physics step.
    /// It gates jumping, dashing and the moving flag.
    /// </summary>
    [HideInInspector] public bool grounded;
    [HideInInspector] public bool inWater;
    /// <summary>
    /// hideVisuals turns true once the sphere is in water and its visuals have sunk to -1.25 or
    /// lower. It hides the body, leg and tail renderers until the sphere leaves the water.
    /// </summary>
    [HideInInspector] public bool hideVisuals;
    [HideInInspector] public bool moving;
    [HideInInspector] public bool wantsToDash;
    [HideInInspector] public bool wantsToJump;
    [HideInInspector] public bool inAir;

    /// <summary>
    /// legTurn (0 or 1) is the leg currently stepping. It flips once stepCounter passes stepRate,
    /// which gives a 13-frame cycle when walking (stepRate 12) and an 8-frame cycle when running
    /// (stepRate 7).
    /// </summary>
    int legTurn;
    int stepRateBase;
    int stepRate;
    int stepCounter;

    [HideInInspector] public ParticleSystem waterParticleSystem;
    [HideInInspector] public Transform waterParticleTransform;
    [HideInInspector] public float waterParticleEmissionRateOriginal;
    [HideInInspector] public ParticleSystem waterParticleSystem2;
    [HideInInspector] public Transform waterParticleTransform2;

    //
    [Header("movement")]
    public bool playerControlled;
    /// <summary>
    /// Player index. It picks the suffixed input names such as "Horizontal" + pID, the InControl
    /// device slot, and the camera used as the steering reference.
    /// </summary>
    [HideInInspector] public int pID;
    [HideInInspector] public InputDevice inputDeviceUse;
    [HideInInspector] public float hInput;
    [HideInInspector] public float vInput;
    [HideInInspector] public Vector3 moveDir;
    [HideInInspector] public bool running;
    /// <summary>
    /// runFacCur eases toward 1 while running and toward 0 otherwise. It scales speed, bob size,
    /// step height, tail-free turn rate and leg reach.
    /// </summary>
    [HideInInspector] public float runFacTarget;
    [HideInInspector] public float runFacCur;
    [HideInInspector] public bool mouthOpen;

    [HideInInspector] public float myRadius;
    [HideInInspector] public float legLength;
    [HideInInspector] public float legWidth;
    [HideInInspector] public float footRadius;
    [HideInInspector] public float tailLength;
    [HideInInspector] public float tailWidth;
    [HideInInspector] public float tailHang;

    /// <summary>
    /// bodyLengthFac scales the gap a trailing sphere keeps behind its target (1.5 radii times this
    /// value). massFactor is added to the Rigidbody mass in Start, and spdFactor raises both
    /// ApplyInput speed and the trailing steering gain.
    /// </summary>
    [HideInInspector] public float bodyLengthFac;
    [HideInInspector] public float massFactor;
    [HideInInspector] public float spdFactor;

    //
    [HideInInspector] public Vector3[] bodyPoints;
    /// <summary>
    /// Line drawn from this sphere's visuals to the target sphere's visuals, bent through a sprung
    /// midpoint. It is only created when targetSphere is set.
    /// </summary>
    [HideInInspector] public LineRenderer bodyLine;

    /// <summary>
    /// Midpoint spring. Target is the point half way along the body, Add is the spring velocity
    /// returned by BasicFunctions.SpringVector, and Cur is the smoothed point. In Jump or Dash, Cur
    /// snaps straight to Target.
    /// </summary>
    [HideInInspector] public Vector3 bodyMidPointTarget;
    [HideInInspector] public Vector3 bodyMidPointCur;
    [HideInInspector] public Vector3 bodyMidPointAdd;

    /// <summary>
    /// One two-point array per leg, with [0] the hip and [1] the foot. Target is recomputed each
    /// physics step; Cur copies the hip and eases the foot toward its target.
    /// </summary>
    [HideInInspector] public List<Vector3[]> legPointsTarget;
    [HideInInspector] public List<Vector3[]> legPointsCur;

    /// <summary>
    /// Small random horizontal foot offset per leg, up to ±0.125 on x and z. It is re-rolled for
    /// the stepping leg each time a step turn ends while moving.
    /// </summary>
    [HideInInspector] public List<Vector3> legEndOff;
    [HideInInspector] public List<LineRenderer> myLegs;

    [HideInInspector] public List<Transform> footTransforms;
    [HideInInspector] public List<MeshRenderer[]> footMeshRenderers;

    /// <summary>
    /// Per-leg results of the ground cast in UpdateLegs. legInWater is true when the hit object is
    /// on layer 4, and either leg's flag feeds grounded or water entry in Update.
    /// </summary>
    [HideInInspector] public List<bool> legGrounded;
    [HideInInspector] public List<bool> legInWater;

    [HideInInspector] public bool hasTail;
    [HideInInspector] public LineRenderer tailLine;

    /// <summary>
    /// The tail start sits at the back of the visuals. The end follows a sprung target (Add is its
    /// spring velocity), so it lags and sways.
    /// </summary>
    [HideInInspector] public Vector3 tailPointStart;
    [HideInInspector] public Vector3 tailPointEndTarget;
    [HideInInspector] public Vector3 tailPointEndCur;
    [HideInInspector] public Vector3 tailPointEndAdd;

    [HideInInspector] public Vector3[] tailPoints;

    //
    [Header("layerMasks")]
    public LayerMask groundLayerMask;
    /// <summary>
    /// avoidLayerMask is what a fleeing dog steers away from. waterLayerMask is cast against to
    /// find the water surface for splashes, visual sinking and particles.
    /// </summary>
    public LayerMask avoidLayerMask;
    public LayerMask waterLayerMask;

    //
    [Header("materials")]
    public Material limbMat;
    public Material bodyMat;
    public Material tailMat;

    /// <summary>
    /// Colors applied to the start and end of the tail line in Start.
    /// </summary>
    [HideInInspector] public Color tailColStart;
    [HideInInspector] public Color tailColEnd;

    //
    [HideInInspector] public AudioSource myMovementAudioSource;
    /// <summary>
    /// Second audio source, used for knock sounds, kept apart from the movement source so both can
    /// play at once.
    /// </summary>
    [HideInInspector] public AudioSource myCartoonAudioSource;

    /// <summary>
    /// Sets counters to their finished values, so no jump or dash is in progress and the dash
    /// cooldown is ready. It then builds the LOD body materials, two leg lines with spawned feet,
    /// an optional body line and tail, audio sources and, for rowIndex 0, water particles.
    /// legWidth, myRadius, massFactor, hasTail, rowIndex, targetSphere and the tail colors are read
    /// here, so other code must set them before Start runs.
    /// </summary>
    void Start () {
        // set random master offset clock
        tt = Random.Range(0f, 100000f);

        //
        curPhysicsState = PhysicsState.Normal;

        jumpDur = 10;
        jumpCounter = jumpDur;

		jumpedDur = 20;
		jumpedCounter = 0;

        dashDur = 20;
        dashCounter = dashDur;

        canDashDur = 60;
        canDashCounter = canDashDur;

        knockedDur = 150;
        knockedCounter = knockedDur;

        //
        chaseOffX = Random.Range(-0.5f, 0.5f);
        chaseOffZ = Random.Range(-0.5f, 0.5f);

        //
        myTransform = transform;
        myRigidbody = GetComponent<Rigidbody>();
        // Uses += so massFactor adds to the mass configured on the Rigidbody rather than replacing
        // it.
        myRigidbody.mass += massFactor;

        // Expects a child named visuals that has children high, mid and low, each with a
        // MeshRenderer; all three get bodyMat.
        myVisuals = myTransform.Find("visuals");
        myMeshRendererHigh = myVisuals.Find("high").GetComponent<MeshRenderer>();
        myMeshRendererMid = myVisuals.Find("mid").GetComponent<MeshRenderer>();
        myMeshRendererLow = myVisuals.Find("low").GetComponent<MeshRenderer>();

        myMeshRendererHigh.material = bodyMat;
        myMeshRendererMid.material = bodyMat;
        myMeshRendererLow.material = bodyMat;

        //
        myFollowers = new List<DogSphere>();

        //
        if (!playerControlled) {
            // AI spheres start roaming with the goal at their own position. The first Roam frame
            // is then inside the 0.475 arrival radius (unless the dog starts beyond ±14) and
            // begins a pause.
            SetAIState(AIState.Roam);

            roamWaitDurMin = 60;
            roamWaitDurMax = 240;
            roamWaitDur = Mathf.RoundToInt(Random.Range(roamWaitDurMin, roamWaitDurMax));
            roamWaitCounter = 0;

            roamDurMin = 60;
            roamDurMax = 120;
            roamDur = Mathf.RoundToInt(Random.Range(roamDurMin, roamDurMax));
            roamCounter = 0;

            stopRunningDur = 60;
            stopRunningCounter = 0;

            turningDur = 30;
            turningCounter = 0;

            desiredX = myTransform.position.x;
            desiredZ = myTransform.position.z;
        }
        else {
            // Only rowIndex 0 registers a player with GameManager, so a dog built from several
            // spheres adds one player.
            if (rowIndex == 0) {
                GameManager.instance.AddPlayer();
            }
        }

        barkDur = 10;
        barkCounter = barkDur;

        //
        moving = false;
        stepRateBase = 12;
        stepRate = stepRateBase;
        stepCounter = 0;
        legTurn = 1;

        //
        footRadius = legWidth * 2f;

        //
        if (targetSphere != null) {
            // Created with 3 points; UpdateBody later sets positionCount to the length of the
            // smoothed point array.
            GameObject bodyLineO = new GameObject("bodyLineO");
            LineRenderer bodyLineR = bodyLineO.AddComponent<LineRenderer>();
            bodyLineR.positionCount = 3;

            float bodyLineW = myRadius * 2f;
            bodyLineR.startWidth = bodyLineW;
            bodyLineR.endWidth = bodyLineW;

            bodyLineR.material = bodyMat;
            bodyLineR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            bodyLineR.receiveShadows = false;

            bodyLine = bodyLineR;

            bodyPoints = new Vector3[3];
        }

        myLegs = new List<LineRenderer>();

        legPointsTarget = new List<Vector3[]>();
        legPointsCur = new List<Vector3[]>();

        footTransforms = new List<Transform>();
        footMeshRenderers = new List<MeshRenderer[]>();

        legGrounded = new List<bool>();
        legInWater = new List<bool>();

        legEndOff = new List<Vector3>();

        // Two legs per sphere, where leg 0 sits on the +right side and leg 1 on the left (rhSign
        // in UpdateLegs). Each leg gets a two-point LineRenderer and a spawned foot prefab scaled
        // to footRadius, which is twice legWidth.
        for (int i = 0; i < 2; i++) {
            legPointsTarget.Add(new Vector3[2]);
            legPointsCur.Add(new Vector3[2]);

            legEndOff.Add(Vector3.zero);

            GameObject legO = new GameObject("legO" + i.ToString());

            LineRenderer legR = legO.AddComponent<LineRenderer>();

            float legW = legWidth;
            legR.startWidth = legW;
            legR.endWidth = legW;

            legR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            legR.receiveShadows = false;

            legR.material = limbMat;

            legR.positionCount = 2;

            myLegs.Add(legR);

            Transform footT = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.dogFoot0[0], myTransform.position, Quaternion.identity).transform;
            float footW = footRadius;
            footT.localScale = Vector3.one * footW;
            //
            Transform footViT = footT.Find("visuals");
            MeshRenderer footMeshRendererHigh = footViT.Find("high").GetComponent<MeshRenderer>();
            MeshRenderer footMeshRendererMid = footViT.Find("mid").GetComponent<MeshRenderer>();
            MeshRenderer footMeshRendererLow = footViT.Find("low").GetComponent<MeshRenderer>();
            footMeshRendererHigh.material = limbMat;
            footMeshRendererMid.material = limbMat;
            footMeshRendererLow.material = limbMat;

            footTransforms.Add(footT);

            // Renderers are stored in the order high, mid, low, as on the body, and UpdateLegs
            // loops over them to toggle visibility.
            footMeshRenderers.Add(new MeshRenderer[3]);

            footMeshRenderers[i][0] = footMeshRendererHigh;
            footMeshRenderers[i][1] = footMeshRendererMid;
            footMeshRenderers[i][2] = footMeshRendererLow;

            legGrounded.Add(false);
            legInWater.Add(false);
        }

        // Tail line has two points with rounded caps and a color fade from tailColStart to
        // tailColEnd.
        if (hasTail) {
            tailPoints = new Vector3[2];

            GameObject tailO = new GameObject("tailO");
            LineRenderer tailR = tailO.AddComponent<LineRenderer>();

            tailR.positionCount = 2;

            tailR.numCapVertices = 6;

            tailR.material = tailMat;
            tailR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            tailR.receiveShadows = false;

            tailR.startWidth = tailWidth;
            tailR.endWidth = tailWidth;
            tailR.startColor = tailColStart;
            tailR.endColor = tailColEnd;

            tailLine = tailR;
        }

        //
        if (targetSphere == null) {
            // Odor rank and the camera reference transform exist only for spheres without
            // targetSphere. myRefTransform is a separate scene object, not a child, and Update
            // moves it each frame.
            odorStrength = Random.Range(0f, 100f);
            GameObject refO = new GameObject("refO");
            myRefTransform = refO.transform;
        }

        //
        GameObject movSour = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.audioSource3D0[0], myTransform.position, Quaternion.identity);
        Transform movSourT = movSour.transform;
        movSourT.parent = myTransform;
        movSourT.localPosition = Vector3.zero;
        myMovementAudioSource = movSour.GetComponent<AudioSource>();

        GameObject carSour = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.audioSource3D0[0], myTransform.position, Quaternion.identity);
        Transform carSourT = carSour.transform;
        carSourT.parent = myTransform;
        carSourT.localPosition = Vector3.zero;
        myCartoonAudioSource = carSour.GetComponent<AudioSource>();

        //
        if (rowIndex == 0) {
            // Only rowIndex 0 gets water particles: a surface system rotated to point up and a
            // second one. The first system's emission rate is saved so LateFixedUpdate can restore
            // it after setting it to 0.
            GameObject waterParO = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.waterParticles0[0], myTransform.position, Quaternion.identity);
            waterParticleSystem = waterParO.GetComponent<ParticleSystem>();
            waterParticleTransform = waterParO.transform;
            waterParticleTransform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            waterParticleEmissionRateOriginal = waterParticleSystem.emissionRate;

            GameObject waterParO2 = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.waterParticles0[1], myTransform.position, Quaternion.identity);
            waterParticleSystem2 = waterParO2.GetComponent<ParticleSystem>();
            waterParticleTransform2 = waterParO2.transform;
        }

        //
        StartCoroutine(LateFixedUpdate());
    }
	
	/// <summary>
	/// Runs once per rendered frame. It advances timers; for a leading sphere it updates the camera
	/// reference, grabbing and barks; it resolves ground and water flags, ends Jump and Dash on
	/// landing, and drives step timing. It then sets hInput and vInput from player input, the AI
	/// states, or (for a trailing sphere) a point behind its target, and a trailing sphere finally
	/// redraws its body line. FixedUpdate consumes these inputs in the following physics steps.
	/// </summary>
	void Update () {
        // out of bounds
        if (playerControlled && myTransform.position.y <= -100f) {
            // Checked every frame while the dog is below -100, so the unlock call repeats for as
            // long as it stays there.
            AchievementHelper.UnlockAchievement("ACHIEVEMENT_VOID");
        }

        tt += Time.deltaTime;

        // ±1 wobble at two different frequencies, so the offset traces a looping path instead of a
        // line.
        desiredOffX = (Mathf.Sin(tt * 2f)) * 1f;
        desiredOffZ = (Mathf.Cos(tt * 1.25f)) * 1f;

        if (turningCounter < turningDur) {
            turningCounter++;
        }

        //
        if (jumpedCounter < jumpedDur) {
			jumpedCounter++;
		}
		// The arguments map jumpedCounter's 0..jumpedDur range to 0..1 for jumpP.
		jumpP = BasicFunctions.ConvertRange(jumpedCounter, 0, jumpedDur, 0, 1);

        //
        if (dashCounter < dashDur) {
            dashCounter++;
        }

        if (canDashCounter < canDashDur) {
            canDashCounter++;
        }

        //
        if (playerControlled && curPhysicsState == PhysicsState.Knocked) {
            if (knockedCounter < knockedDur) {
                knockedCounter++;
            }
            else {
                SetPhysicsState(PhysicsState.Normal);
                if (myBackSphere != null) {
                    myBackSphere.SetPhysicsState(PhysicsState.Normal);
                }
            }
        }

        //
        if (targetSphere == null) {
            // 1. setup calcs | 2. get closest grabbables | 3. do basic bark stuff

            // 1.
            if (myRefTransform != null) {
                // The reference sits at the sphere and faces the camera's forward with height
                // removed (fwdPos.y = viewPos.y). This lets ApplyInput map stick input onto the
                // ground plane relative to the camera.
                myRefTransform.position = myTransform.position;

                Vector3 viewPos = GameManager.instance.playerCameraScripts[pID].myTransform.position;
                Vector3 fwdPos = viewPos + GameManager.instance.playerCameraScripts[pID].myTransform.forward;
                fwdPos.y = viewPos.y;
                Vector3 fwd = (fwdPos - viewPos).normalized;

                myRefTransform.rotation = Quaternion.LookRotation(fwd);
            }

            // 2.
            float searchRange = inWater ? 3f : 5.5f;
            closestGrabbable = GetClosestGrabbable(searchRange);
            if (!playerControlled && curAIState != AIState.Chase && curAIState != AIState.Knocked && closestGrabbable != null && !myDogHead.grabbing && closestGrabbable.myGrabType == GrabbableScript.GrabType.Ball) {
                SetAIState(AIState.Chase);
                grabbableChasing = closestGrabbable;
            }

            // 3.
            if (barkCounter < barkDur) {
                barkCounter++;
            }

            if (playerControlled) {
                // When a gamepad is present its left trigger overrides the button, and a running
                // bark forces the mouth open.
                mouthOpen = Input.GetButton("Mouth" + pID.ToString());
                if (inputDeviceUse != null) {
                    mouthOpen = inputDeviceUse.LeftTrigger.IsPressed;
                }

                if (barkCounter < barkDur) {
                    mouthOpen = true;
                }
            }

            // A grab needs all of these: not knocked, an empty head, an open mouth, no bark
            // running, the closest grabbable within 3 units of the head, canBeGrabbed true, and no
            // dog or human already holding it. An AI that grabs switches to Flee.
            if (curPhysicsState != PhysicsState.Knocked) {
                if (!myDogHead.grabbing) {
                    if (mouthOpen) {
                        if (barkCounter >= barkDur) {
                            if (closestGrabbable != null) {
                                Vector3 dhPos = myDogHead.myTransform.position;
                                Vector3 grabPos = closestGrabbable.myTransform.position;
                                float grabDist = Vector3.Distance(dhPos, grabPos);
                                float grabRange = 3f;
                                
                                //
                                if (closestGrabbable.canBeGrabbed && grabDist <= grabRange && closestGrabbable.grabbedBy == null && closestGrabbable.humanGrabbedBy == null) {
                                    closestGrabbable.Grab(ref myDogHead);
                                    if (!playerControlled) {
                                        SetAIState(AIState.Flee);
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    if (playerControlled) {
                        if (myDogHead.grabbableGrabbed != null) {
                            // release if mouth isn't pressed, or bone is being collected
                            bool grabbableGrabbedBone = myDogHead.grabbableGrabbed.myGrabType == GrabbableScript.GrabType.Bone;
                            // A non-bone item drops as soon as the mouth closes. A bone is kept
                            // until GameManager reports collectingBone, then released with 20
                            // times the normal value (25 instead of 1.25).
                            if ((!grabbableGrabbedBone && !mouthOpen) || (grabbableGrabbedBone && GameManager.instance.collectingBone)) {
                                float boneMulti = grabbableGrabbedBone ? 20f : 1f;
                                myDogHead.grabbableGrabbed.Release(ref myDogHead, 1.25f * boneMulti);
                            }

                            // bone grabbing
                            if (grabbableGrabbedBone) {
                                GameManager.instance.redeemingBone = true;
                            }
                            else {
                                GameManager.instance.redeemingBone = false;
                            }
                        }
                    }
                }
            }
        }

        // 4. count jump | 5. using state get ground, water states | 6. get dashing and jumping out if on ground | 7. moving and steps | 8. do basic move stuff

        // 4.
        if (jumpCounter < jumpDur) {
            jumpCounter++;
        }
        
        // 5.
        if (curPhysicsState == PhysicsState.Normal) {
            // grounded comes from the leg casts made in LateFixedUpdate during the previous
            // physics step.
            grounded = legGrounded[0] || legGrounded[1];

            // Entering water needs a leg flagged on layer 4 and then a water-layer hit in a ±1
            // vertical cast through the visuals. Only this entering transition plays the splash
            // and spawns particles, and leaving needs both legs out.
            if (!inWater) {
                if (legInWater[0] || legInWater[1]) {
                    float dist = 1f;
                    Vector3 p0 = myVisuals.position + Vector3.up * dist;

                    Vector3 p1 = myVisuals.position;
                    p1 += Vector3.up * -dist;

                    RaycastHit checkHit;
                    if (Physics.Linecast(p0, p1, out checkHit, waterLayerMask)) {
                        AudioManager.instance.PlaySound(myMovementAudioSource, AudioManager.instance.waterClips0[0], 0.4f, 0.7f, 0.4f, 0.425f);

                        PrefabManager.instance.SpawnPrefab(PrefabManager.instance.waterParticles0[2], checkHit.point, Quaternion.Euler(-90f, 0f, 0f));

                        inWater = true;
                    }
                }
            }
            else {
                if (!legInWater[0] && !legInWater[1]) {
                    inWater = false;
                }
            }

            // hideVisuals latches true once the visuals have sunk past -1.25 and stays true until
            // inWater clears.
            if (inWater) {
                if (!hideVisuals) {
                    if (visualsOffCur.y <= -1.25f) {
                        hideVisuals = true;
                    }
                }
            }
            else {
                hideVisuals = false;
            }
        }
        else {
            // Outside Normal (jumping, dashing, knocked, sitting) the sphere is never grounded or
            // in water, which also blocks new jump and dash requests in GetInput.
            grounded = false;
            inWater = false;
            hideVisuals = false;
        }

        // 6.
        if (curPhysicsState == PhysicsState.Jump && jumpCounter >= jumpDur || curPhysicsState == PhysicsState.Dash && dashCounter >= dashDur) {
            Vector3 p0 = myTransform.position;
            Vector3 p1 = p0 + Vector3.up * -legLength;

            if (Physics.Linecast(p0, p1, groundLayerMask)) {
                curPhysicsState = PhysicsState.Normal;
            }
        }

        // 7.
        float spdRef = 0.25f;
        // moving tests each horizontal axis separately against 0.25 while grounded. A velocity of
        // (0.3,0,0) counts, but (0.2,0,0.2) does not, even though its speed is about 0.28.
        Vector3 movRef = myRigidbody.velocity;
        moving = grounded && (Mathf.Abs(movRef.x) > spdRef || Mathf.Abs(movRef.z) > spdRef);

        stepRate = running ? stepRateBase - 5 : stepRateBase;

        // interupting sit if moving
        if (moving && curPhysicsState == PhysicsState.Sit) {
            SetPhysicsState(PhysicsState.Normal);
        }

        // leg turn counter
        if (stepCounter < stepRate) {
            stepCounter++;
        }
        else {
            if (moving) {
                Vector3 legOff = Vector3.zero;
                float legOffBase = 0.125f;
                legOff.x = Random.Range(-legOffBase, legOffBase);
                legOff.z = Random.Range(-legOffBase, legOffBase);
                legEndOff[legTurn] = legOff;
            }

            // getting the corrent leg endoff for the step you are doing
            legTurn = legTurn == 1 ? 0 : 1;
            stepCounter = 0;
        }

        // 8.
        runFacTarget = running ? 1f : 0f;
        // Frame-based easing: the factor 10 times deltaTime is about 0.17 per frame at 60 fps.
        runFacCur = Mathf.Lerp(runFacCur, runFacTarget, 10f * Time.deltaTime);

        if (targetSphere == null) {
            // The device is chosen by pID only when PlayerInput holds more devices than pID;
            // otherwise only keyboard axes and buttons are read.
            if (playerControlled) {
                inputDeviceUse = null;
                if (PlayerInput.instance.inputDevices != null && PlayerInput.instance.inputDevices.Count > 0 && PlayerInput.instance.inputDevices.Count > pID) {
                    inputDeviceUse = PlayerInput.instance.inputDevices[pID];
                }

                if (!GameManager.instance.parkIsClosing) {
                    GetInput();
                }
            }
            else {
                if (!playerControlled && targetSphere == null && myDogHead != null && !myDogHead.grabbing) {
                    // A 0.00125 chance per frame is about one bark every 13 seconds at 60 fps, and
                    // only while the head is empty and no bark is running.
                    if (barkCounter >= barkDur && Random.value <= 0.00125f) {
                        myDogHead.Bark();
                    }
                }

                if (!GameManager.instance.parkIsClosing) {
                    // DO AI
                    if (curAIState == AIState.Roam) {
                        // The goal is clamped to ±14 and drifts up to 0.125 per axis per frame.
                        // Outside 0.475 the dog heads straight for it with unit input; inside, it
                        // waits roamWaitDur frames with its goal pinned to its position, then
                        // picks a goal 7..14 units away on each axis. For example, from x=10 with
                        // +1 and 9 the goal is 19, clamped to 15 here and to 14 the next frame.
                        float limit = 14f;
                        desiredX = Mathf.Clamp(desiredX, -limit, limit);
                        desiredZ = Mathf.Clamp(desiredZ, -limit, limit);

                        desiredX += Mathf.Sin(Time.time * 2.5f) * 0.125f;
                        desiredZ += Mathf.Cos(Time.time * 1.25f) * 0.125f;

                        Vector3 myPos = myTransform.position;
                        Vector3 desiredPos = new Vector3(desiredX, myPos.y, desiredZ);
                        float desiredDist = Vector3.Distance(myPos, desiredPos);

                        float destDist = 0.475f;
                        if (desiredDist > destDist) {
                            Vector3 fwdPos = (desiredPos - myPos).normalized;

                            hInput = fwdPos.x;
                            vInput = fwdPos.z;
                        }
                        else {
                            if (roamWaitCounter < roamWaitDur) {
                                roamWaitCounter++;
                                hInput = 0f;
                                vInput = 0f;

                                desiredX = myTransform.position.x;
                                desiredZ = myTransform.position.z;
                            }
                            else {
                                // Mathf.Sign returns 1 for zero, so each multiplier is exactly +1
                                // or -1.
                                float multiX = Mathf.Sign(Random.Range(-1f, 1f));
                                float multiZ = Mathf.Sign(Random.Range(-1f, 1f));

                                //
                                desiredX = myTransform.position.x + Random.Range((limit * 0.5f), limit) * multiX;
                                desiredZ = myTransform.position.z + Random.Range((limit * 0.5f), limit) * multiZ;

                                float limitOff = 15;
                                desiredX = Mathf.Clamp(desiredX, -limitOff, limitOff);
                                desiredZ = Mathf.Clamp(desiredZ, -limitOff, limitOff);

                                roamWaitCounter = 0;
                                roamWaitDur = Mathf.RoundToInt(Random.Range(roamWaitDurMin, roamWaitDurMax));
                            }
                        }
                    }

                    //
                    if (curAIState != AIState.Knocked) {
                        // get closest
                        float detectRange = 6f;
                        closestDog = GetClosestDog(detectRange);
                        if (closestDog != null) {
                            if (myDogHead.grabbableGrabbed != null) {
                                SetAIState(AIState.Flee);
                            }

                            if (closestDog.odorStrength > odorStrength && closestDog.dogSphereFollow == null && closestDog.myFollowers.Count < 3 && dogSphereFollow == null) {
                                closestDog.GetFollower(this);
                                dogSphereFollow = closestDog;
                                SetAIState(AIState.Follow);
                            }
                        }
                    }

                    if (curAIState == AIState.Follow) {
                        // The goal is the leader's position plus the wobble; steering stops within
                        // 7 of the leader's radii.
                        desiredX = dogSphereFollow.myTransform.position.x + desiredOffX;
                        desiredZ = dogSphereFollow.myTransform.position.z + desiredOffZ;

                        Vector3 myPos = myTransform.position;
                        Vector3 desiredPos = new Vector3(desiredX, myPos.y, desiredZ);
                        float desiredDist = Vector3.Distance(myPos, desiredPos);

                        float minDist = dogSphereFollow.myRadius * 7f;

                        float runRange = 4f;
                        // Example: at 5 units the dog runs and the stop counter resets; at 2 units
                        // it keeps running for up to 60 frames; at 0.8 units it stops at once.
                        if (desiredDist > runRange) {
                            running = true;
                            stopRunningCounter = 0;
                        }
                        else {
                            if (desiredDist <= 1f) {
                                stopRunningCounter = stopRunningDur;
                            }

                            if (stopRunningCounter < stopRunningDur) {
                                stopRunningCounter++;
                            }
                            else {
                                running = false;
                            }
                        }

                        if (desiredDist > minDist) {
                            Vector3 fwdPos = (desiredPos - myPos).normalized;

                            hInput = fwdPos.x;
                            vInput = fwdPos.z;
                        }
                        else {
                            hInput = 0f;
                            vInput = 0f;
                        }
                    }

                    // The goal is the ball plus wobble, or, when a human holds the ball, that
                    // human's targetSphere position plus this dog's chase offset. The mouth opens
                    // within 2 units so the grab check can succeed, and the dog stops steering
                    // within 4.25 units of a carrying human or 2 units otherwise.
                    if (curAIState == AIState.Chase) {
                        bool carryingBall = grabbableChasing.humanGrabbedBy != null;

                        desiredX = grabbableChasing.myTransform.position.x;
                        desiredZ = grabbableChasing.myTransform.position.z;

                        if (!carryingBall) {
                            desiredX += desiredOffX;
                            desiredZ += desiredOffZ;
                        }
                        else {
                            desiredX = grabbableChasing.humanGrabbedBy.targetSphere.myTransform.position.x + chaseOffX;
                            desiredZ = grabbableChasing.humanGrabbedBy.targetSphere.myTransform.position.z + chaseOffZ;
                        }

                        Vector3 myPos = myTransform.position;
                        Vector3 desiredPos = new Vector3(desiredX, myPos.y, desiredZ);
                        float desiredDist = Vector3.Distance(myPos, desiredPos);

                        float minDist = carryingBall ? 4.25f : 2f;

                        running = true;
                        if (desiredDist > 2f) {
                            mouthOpen = false;
                        }
                        else {
                            mouthOpen = true;
                        }

                        if (desiredDist > minDist) {
                            Vector3 fwdPos = (desiredPos - myPos).normalized;

                            hInput = fwdPos.x;
                            vInput = fwdPos.z;

                            // open up back petite
                            if (curPhysicsState == PhysicsState.Normal && myBackSphere != null) {
                                myBackSphere.SetPhysicsState(PhysicsState.Normal);
                            }
                        }
                        else {
                            hInput = 0f;
                            vInput = 0f;

                            // Standing still near a human who holds the ball makes the back sphere
                            // sit.
                            if (myBackSphere != null && !moving && grabbableChasing.humanGrabbedBy != null) {
                                myBackSphere.SetPhysicsState(PhysicsState.Sit);
                            }
                        }
                        
                        // jump
                        if (!carryingBall) {
                            // A 0.25% chance per frame of a random hop while the ball is loose or
                            // held by a dog and this dog is out of water.
                            if (!inWater && Random.value <= 0.0025f) {
                                wantsToJump = true;
                            }
                        }

                        // doing fwd dash while... 1. close | 2. being held | 3. not in water
                        if (!carryingBall) {
                            // A 5% chance per frame of dashing, but only within 2.5 units of a
                            // ball another dog holds, out of water, and with the dash cooldown
                            // finished.
                            if (!inWater && desiredDist <= 2.5f && grabbableChasing.grabbedBy != null && canDashCounter >= canDashDur && Random.value <= 0.05f) {
                                wantsToDash = true;
                            }
                        }
                    }

                    if (curAIState == AIState.Flee) {
                        // The flee goal is one unit ahead plus a sideways sway of up to 1.25. It
                        // is only taken once turningCounter has settled after the last obstacle
                        // push.
                        Vector3 desiredPos = myTransform.position + myTransform.forward;
                        desiredPos += (myTransform.right * (Mathf.Sin(Time.time * 2.5f) * 1.25f));

                        if (turningCounter >= turningDur) {
                            desiredX = desiredPos.x;
                            desiredZ = desiredPos.z;
                        }

                        Vector3 p0 = myTransform.position;
                        Vector3 p1 = desiredPos;

                        RaycastHit hit;
                        // On a hit against avoidLayerMask, the goal is pushed 10 units along the
                        // surface normal with height dropped, and turningCounter restarts so the
                        // next 30 frames keep this pushed goal.
                        if (Physics.Linecast(p0, p1, out hit, avoidLayerMask.value)) {
                            Vector3 desiredOP = new Vector3(desiredX, 0f, desiredZ);
                            desiredOP += hit.normal * 10f;
                            desiredX = desiredOP.x;
                            desiredZ = desiredOP.z;
                            turningCounter = 0;
                        }

                        // get off anyone else in the way
                        int dogSphereCount = DogManager.instance.frontDogSpheres.Count;
                        for (int i = 0; i < dogSphereCount; i++) {
                            DogSphere sph = DogManager.instance.frontDogSpheres[i];
                            if (sph != null && sph != this && Vector3.Distance(myTransform.position, sph.myTransform.position) <= 5f) {
                                float distStr = 0.5f;
                                Vector3 desiredOP = (myTransform.position - sph.myTransform.position).normalized;

                                desiredX += desiredOP.x * distStr;
                                desiredZ += desiredOP.z * distStr;
                            }
                        }

                        //
                        Vector3 myPos = myTransform.position;
                        Vector3 desiredPos2 = new Vector3(desiredX, myPos.y, desiredZ);

                        mouthOpen = true;
                        running = true;

                        Vector3 fwdPos = (desiredPos2 - myPos).normalized;

                        hInput = fwdPos.x;
                        vInput = fwdPos.z;

                        // Flee ends, back in Roam, once GetClosestDog finds no dog within 6 units.
                        if (closestDog == null) {
                            SetAIState(AIState.Roam);
                            running = false;
                        }

                        Debug.DrawLine(myPos, desiredPos2, Color.black);
                    }

                    // While knocked the AI zeroes its input and drops any held item. Because this
                    // branch sits inside the parkIsClosing check, knockedCounter only advances
                    // while the park is open; at knockedDur the dog returns to Roam and Normal,
                    // and so does its back sphere.
                    if (curAIState == AIState.Knocked) {
                        hInput = 0f;
                        vInput = 0f;
                        running = false;

                        if (myDogHead.grabbableGrabbed != null) {
                            myDogHead.grabbableGrabbed.Release(ref myDogHead, 1.375f);
                        }

                        if (knockedCounter < knockedDur) {
                            knockedCounter++;
                        }
                        else {
                            SetAIState(AIState.Roam);
                            SetPhysicsState(PhysicsState.Normal);
                            if (myBackSphere != null) {
                                myBackSphere.SetPhysicsState(PhysicsState.Normal);
                            }
                        }
                    }
                }
                else {
                    // While the park is closing, AI spheres stop steering.
                    hInput = 0f;
                    vInput = 0f;
                }
            }
        }
        else {
            // A trailing sphere copies running from its target and steers toward a point 1.5 ×
            // radius × bodyLengthFac behind it. The input is the raw offset times a gain, not
            // normalised: an offset of 0.4 at full run with spdFactor 0 gives gain 6.25 and input
            // 2.5. Within 0.125 units it stops.
            running = targetSphere.running;

            Vector3 myPos = myTransform.position;
            Vector3 targetPos = targetSphere.myTransform.position + targetSphere.myTransform.forward * -(targetSphere.myRadius * (1.5f * bodyLengthFac));
            Vector3 desiredPos = targetPos - myPos;

            float distStop = 0.125f;
            if (desiredPos.sqrMagnitude > (distStop * distStop)) {
                // setting up runFac from base run with spdFactor
                float spdUse = running ? 5f + (runFacCur * 1.25f) : 5f;
                spdUse += spdFactor * 1.25f;

                hInput = desiredPos.x * spdUse;
                vInput = desiredPos.z * spdUse;
            }
            else {
                hInput = 0f;
                vInput = 0f;
            }
        }

        //
        if (targetSphere != null) {
            UpdateBody();
        }
    }

    /// <summary>
    /// Applies the frame's input as velocity, then sets the visual offset target by physics state.
    /// Later checks override earlier ones, so the water surface height has the final say.
    /// </summary>
    void FixedUpdate () {
        ApplyInput ();

        //
        if (myVisuals != null) {
            if (curPhysicsState == PhysicsState.Normal) {
                if (moving) {
                    // Bob traces a circle in local y and x at 20 radians per second, with
                    // amplitude 0.325 when walking up to 0.85 at full run. rowSign puts the two
                    // rows in opposite phase, and rowIndex 0 is lifted by a quarter of the
                    // amplitude.
                    float calcUp = Time.time * 20f;
                    float calcOff = 0.325f + (runFacCur * 0.525f);

                    float rowSign = rowIndex == 0 ? 1f : -1f;
                    visualsOffTarget.y = Mathf.Sin(calcUp) * calcOff * rowSign;
                    if (rowIndex == 0) {
                        visualsOffTarget.y += calcOff * 0.25f;
                    }
                    visualsOffTarget.x = Mathf.Cos(calcUp) * calcOff * rowSign;
                }
                else {
                    visualsOffTarget = Vector3.Lerp(visualsOffTarget, Vector3.zero, 10f * Time.deltaTime);
                }
            }

            //
            if (curPhysicsState == PhysicsState.Jump) {
                if (targetSphere == null) {
                    // With jumpP at 0 the offset is 0.75, and with jumpP at 1 it is cos(2)×0.75,
                    // about -0.31; a trailing sphere uses the negated curve.
                    visualsOffTarget.y = Mathf.Cos(jumpP * 2f) * 0.75f;
                }
                else {
                    visualsOffTarget.y = -Mathf.Cos(jumpP * 2f) * 0.75f;
                }
            }

            //
            if (curPhysicsState == PhysicsState.Dash) {
                if (rowIndex == 1) {
                    visualsOffTarget.y = 1f;
                }
                else {
                    visualsOffTarget.y = 0f;
                }
            }

            if (curPhysicsState == PhysicsState.Knocked) {
                visualsOffTarget.y = -0.25f;
            }

            if (curPhysicsState == PhysicsState.Sit) {
                visualsOffTarget.y = -0.325f;
            }

            // The water hit point is turned into the sphere's local space, so the visuals sit at
            // the surface height, with rowIndex 1 sunk a further 0.475. Update compares the eased
            // result with -1.25 to decide hideVisuals.
            if (inWater) {
                // get water surface height
                float checkDist = 1f;
                Vector3 p0 = myVisuals.position + Vector3.up * checkDist;
                Vector3 p1 = myVisuals.position;
                p1 += Vector3.up * -checkDist;

                RaycastHit checkHit;
                if (Physics.Linecast(p0, p1, out checkHit, waterLayerMask)) {
                    Vector3 point = checkHit.point;
                    Vector3 v = myTransform.InverseTransformPoint(point);
                    visualsOffTarget.y = v.y;

                    if (rowIndex == 1) {
                        visualsOffTarget.y -= 0.475f;
                    }
                }
            }

            //
            visualsOffCur = Vector3.Lerp(visualsOffCur, visualsOffTarget, 5f * Time.deltaTime);
            myVisuals.localPosition = visualsOffCur;
        }
    }

    /// <summary>
    /// Coroutine resumed after each physics step for the object's lifetime. It places legs
    /// (including their spring forces), the tail and, for rowIndex 0, the water particles, using
    /// the positions physics has just produced.
    /// </summary>
    private IEnumerator LateFixedUpdate() {
        while (true) {
            yield return waitForFixedUpdate;

            UpdateLegs();
            if (hasTail) {
                UpdateTail();
            }

            if (rowIndex == 0) {
                if (waterParticleTransform != null) {
                    Vector3 waterPos = myVisuals.position;
                    // The first particles lead the sphere by twice its speed, capped at 0.225
                    // (reached at speed 0.1125), and snap to the water surface when one is found
                    // within ±1.
                    waterPos += myVisuals.forward * Mathf.Clamp(myRigidbody.velocity.magnitude * 2f, 0f, 0.225f);

                    float checkRange = 1f;
                    Vector3 pos0 = waterPos + Vector3.up * checkRange;
                    Vector3 pos1 = waterPos;
                    pos1 += Vector3.up * -checkRange;

                    RaycastHit checkHit;
                    if (Physics.Linecast(pos0, pos1, out checkHit, waterLayerMask)) {
                        waterPos = checkHit.point;
                    }

                    waterParticleTransform.position = waterPos;
                }

                if (waterParticleTransform2 != null) {
                    Vector3 waterPos = myVisuals.position;
                    waterPos += myVisuals.forward * (myRadius * 1.75f);

                    float checkRange = 1f;
                    Vector3 pos0 = waterPos + Vector3.up * checkRange;
                    Vector3 pos1 = waterPos;
                    pos1 += Vector3.up * -checkRange;

                    RaycastHit checkHit;
                    if (Physics.Linecast(pos0, pos1, out checkHit, waterLayerMask)) {
                        waterPos = checkHit.point;
                    }

                    waterParticleTransform2.position = waterPos;
                    // The second particles sit 1.75 radii ahead, face the sphere's forward and
                    // tilt -35 degrees about x.
                    waterParticleTransform2.rotation = Quaternion.LookRotation(myVisuals.forward) * Quaternion.Euler(-35f, 0f, 0f);
                }
            }

            if (rowIndex == 0) {
                if (waterParticleSystem != null) {
                    // The first system plays only while the back sphere's visuals are hidden under
                    // water.
                    if (myBackSphere.hideVisuals) {
                        waterParticleSystem.emissionRate = waterParticleEmissionRateOriginal;
                        if (!waterParticleSystem.isPlaying) {
                            waterParticleSystem.Play();
                        }
                    }
                    else {
                        waterParticleSystem.emissionRate = 0f;
                        if (waterParticleSystem.isPlaying) {
                            waterParticleSystem.Stop();
                        }
                    }
                }

                if (waterParticleSystem2 != null) {
                    if (inWater) {
                        // Emission is twice the speed, capped at 6, so a speed of 2 gives a rate
                        // of 4.
                        waterParticleSystem2.emissionRate = Mathf.Clamp(myRigidbody.velocity.magnitude * 2f, 0f, 6f);
                        if (!waterParticleSystem2.isPlaying) {
                            waterParticleSystem2.Play();
                        }
                    }
                    else {
                        waterParticleSystem2.emissionRate = 0f;
                        if (waterParticleSystem2.isPlaying) {
                            waterParticleSystem2.Stop();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads player input. In Normal it reads movement, run, and jump, dash and bark requests; in
    /// Jump and Dash it reads steering only. In Knocked and Sit neither block runs.
    /// </summary>
    void GetInput () {
        if (curPhysicsState == PhysicsState.Normal) {
            // Keyboard axes and the left stick are added together, so either works and the
            // combined value can exceed 1 per axis.
            hInput = Input.GetAxis("Horizontal" + pID.ToString());
            vInput = Input.GetAxis("Vertical" + pID.ToString());

            if (inputDeviceUse != null) {
                hInput += inputDeviceUse.LeftStick.X;
                vInput += inputDeviceUse.LeftStick.Y;
            }

            // Keyboard running is true while the button is held. With a gamepad, holding the right
            // trigger is read instead.
            running = Input.GetButton("Run" + pID.ToString());
            if (inputDeviceUse != null) {
                running = inputDeviceUse.RightTrigger.IsPressed;
            }

            // Jump and dash requests are latched in wantsTo flags that ApplyInput consumes in the
            // next physics step. They are only accepted when grounded and out of water.
            if (grounded && !wantsToJump && !inWater) {
		        if (Input.GetButtonDown ("Jump" + pID.ToString ()) || (inputDeviceUse != null && inputDeviceUse.Action1.WasPressed)) {
		        	wantsToJump = true;
		        }
            }

            if (grounded && !wantsToDash && !inWater) {
                if (Input.GetButtonDown("Dash" + pID.ToString()) || (inputDeviceUse != null && inputDeviceUse.Action2.WasPressed)) {
                    wantsToDash = true;
                }
            }

            if (myDogHead != null) {
                if (Input.GetButtonDown("Bark" + pID.ToString()) || (inputDeviceUse != null && inputDeviceUse.Action3.WasPressed)) {
                    myDogHead.Bark();
                }
            }
        }

        //
        if (curPhysicsState == PhysicsState.Jump || curPhysicsState == PhysicsState.Dash) {
            hInput = Input.GetAxis("Horizontal" + pID.ToString());
            vInput = Input.GetAxis("Vertical" + pID.ToString());

            if (inputDeviceUse != null) {
                hInput += inputDeviceUse.LeftStick.X;
                vInput += inputDeviceUse.LeftStick.Y;
            }

            running = false;
        }
    }

    /// <summary>
    /// Runs each physics step. It turns hInput and vInput into a velocity change, turns the sphere,
    /// starts a requested jump or dash on the leading sphere and its back sphere, and applies the
    /// decaying launch impulse.
    /// </summary>
    void ApplyInput () {
        Vector3 inputV = Vector3.zero;
        inputV.x = hInput;
        inputV.z = vInput;

        if (targetSphere == null && playerControlled) {
            // Player input is turned into world space by the camera-facing reference transform; AI
            // and trailing input are already in world space.
            moveDir = myRefTransform.TransformDirection(inputV);
        }
        else {
            moveDir = inputV;
        }
        
        // Example: a player at full run with spdFactor 0 gets 2.5 + 12.5 + 10 = 25, halved to 12.5
        // in water, then scaled by the step time.
        float spd = 2.5f;
        spd += 12.5f * runFacCur;
        spd += spdFactor * 15f;

        if (playerControlled) {
            spd += 10f;
        }

        if (myDogHead != null && myDogHead.grabbableGrabbed != null && !playerControlled) {
            spd += 5f;
        }

        // bog main speed down by 0.5 if in water
        if (inWater) {
            spd *= 0.5f;
        }

        // Inside FixedUpdate, deltaTime is the fixed step, so at 0.02 the full-run player adds 0.5
        // to velocity per step for unit input.
        spd *= Time.deltaTime;

        //
        Vector3 vel = myRigidbody.velocity;
        vel.x += moveDir.x * spd;
        vel.z += moveDir.z * spd;
        myRigidbody.velocity = vel;

        //
        if (curPhysicsState != PhysicsState.Knocked) {
            // The sphere faces along its horizontal velocity, while a trailing sphere instead
            // faces the sphere it follows.
            Vector3 myPos = myTransform.position;
            Vector3 checkPos = myPos + myRigidbody.velocity;
            checkPos.y = myPos.y;
            Vector3 dirNor = (checkPos - myPos).normalized;

            if (targetSphere != null) {
                myPos = myTransform.position;
                checkPos = (targetSphere.myTransform.position);
                checkPos.y = myPos.y;
                dirNor = (checkPos - myPos).normalized;
            }

            // A zero direction normalises to zero, so the sphere keeps its rotation when still.
            if (dirNor.magnitude > 0.025f) {
                Quaternion lookRot = Quaternion.LookRotation(dirNor);

                float lookSpd = 5f;
                // Turn rate is 5 when walking and 4.5 at full run.
                lookSpd -= runFacCur * 0.5f;
                myTransform.rotation = Quaternion.Lerp(myTransform.rotation, lookRot, lookSpd * Time.deltaTime);
            }
        }

        // jumping
        if (targetSphere == null && curPhysicsState == PhysicsState.Normal && wantsToJump) {
            InitJump(1f, Vector3.zero, false);
            if (myBackSphere != null) {
                myBackSphere.InitJump(1f, Vector3.zero, false);
            }
        }

        // dashing
        if (targetSphere == null && curPhysicsState == PhysicsState.Normal && wantsToDash) {
            InitDash(1f);
            if (myBackSphere != null) {
                myBackSphere.InitDash(1f);
            }

            AudioManager.instance.PlaySound(myMovementAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.dashClips0), 0.4f, 0.6f, 0.15f, 0.175f);
        }

        //
        jumpDirTarget = Vector3.Lerp(jumpDirTarget, Vector3.zero, 10f * Time.deltaTime);
        jumpDirCur = Vector3.Lerp(jumpDirCur, jumpDirTarget, 20f * Time.deltaTime);
        myRigidbody.AddForce(jumpDirCur, ForceMode.Impulse);
    }

    /// <summary>
    /// Acts only when grounded. Otherwise wantsToJump stays set and ApplyInput retries on each
    /// following step while the state is Normal. _override replaces the launch direction but keeps
    /// the 350 × _fac × mass × step scaling.
    /// </summary>
    public void InitJump(float _fac, Vector3 _overrideDir, bool _override) {
        if (grounded) {
            grounded = false;
            wantsToJump = false;
            jumpCounter = 0;
            jumpedCounter = 0;

            SetPhysicsState(PhysicsState.Jump);

            Vector3 jumpDir = Vector3.up * 1.25f;
            jumpDir += myTransform.forward * 0.325f;

            if (_override) {
                jumpDir = _overrideDir;
            }

            // Example: mass 1, _fac 1 and a 0.02 step give a multiplier of 7, so the default
            // direction becomes 8.75 up and 2.275 forward as the launch target.
            float jumpDirMul = 350f * _fac * myRigidbody.mass * Time.deltaTime;
            jumpDirTarget = jumpDir * jumpDirMul;

            AudioManager.instance.PlaySound(myMovementAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.popClips0), 0.5f, 0.7f, 0.125f, 0.15f);

            if (myDogHead != null) {
                myDogHead.SoftBark();
            }
        }
    }

    /// <summary>
    /// Same pattern as InitJump with a lower, more forward launch (0.5 up, 0.75 forward). Resetting
    /// canDashCounter starts the 60-frame cooldown the chase AI checks.
    /// </summary>
    public void InitDash(float _fac) {
        if (grounded) {
            grounded = false;
            wantsToDash = false;
            dashCounter = 0;
            canDashCounter = 0;

            curPhysicsState = PhysicsState.Dash;

            Vector3 jumpDir = Vector3.up * 0.5f;
            jumpDir += myTransform.forward * 0.75f;

            float jumpDirMul = 350f * _fac * myRigidbody.mass * Time.deltaTime;

            jumpDirTarget = jumpDir * jumpDirMul;

            AudioManager.instance.PlaySound(myMovementAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.popClips0), 0.6f, 0.7f, 0.025f, 0.0325f);

            if (myDogHead != null) {
                myDogHead.SoftBark();
            }
        }
    }

    public void GetKnocked() {
        // Stops following first, so the leader's follower count drops and it can take another
        // follower, and this dog can follow or lead again once it is up.
        if (dogSphereFollow != null) {
            dogSphereFollow.LoseFollower(this);
            dogSphereFollow = null;
        }

        // Restarting the counter gives a full 150 frames of Knocked from this moment, even if the
        // dog was already down.
        knockedCounter = 0;

        SetAIState(AIState.Knocked);
        SetPhysicsState(PhysicsState.Knocked);

        if (myBackSphere != null) {
            myBackSphere.SetPhysicsState(PhysicsState.Knocked);
        }

        // Any held item is dropped with release value 1.375.
        if (myDogHead.grabbableGrabbed != null) {
            myDogHead.grabbableGrabbed.Release(ref myDogHead, 1.375f);
        }

        // particles
        PrefabManager.instance.SpawnPrefab(PrefabManager.instance.dustParticles0[1], myVisuals.position, Quaternion.identity);

        // sfx
        if (targetSphere == null) {
            AudioManager.instance.PlaySound(myCartoonAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.knockedClips0), 0.7f, 0.9f, 0.5f, 0.525f);
        }
    }

    /// <summary>
    /// Rebuilds the body line for a trailing sphere each frame. The ends are the two visuals, and
    /// the middle point springs toward half way between them; the line draws whatever
    /// BasicFunctions.Chaikin returns for those three points. Body and LOD renderers hide together
    /// with hideVisuals.
    /// </summary>
    void UpdateBody () {
        // body point init
        bodyPoints[0] = myVisuals.position;
        bodyPoints[2] = targetSphere.myVisuals.position;

        // bodyMid swinging
        bodyMidPointTarget = BasicFunctions.LerpByDistance(bodyPoints[0], bodyPoints[2], Vector3.Distance(bodyPoints[0], bodyPoints[2]) * 0.5f);
        bodyMidPointAdd = BasicFunctions.SpringVector(bodyMidPointAdd, bodyMidPointCur, bodyMidPointTarget, 0.01f, 0.25f, 0.5f, 0.925f);
        bodyMidPointCur += bodyMidPointAdd;

        if (curPhysicsState == PhysicsState.Jump || curPhysicsState == PhysicsState.Dash) {
            bodyMidPointCur = bodyMidPointTarget;
        }

        bodyPoints[1] = bodyMidPointCur;

        Vector3[] bp = BasicFunctions.Chaikin(bodyPoints);

        bodyLine.positionCount = bp.Length;
        bodyLine.SetPositions(bp);
        bodyLine.enabled = !hideVisuals;

        myMeshRendererHigh.enabled = !hideVisuals;
        myMeshRendererMid.enabled = !hideVisuals;
        myMeshRendererLow.enabled = !hideVisuals;
    }

    /// <summary>
    /// For each leg, computes a hip point and a foot target. In Normal or Knocked it casts for
    /// ground and pushes the sphere up with a spring force, then shapes the foot by state (water,
    /// knocked, sit, jump, dash) and by step animation. It snaps the hip, eases the foot, and moves
    /// the foot prefab to the end of the leg.
    /// </summary>
    void UpdateLegs () {
        int myLegsCount = myLegs.Count;

        for (int i = 0; i < myLegsCount; i++) {
            // get vars
            Vector3 p0 = Vector3.zero;
            Vector3 p1 = Vector3.zero;

            float rhSign = i == 0 ? 1f : -1f;
            // When walking, the stepping leg gets +1 and the other -1. When running, both legs of
            // a row share a sign set by legTurn and rowIndex, so the two rows alternate instead of
            // the two legs.
            float stepSign = i == legTurn ? 1f : -1f;

            float rowSign = rowIndex == 0 ? 1f : -1f;

            if (running) {
                stepSign = legTurn == rowIndex ? 1f : -1f;
            }

            //
            float lerpUp = BasicFunctions.ConvertRange(stepCounter, 0f, stepRate, 0f, 1f);

            // The hip sits half a radius below the visual centre and 0.575 radii out to the side.
            p0 = myVisuals.position;
            p0 += myVisuals.up * -(myRadius * 0.5f);
            p0 += myVisuals.right * (myRadius * 0.575f * rhSign);

            //
            p1 = legPointsCur[i][0];
            p1 += myVisuals.up * -legLength;
            p1 += myRigidbody.velocity * 0.1f;
            p1 += myTransform.right * (0.1f * rhSign);
            p1 += legEndOff[i];

            // The cast runs from the hip's horizontal position at body height down to the
            // provisional foot, so its distance measures how high the body sits above the ground.
            if (curPhysicsState == PhysicsState.Normal || curPhysicsState == PhysicsState.Knocked) {
                // get legs target position by casting out from p0,p1 to see if it's on ground
                Vector3 p2 = legPointsCur[i][0];
                p2.y = myTransform.position.y;

                Vector3 p3 = p1;

                RaycastHit hit;
                if (Physics.Linecast(p2, p3, out hit, groundLayerMask)) {
                    p1 = hit.point;

                    // apply spring force to stop dog dying to death
                    float legLengthH = legLength;

                    // Knocked shrinks the rest length to an eighth, so diff goes strongly negative
                    // and the body is pulled down onto the ground.
                    if (curPhysicsState == PhysicsState.Knocked) {
                        legLengthH = legLength * 0.125f;
                    }

                    if (curPhysicsState == PhysicsState.Sit) {
                        legLengthH = legLength * 0.05f;
                    }

                    if (hit.transform.gameObject.layer == 4) {
                        legInWater[i] = true;
                    }
                    else {
                        legInWater[i] = false;
                    }

                    //
                    float stiff = -Physics.gravity.y;
                    stiff *= 2.5f;

                    float diff = (legLengthH - hit.distance) / legLengthH;

                    Vector3 springForce = Vector3.up * diff * stiff;
                    myRigidbody.AddForce(springForce, ForceMode.Acceleration);

                    //
                    if (!legGrounded[i]) {
                        legGrounded[i] = true;
                        AudioManager.instance.PlaySound(myMovementAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.popClips0), 0.3f, 0.4f, 0.025f, 0.0325f);
                    }
                }
                else {
                    legGrounded[i] = false;
                    legInWater[i] = false;
                }
            }
            else {
                legGrounded[i] = false;
                legInWater[i] = false;
            }

            //
            if (inWater) {
                // In water the feet drop a further quarter leg length.
                p1 += myTransform.up * -(legLength * 0.25f);
            }

            if (curPhysicsState == PhysicsState.Knocked) {
                p1 += myTransform.right * (legLength * 0.5f * rhSign);
            }

            // The sitting pose places the feet beside and slightly ahead of the hip, ignoring the
            // ground cast.
            if (curPhysicsState == PhysicsState.Sit) {
                p1 = p0;
                p1 += myTransform.right * (legLength * 0.375f * rhSign);
                p1 += myTransform.forward * (legLength * 0.175f);
            }

            // update jump
            if (curPhysicsState == PhysicsState.Jump) {
                p1 = p0;
                p1 += myTransform.right * (legLength * rhSign * (0.25f + (myRigidbody.velocity.magnitude * 0.005f)));

                p1 += myTransform.forward * (legLength * (0.425f + (myRigidbody.velocity.magnitude * 0.005f)) * rowSign);
                
                p1 += myTransform.up * -(legLength * 0.15f);
                p1 += myTransform.up * -(myRigidbody.velocity.y * 0.0275f);
                p1 += myTransform.forward * -0.05f;

                Vector3 velOff = myRigidbody.velocity;
                velOff.y = 0f;
                p1 += velOff * -0.0125f;
            }

            if (curPhysicsState == PhysicsState.Dash) {
                p1 = p0;
                p1 += myTransform.right * (legLength * rhSign * (0.1f + (myRigidbody.velocity.magnitude * 0.005f)));
                p1 += myTransform.forward * (legLength * (0.375f + (myRigidbody.velocity.magnitude * 0.005f)) * -1f);

                p1 += myTransform.up * -(legLength * (0.25f * rowSign));
                p1 += myTransform.up * -(myRigidbody.velocity.y * 0.0275f);
                p1 += myTransform.forward * -0.05f;

                Vector3 velOff = myRigidbody.velocity;
                velOff.y = 0f;
                p1 += velOff * -0.0125f;

                if (rowIndex == 0) {
                    p1 += myTransform.right * (0.375f * rhSign);
                    p1 += myTransform.up * 0.25f;
                }
            }

            //
            if (moving && legGrounded[i] || inWater) {
                if (!inWater) {
                    if (!running) {
                        Vector3 stepDir = myRigidbody.velocity.normalized;
                        stepDir.y = 0f;

                        if (i == legTurn) {
                            float peak = Mathf.Cos(lerpUp * 1.75f) * (0.5f + runFacCur * 0.2f);
                            if (rowIndex == 1) {
                                peak = Mathf.Sin(lerpUp * 1.25f) * (0.5f + runFacCur * 0.2f);
                            }

                            stepDir.y = peak;
                        }

                        // distRamp grows with speed to the power 1.5 and is capped. A speed of 0.5
                        // gives about 0.18, and any speed of 1 or more gives 0.5.
                        float distRamp = 0.5f * Mathf.Clamp(Mathf.Pow(myRigidbody.velocity.magnitude, 1.5f), 0.01f, 1f);

                        Vector3 offPlan = stepDir;
                        offPlan.y = 0f;

                        p1 += offPlan * (distRamp * stepSign) * rowSign;
                        p1 += myTransform.up * stepDir.y;
                        p1 += myTransform.forward * (runFacCur * 0.275f);
                        p1 += myRigidbody.velocity * 0.0125f;
                        p1 += myTransform.forward * Mathf.Sin(lerpUp * 1.75f) * 0.125f;  
                    }
                    else {
                        Vector3 stepDir = myRigidbody.velocity.normalized;
                        float distRamp = 0.5f * Mathf.Clamp(Mathf.Pow(myRigidbody.velocity.magnitude, 1.5f), 0.01f, 1f);

                        if (rowIndex == 0) {
                            float peak = Mathf.Cos(lerpUp * 2f) * (0.325f + runFacCur * 0.1f);
                            stepDir.y = peak;

                            //
                            Vector3 offPlan = stepDir;
                            offPlan.y = 0f;

                            p1 += offPlan * (distRamp * 2f * stepSign);
                            p1 += myTransform.up * stepDir.y;
                            p1 += myTransform.forward * Mathf.Sin(lerpUp * 2f) * 0.425f;
                        }

                        if (rowIndex == 1) {
                            float peak = Mathf.Cos(lerpUp * 2f) * (0.25f + runFacCur * 0.1f);
                            stepDir.y = peak;

                            //
                            Vector3 offPlan = stepDir;
                            offPlan.y = 0f;

                            p1 += offPlan * (distRamp * 2f * stepSign);
                            p1 += myTransform.up * stepDir.y;
                            p1 += myTransform.forward * 0.5f;
                            p1 -= myTransform.forward * Mathf.Sin(lerpUp * 2f) * 0.325f;
                            p1 += myTransform.right * (Mathf.Cos(lerpUp * 2f) * (0.325f * rhSign));
                        }                        
                    }
                }
                else {
                    // Swimming: the feet reach forward and paddle on a 25 radians-per-second
                    // sin/cos cycle while moving, mirrored per side and per row.
                    if (rowIndex == 0) {
                        p1 += myTransform.forward * (0.875f * rowSign);
                    }
                    else if (rowIndex == 1) {
                        p1 += myTransform.forward * (0.375f * rowSign);
                    }
                    p1 += myRigidbody.velocity * 0.0125f;
                    if (rowIndex == 0) {
                        p1 += myTransform.up * (legLength * 0.325f);
                    }
                    p1 += myTransform.right * (0.1f * rhSign);

                    //
                    if (moving) {
                        float motion = Time.time * 25f;
                        float motionMag = 0.425f * rhSign * rowSign;
                        p1 += myTransform.up * (Mathf.Sin(motion) * motionMag);
                        p1 += myTransform.forward * -(Mathf.Cos(motion) * (motionMag * 0.675f));
                    }
                }
            }

            //
            legPointsTarget[i][0] = p0;
            legPointsTarget[i][1] = p1;

            float spdMul = 10f;

            // spdmul if jumping
            if (curPhysicsState == PhysicsState.Jump || curPhysicsState == PhysicsState.Dash) {
                spdMul = 70f;
            }

            legPointsCur[i][0] = legPointsTarget[i][0];
            legPointsCur[i][1] = Vector3.Lerp(legPointsCur[i][1], legPointsTarget[i][1], spdMul * Time.deltaTime);
            myLegs[i].SetPositions(legPointsCur[i]);

            // update foot position
            Vector3 endDir = (legPointsCur[i][1] - legPointsCur[i][0]).normalized;
            // The foot prefab is pulled back along the leg by about half its radius so it caps the
            // line end.
            footTransforms[i].position = legPointsCur[i][1] + endDir * -(footRadius * 0.475f);

            // apply visibility
            if (rowIndex == 1) {
                myLegs[i].enabled = !hideVisuals;

                int footMeshRenderersCount = footMeshRenderers[i].Length;
                for (int j = 0; j < footMeshRenderersCount; j++) {
                    footMeshRenderers[i][j].enabled = !hideVisuals;
                }
            }
        }
    }

    /// <summary>
    /// Places the tail from the top-back of the visuals, with its end up and back by tailLength,
    /// lowered by tailHang, and wagging sideways. The end point follows that target through a
    /// spring, so it lags behind body motion.
    /// </summary>
    void UpdateTail () {
        // start tail where the dog's back is
        Vector3 p0 = Vector3.zero;
        Vector3 p1 = Vector3.zero;

        //
        p0 = myVisuals.position;
        p0 += myVisuals.up * (myRadius * 0.525f);
        p0 += myVisuals.forward * -(myRadius * 0.675f);
        tailPointStart = p0;

        //
        p1 = tailPointStart;
        p1 += myVisuals.up * tailLength;
        p1 += myVisuals.forward * -tailLength;

        float diffMag = 1f;
        if (targetSphere != null && targetSphere.myDogHead != null && targetSphere.myDogHead.grabbing) {
            diffMag = 1.75f;
        }

        // Wag amplitude is 0.0325 per unit of speed at 20 radians per second, so a speed of 4
        // gives about 0.13, or about 0.23 when the sphere ahead's head is grabbing.
        p1 += myVisuals.right * (Mathf.Sin(Time.time * 20f) * (myRigidbody.velocity.magnitude * 0.0325f) * diffMag);

        p1 += myTransform.up * -tailHang;

        tailPointEndTarget = p1;

        tailPointEndAdd = BasicFunctions.SpringVector(tailPointEndAdd, tailPointEndCur, tailPointEndTarget, 0.01f, 0.25f, 0.5f, 0.925f);
        tailPointEndCur += tailPointEndAdd;
        
        //
        tailPoints[0] = p0;
        tailPoints[1] = tailPointEndCur;

        //
        tailLine.SetPositions(tailPoints);
        tailLine.enabled = !hideVisuals;
    }

    /// <summary>
    /// Linear scan of BallManager's list for the nearest ball. The comparison is strict, so a ball
    /// exactly at _range is excluded and the earlier of two equal distances wins; it returns null
    /// when none is in range.
    /// </summary>
    BallScript GetClosestBall (float _range) {
        BallScript sph = null;
        float range = _range;

        if (BallManager.instance != null && BallManager.instance.allBalls != null && BallManager.instance.allBalls.Count > 0) {
            int ballsCount = BallManager.instance.allBalls.Count;

            for (int i = 0; i < ballsCount; i++) {
                BallScript bal = BallManager.instance.allBalls[i];

                float dist = Vector3.Distance(myTransform.position, bal.myTransform.position);

                if (dist < range) {
                    range = dist;
                    sph = bal;
                }
            }
        }

        return sph;
    }

    /// <summary>
    /// Same nearest-within-range scan over GrabbableManager's list; the result feeds chasing and
    /// grabbing in Update.
    /// </summary>
    GrabbableScript GetClosestGrabbable(float _range) {
        GrabbableScript closest = null;
        float range = _range;

        if (GrabbableManager.instance != null && GrabbableManager.instance.allGrabbables != null && GrabbableManager.instance.allGrabbables.Count > 0) {
            int grabbablesCount = GrabbableManager.instance.allGrabbables.Count;

            for (int i = 0; i < grabbablesCount; i++) {
                GrabbableScript grabbable = GrabbableManager.instance.allGrabbables[i];

                float dist = Vector3.Distance(myTransform.position, grabbable.myTransform.position);

                if (dist < range) {
                    range = dist;
                    closest = grabbable;
                }
            }
        }

        return closest;
    }

    /// <summary>
    /// Scans only DogManager.frontDogSpheres for the nearest dog within _range, skipping null
    /// entries and this sphere itself.
    /// </summary>
    DogSphere GetClosestDog (float _range) {
        DogSphere sph = null;
        float range = _range;

        if (DogManager.instance != null && DogManager.instance.frontDogSpheres != null && DogManager.instance.frontDogSpheres.Count > 0) {
            int dogSpheresCount = DogManager.instance.frontDogSpheres.Count;

            for (int i = 0; i < dogSpheresCount; i++) {
                DogSphere dog = DogManager.instance.frontDogSpheres[i];

                if (dog != null && dog.myTransform != null && myTransform != null) {
                    float dist = Vector3.Distance(myTransform.position, dog.myTransform.position);

                    if (dist < range && dog != this) {
                        range = dist;
                        sph = dog;
                    }
                }
            }
        }

        return sph;
    }

    /// <summary>
    /// Adds without a duplicate check; Update only calls this when the follower has no leader yet,
    /// which keeps each dog in at most one list.
    /// </summary>
    public void GetFollower (DogSphere _sphere) {
        myFollowers.Add(_sphere);
    }

    /// <summary>
    /// Removes one occurrence and does nothing when the sphere is not in the list.
    /// </summary>
    public void LoseFollower(DogSphere _sphere) {
        myFollowers.Remove(_sphere);
    }

    /// <summary>
    /// Plain assignment with no side effects; callers reset any counters the new state needs.
    /// </summary>
    public void SetAIState (AIState _value) {
        curAIState = _value;
    }

    /// <summary>
    /// Plain assignment; callers such as GetKnocked set knockedCounter themselves.
    /// </summary>
    public void SetPhysicsState(PhysicsState _value) {
        curPhysicsState = _value;
    }
    
    /// <summary>
    /// A contact with a layer-10 Rigidbody nudges it away and upward with an impulse of 2.5 times
    /// the step time and plays a sound on its BallScript source. A contact with a layer-11
    /// DogSphere while dashing knocks that dog over unless it is already knocked.
    /// </summary>
    void OnCollisionEnter (Collision _col) {
        if (_col != null) {
            Transform otherT = _col.transform;
            GameObject otherO = _col.gameObject;

            if (otherO.layer == 10) {
                Rigidbody otherRB = otherO.GetComponent<Rigidbody>();
                if (otherRB != null) {
                    Vector3 myPos = myTransform.position;

                    Vector3 dir = (otherT.position - myPos).normalized;
                    dir += Vector3.up * 1.5f;

                    float spdMul = 2.5f * Time.deltaTime;
                    // The direction is the unit vector to the other body plus 1.5 up, so the nudge
                    // is mostly upward; at a 0.02 step its scale is 0.05.
                    otherRB.AddForce(dir * spdMul, ForceMode.Impulse);

                    AudioManager.instance.PlaySound(otherO.GetComponent<BallScript>().myMainAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.ballClips0), 0.2f, 0.4f, 0.5f, 0.525f);
                }
            }

            if (otherO.layer == 11) {
                Rigidbody otherRB = otherO.GetComponent<Rigidbody>();
                if (otherRB != null) {
                    if (curPhysicsState == PhysicsState.Dash && otherO.GetComponent<DogSphere>() != null) {
                        DogSphere otherDog = otherO.GetComponent<DogSphere>();
                        // Skipping dogs already in Knocked stops one dash from restarting their
                        // recovery timer.
                        if (otherDog != null && otherDog.curPhysicsState != PhysicsState.Knocked) {
                            otherDog.GetKnocked();

                            if (playerControlled) {
                                AchievementHelper.UnlockAchievement("ACHIEVEMENT_KNOCK");
                            }
                        }
                    }
                }
            }
        }
    }
}
