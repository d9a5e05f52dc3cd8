/*
 * Drives a dog's head as a physics body that follows a point computed from its body sphere
 * (`DogSphere`), and draws the neck, ears and tongue as two-point line renderers. `Start` looks up
 * fixed child objects, builds the line renderers and picks a bark voice. `FixedUpdate` moves a
 * hidden target transform and pulls the rigidbody toward it with a damped spring force, while also
 * turning the face. A coroutine updates the ears and tongue after each fixed step, and `Update`
 * swaps the mouth and eye meshes from the sphere's state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DogHead : MonoBehaviour
{
    [HideInInspector]
    public Transform myFace;
    [HideInInspector]
    public Transform myMouth;
    [HideInInspector]
    public GameObject mouthNormalObject;
    [HideInInspector]
    public GameObject mouthOpenObject;
    [HideInInspector]
    public MeshRenderer myMeshRenderer;
    [HideInInspector]
    public MeshRenderer muzzleMeshRenderer;
    [HideInInspector]
    public GameObject eyesNormalObject;
    [HideInInspector]
    public GameObject eyesKnockedObject;

    [HideInInspector]
    public Transform headTargetTransform;

    /// <summary>
    /// Spring and damping gains used in `FixedUpdate`: `force` scales the local offset to the
    /// target, and `drag` scales the local velocity that is subtracted.
    /// </summary>
    public float drag;
    public float force;

    private Vector3 localDst;
    private Vector3 localVel;

    /// <summary>
    /// Bark recoil offset in the body's right/up/forward axes; `Bark` sets the target and
    /// `FixedUpdate` eases the current value toward it while decaying the target back to zero.
    /// </summary>
    [HideInInspector]
    public Vector3 barkOffTarget;
    [HideInInspector]
    public Vector3 barkOffCur;

    public bool grabbing;
    public GrabbableScript grabbableGrabbed;

    private Vector3 ballGrabDirTarget;
    private Vector3 ballGrabDirCur;

    [HideInInspector]
    public Transform myTransform;
    [HideInInspector]
    public Rigidbody myRigidbody;

    [Header("target sphere")]
    public DogSphere targetSphere;
    /// <summary>
    /// Read in `Start` for the neck start width and in `UpdateEars` for ear placement, so it must
    /// be assigned before `Start` runs.
    /// </summary>
    [HideInInspector]
    public float myRadius;

    [HideInInspector]
    public float earLength;
    [HideInInspector]
    public float earWidth;
    [HideInInspector]
    public float earHang;

    [HideInInspector]
    public float tongueLength;
    [HideInInspector]
    public float tongueWidth;

    [HideInInspector]
    public float neckHeightFac;
    [HideInInspector]
    public float massFactor;
   
    [HideInInspector]
    public Vector3[] neckPoints;

    [HideInInspector]
    public LineRenderer neckLine;
    
    [HideInInspector]
    public List<LineRenderer> earLines;
    [HideInInspector]
    public List<Vector3> earStartPoints;
    [HideInInspector]
    public List<Vector3> earEndTargetPoints;
    [HideInInspector]
    public List<Vector3> earEndCurPoints;
    [HideInInspector]
    public List<Vector3> earEndAdd;
    [HideInInspector]
    public List<Vector3[]> earPoints;
    [HideInInspector]
    public bool hasTongue;
    [HideInInspector]
    public LineRenderer tongueLine;
    [HideInInspector]
    public Vector3 tonguePointStart;
    [HideInInspector]
    public Vector3 tonguePointEndTarget;
    [HideInInspector]
    public Vector3 tonguePointEndCur;
    [HideInInspector]
    public Vector3 tonguePointEndAdd;
    [HideInInspector]
    public Vector3[] tonguePoints;

    [Header("materials")]
    public Material headMat;
    public Material earMat;
    public Material tongueMat;

    [HideInInspector]
    public Color earColStart;
    [HideInInspector]
    public Color earColEnd;
    [HideInInspector]
    public Color tongueColStart;
    [HideInInspector]
    public Color tongueColEnd;

    [HideInInspector]
    public AudioSource myBarkAudioSource;
    [HideInInspector]
    public Transform myBarkSourceTransform;
    [HideInInspector]
    public AudioClip[] myBarkClips;
    /// <summary>
    /// Per-dog pitch centre chosen once in `Start`; both bark methods build their pitch range
    /// around it.
    /// </summary>
    float myBarkPitchBase;

    /// <summary>
    /// Cached so the coroutine yields the same instance every fixed step instead of allocating a
    /// new one.
    /// </summary>
    WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

    void Start()
    {
        myTransform = this.transform;
        myRigidbody = this.GetComponent<Rigidbody>();
        myMeshRenderer = myTransform.GetComponent<MeshRenderer>();
        myMeshRenderer.material = headMat;

        // The head prefab must have children named
        // face/mouth/mouthNormal/mouthOpen/muzzle/eyes/eyesNormal/eyesKnocked; `Find` returns null
        // for a missing name and the following dereference throws.
        myFace = myTransform.Find("face");
        myMouth = myFace.Find("mouth");
        mouthNormalObject = myMouth.Find("mouthNormal").gameObject;
        mouthOpenObject = myMouth.Find("mouthOpen").gameObject;
        muzzleMeshRenderer = myFace.Find("muzzle").GetComponent<MeshRenderer>();
        muzzleMeshRenderer.material = headMat;

        Transform eyesTransform = myFace.Find("eyes");
        eyesNormalObject = eyesTransform.Find("eyesNormal").gameObject;
        eyesKnockedObject = eyesTransform.Find("eyesKnocked").gameObject;

        // The neck line is only built when a body sphere is set; `Update` only calls `UpdateNeck`
        // under the same check, so `neckPoints` and `neckLine` are never used while null.
        if (targetSphere != null)
        {
            GameObject neckLineO = new GameObject("neckLineO");
            LineRenderer neckLR = neckLineO.AddComponent<LineRenderer>();
            neckLR.positionCount = 2;
            // The neck tapers from the head's diameter to the body sphere's diameter.
            neckLR.startWidth = myRadius * 2f;
            neckLR.endWidth = targetSphere.myRadius * 2f;
            neckLR.material = headMat;
            neckLR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            neckLR.receiveShadows = false;
            neckLine = neckLR;
            neckPoints = new Vector3[2];
        }

        // This transform holds the point the head is pulled toward; it is a separate root object
        // so moving it does not move the head.
        GameObject headTargetTransformGO = new GameObject("headTargetO");
        headTargetTransform = headTargetTransformGO.transform;

        int earIndex;

        earLines = new List<LineRenderer>();
        earStartPoints = new List<Vector3>();
        earEndTargetPoints = new List<Vector3>();
        earEndCurPoints = new List<Vector3>();
        earEndAdd = new List<Vector3>();
        earPoints = new List<Vector3[]>();

        // Exactly two ears are created; the parallel lists all get one entry per ear, and
        // `UpdateEars` indexes them with the same index.
        for(earIndex = 0; earIndex<2; ++earIndex)
        {
            earStartPoints.Add(Vector3.zero);
            earEndTargetPoints.Add(Vector3.zero);
            earEndCurPoints.Add(Vector3.zero);
            earEndAdd.Add(Vector3.zero);
            earPoints.Add(new Vector3[2]);

            GameObject earO = new GameObject("earO" + earIndex.ToString());
            LineRenderer earLR = earO.AddComponent<LineRenderer>();
            float earWidthStart = earWidth;
            earLR.startWidth = earWidthStart;
            // Each ear ends 25% wider than it starts, so it flares toward the tip.
            earLR.endWidth = earWidthStart * 1.25f;
            earLR.material = earMat;
            earLR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            earLR.receiveShadows = false;
            earLR.startColor = earColStart;
            earLR.endColor = earColEnd;
            earLR.positionCount = 2;
            earLR.numCapVertices = 6;
            earLines.Add(earLR);
        }

        if (hasTongue)
        {
            tonguePoints = new Vector3[2];
            GameObject tongueO = new GameObject("tongueO");
            LineRenderer tongueLR = tongueO.AddComponent<LineRenderer>();
            tongueLR.positionCount = 2;
            tongueLR.numCapVertices = 6;
            tongueLR.material = tongueMat;
            tongueLR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            tongueLR.receiveShadows = false;
            tongueLR.startWidth = tongueWidth;
            tongueLR.endWidth = tongueWidth;
            tongueLR.startColor = tongueColStart;
            tongueLR.endColor = tongueColEnd;
            tongueLine = tongueLR;
        }

        // Rounding a value in [0, 3] gives 0 to 3, so all four clip sets can be chosen; 0 and 3
        // only cover half-width ranges (below 0.5 and 2.5 or above), so they come up less often
        // than 1 and 2.
        int barkSeed = Mathf.RoundToInt(UnityEngine.Random.Range(0f, 3f));

        switch(barkSeed)
        {
            case 0: myBarkClips = AudioManager.instance.barkClips0;  break;
            case 1: myBarkClips = AudioManager.instance.barkClips1; break;
            case 2: myBarkClips = AudioManager.instance.barkClips2; break;
            case 3: myBarkClips = AudioManager.instance.barkClips3; break;
        }

        // Example: a base of 0.9 gives `Bark` a pitch range of 0.725 to 1.075.
        myBarkPitchBase = UnityEngine.Random.Range(0.7f, 1.1f);

        // The bark audio source is a separate spawned object; `Update` moves it to the head every
        // frame.
        GameObject bSourceGO = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.audioSource2D0[0], Vector3.zero, Quaternion.identity);
        myBarkSourceTransform = bSourceGO.transform;

        if(bSourceGO.GetComponent<AudioSource>() != null)
        {
            myBarkAudioSource = bSourceGO.GetComponent<AudioSource>();
        }

        StartCoroutine(LateFixedUpdate());
        }


    /// <summary>
    /// Same voice as `Bark` but shifted 0.5 lower; with base 0.9 the range 0.725–1.075 becomes
    /// 0.225–0.575, and clamping keeps both ends within 0.1 to 1.
    /// </summary>
    public void SoftBark()
    {
        float pitchDif = 0.175f;
        float pitchMin = myBarkPitchBase - pitchDif;
        float pitchMax = myBarkPitchBase + pitchDif;
        float pitchOffset = 0.5f;

        pitchMin -= pitchOffset;
        pitchMax -= pitchOffset;

        pitchMin = Mathf.Clamp(pitchMin, 0.1f, 1f);
        pitchMax = Mathf.Clamp(pitchMax, 0.1f, 1f);

        // The final two arguments are far smaller than the 0.5–0.525 that `Bark` passes.
        AudioManager.instance.PlaySound(myBarkAudioSource, BasicFunctions.PickRandomAudioClipFromArray(myBarkClips), pitchMin, pitchMax, 0.005f, 0.0075f);
    }

    public void Bark()
    {
        if(targetSphere != null)
        {
            // Resets the body sphere's bark counter each time the dog barks.
            targetSphere.barkCounter = 0;
        }

        barkOffTarget.x = UnityEngine.Random.Range(-0.175f, 0.175f);
        barkOffTarget.y = UnityEngine.Random.Range(0.15f, 0.25f);
        barkOffTarget.z = UnityEngine.Random.Range(0.25f, 0.325f);

        // After scaling, x lies within ±0.306, y within 0.2625–0.4375 and z within 0.4375–0.56875,
        // so every bark kicks the head up and forward by a random amount.
        barkOffTarget *= 1.75f;

        PrefabManager.instance.SpawnPrefab(PrefabManager.instance.dustParticles0[4], myTransform.position, Quaternion.LookRotation(myFace.forward));

        float pitchDif = 0.175f;
        float pitchMin = myBarkPitchBase - pitchDif;
        float pitchMax = myBarkPitchBase + pitchDif;

        AudioManager.instance.PlaySound(myBarkAudioSource, BasicFunctions.PickRandomAudioClipFromArray(myBarkClips), pitchMin, pitchMax, 0.5f, 0.525f);

        // Each frog whose distance from the mouth is 8 units or less is scared; farther frogs are
        // left alone.
        if(FrogManager.instance != null && FrogManager.instance.allFrogScripts != null && FrogManager.instance.allFrogScripts.Count > 0)
        {
            int frogCount = FrogManager.instance.allFrogScripts.Count;

            for(int i = 0; i<frogCount; ++i)
            {
                FrogScript frogScript = FrogManager.instance.allFrogScripts[i];

                float dist = Vector3.Distance(myMouth.position, frogScript.myTransform.position);

                float distMax = 8f;

                if(dist <= distMax)
                {
                    frogScript.Scare();
                }
            }
        }
    }

    void Update()
    {
        if (targetSphere != null)
        {
            UpdateNeck();
            UpdateMouth();
            UpdateEyes();
        }

        if(myBarkSourceTransform != null)
        {
            myBarkSourceTransform.position = myTransform.position;
        }
    }

    void FixedUpdate()
    {
        if(targetSphere != null)
        {
            // The head target starts at the body's visual centre and gets offsets added in the
            // body's local axes.
            Vector3 faceHeadsPos = targetSphere.myVisuals.position;

            if(targetSphere.moving)
            {
                // Cos and sin of the same phase move the target around a circle of radius 0.05 in
                // the forward/up plane while the body moves.
                float movBobbleFrequency= Time.time * 20f;
                float movBobbleAmplitude = 0.05f;
                faceHeadsPos += targetSphere.myTransform.forward * -(Mathf.Cos(movBobbleFrequency) * movBobbleAmplitude);
                faceHeadsPos += targetSphere.myTransform.up * (Mathf.Sin(movBobbleFrequency) * movBobbleAmplitude);
            }

            //runFac
            faceHeadsPos += targetSphere.myTransform.forward * (targetSphere.runFacCur * 0.25f);

            //basic position height over body
            faceHeadsPos += targetSphere.myTransform.up * (targetSphere.myRadius * 1.75f);
            faceHeadsPos += targetSphere.myTransform.forward * ((targetSphere.myRadius * 1f));

            // Per-dog extra neck height, added on top of the fixed 1.75-radius rise and 1-radius
            // lean.
            faceHeadsPos += targetSphere.myTransform.up * neckHeightFac;

            //bark kick
            barkOffCur = Vector3.Lerp(barkOffCur, barkOffTarget, 20f * Time.deltaTime);
            barkOffTarget = Vector3.Lerp(barkOffTarget, Vector3.zero, 10f * Time.deltaTime);

            faceHeadsPos += targetSphere.myTransform.right * barkOffCur.x;
            faceHeadsPos += targetSphere.myTransform.up * barkOffCur.y;
            faceHeadsPos += targetSphere.myTransform.forward * barkOffCur.z;

            //ball grab
            if(targetSphere.myDogHead.grabbing && !targetSphere.myDogHead.grabbableGrabbed.fullyGrabbed)
            {
                Vector3 pos0 = faceHeadsPos;
                Vector3 pos1 = targetSphere.myDogHead.grabbableGrabbed.myTransform.position;
                Vector3 difDirNormed = (pos1 - pos0).normalized;
                float ballDirStr = 0.25f;
                ballGrabDirTarget += (difDirNormed * ballDirStr);

                faceHeadsPos = pos1;

                float ballGrabDist = Vector3.Distance(myFace.position, pos1);

                // If the item is more than 0.325 above the face, both the front and back spheres
                // jump along the direction to it with a small upward bias.
                if (pos1.y > (myFace.position.y + 0.325f))
                {
                    Vector3 jumpDir = difDirNormed * 0.675f;
                    jumpDir += Vector3.up * 0.125f;
                    targetSphere.InitJump(1f, jumpDir, true);

                    if(targetSphere.myBackSphere != null)
                    {
                        targetSphere.myBackSphere.InitJump(1f, jumpDir, true);
                    }
                }

                // Within 0.5 of the face the item is marked fully grabbed, which ends this
                // reaching branch on later steps.
                if (ballGrabDist <= 0.5f)
                {
                    targetSphere.myDogHead.grabbableGrabbed.SetFullyGrabbed(true);
                }
            }
            else
            {
                // Outside a grab both the grab direction target and current value are zeroed at
                // once instead of easing back.
                ballGrabDirTarget = Vector3.zero;
                ballGrabDirCur = ballGrabDirTarget;
            }

            ballGrabDirCur = Vector3.Lerp(ballGrabDirCur, ballGrabDirTarget, 40f * Time.deltaTime);

            //dash kick
            if (targetSphere.curPhysicsState == DogSphere.PhysicsState.Dash)
            {
                faceHeadsPos = targetSphere.myVisuals.position;
                faceHeadsPos += targetSphere.myTransform.forward * 0.675f;
                Debug.DrawLine(targetSphere.myVisuals.position, faceHeadsPos, Color.black);
            }

            headTargetTransform.position = faceHeadsPos;

            //set position directly to position for jump to prevent misalignment with body
            if(targetSphere.curPhysicsState == DogSphere.PhysicsState.Jump || targetSphere.curPhysicsState == DogSphere.PhysicsState.Dash)
            {
                // During a jump or dash the head is placed directly at the target instead of
                // waiting for the spring.
                myTransform.position = headTargetTransform.position;
            }

            // The spring works in the head's local space: the offset to the target times `force`,
            // minus local velocity times `drag`, so a larger `drag` settles with less overshoot.
            localDst = myTransform.InverseTransformDirection(headTargetTransform.position - myTransform.position);
            myRigidbody.AddRelativeForce(localDst * force);

            //damping
            localVel = myTransform.InverseTransformDirection(myRigidbody.velocity);
            myRigidbody.AddRelativeForce(-localVel * drag);

            // Base face rotation is the body's rotation tilted 10 degrees about its x axis.
            Quaternion faceHeadTargetRot = targetSphere.myTransform.rotation * Quaternion.Euler(10f, 0f, 0f);

            // While knocked, none of the state-based tilts below apply and the face only eases
            // toward the base tilt.
            if(targetSphere.curPhysicsState != DogSphere.PhysicsState.Knocked)
            {
                if (targetSphere.mouthOpen)
                {
                    faceHeadTargetRot *= Quaternion.Euler(-20f, 0f, 0f);
                }

                if (!targetSphere.myDogHead.grabbing && targetSphere.closestGrabbable != null)
                {
                    Vector3 myPos = myFace.position;

                    // Facing the nearest grabbable replaces the rotation built so far, including
                    // the mouth-open tilt; the tilts below are still applied on top.
                    faceHeadTargetRot = Quaternion.LookRotation((targetSphere.closestGrabbable.myTransform.position - myPos).normalized);
                }

                if (grabbableGrabbed != null)
                {
                    faceHeadTargetRot *= Quaternion.Euler(-40f, 0f, 0f);
                }

                if(targetSphere.curPhysicsState == DogSphere.PhysicsState.Dash)
                {
                    faceHeadTargetRot *= Quaternion.Euler(70f, 0f, 0f);
                }

                if (targetSphere.inWater)
                {
                    faceHeadTargetRot *= Quaternion.Euler(-40f, 0f, 0f);
                }
            }            

            float rotFac = 6.25f;

            // The face eases toward the target rotation rather than snapping, at a fraction of
            // 6.25 times the step time per step.
            myFace.rotation = Quaternion.Lerp(myFace.rotation, faceHeadTargetRot, rotFac * Time.deltaTime);
        }
    }

    /// <summary>
    /// Runs after each fixed update step, so ears and tongue are placed from head and face
    /// positions already set in that step.
    /// </summary>
    IEnumerator LateFixedUpdate()
    {
        while(true)
        {
            yield return waitForFixedUpdate;
            UpdateEars();

            if (hasTongue)
            {
                UpdateTongue();
            }
        }
    }

    void UpdateNeck()
    {
        // Neck runs from the head to the body's visuals, refreshed every frame.
        neckPoints[0] = myTransform.position;
        neckPoints[1] = targetSphere.myVisuals.position;
        neckLine.SetPositions(neckPoints);
    }

    void UpdateEars()
    {
        int earIndex;
        int earCount = earLines.Count;

        for(earIndex = 0; earIndex<earCount; ++earIndex)
        {
            Vector3 earStartTargetPos = Vector3.zero;
            Vector3 earEndTargetPos = Vector3.zero;

            // Ear 0 sits on the face's right side (+1) and ear 1 is mirrored to the left (-1).
            float pFac = earIndex == 0 ? 1f : -1f;

            //set start
            earStartTargetPos = myTransform.position;
            // Each ear root sits 0.825 radii out to the side, slightly up and back from the head's
            // centre.
            earStartTargetPos += myFace.right * (myRadius * 0.825f * pFac);
            earStartTargetPos += myFace.up * 0.0325f;
            earStartTargetPos += myFace.forward * -0.0325f;
            earStartPoints[earIndex] = earStartTargetPos;

            //set end target
            earEndTargetPos = earStartPoints[earIndex];
            // The rest position of the tip is the ear length plus 0.075 further out, lowered by
            // `earHang`.
            earEndTargetPos += myFace.right * (earLength * pFac);
            earEndTargetPos += myFace.right * (0.075f * pFac);
            earEndTargetPos += myFace.up * -earHang;
            earEndTargetPoints[earIndex] = earEndTargetPos;

            //spring adding to cur
            earEndAdd[earIndex] = BasicFunctions.SpringVector(earEndAdd[earIndex], earEndCurPoints[earIndex], earEndTargetPoints[earIndex], 0.01f, 0.875f, 0.5f, 0.9f);
            earEndCurPoints[earIndex] += earEndAdd[earIndex];

            // During a jump or dash the tip is also pulled hard toward its rest position so the
            // ears keep up with the fast head motion.
            if(targetSphere != null && (targetSphere.curPhysicsState == DogSphere.PhysicsState.Jump || targetSphere.curPhysicsState == DogSphere.PhysicsState.Dash))
            {
                earEndCurPoints[earIndex] = Vector3.Lerp(earEndCurPoints[earIndex], earEndTargetPoints[earIndex], 20f * Time.deltaTime);
            }

            //move line end pos
            earPoints[earIndex][0] = earStartPoints[earIndex];
            earPoints[earIndex][1] = earEndCurPoints[earIndex];

            earLines[earIndex].SetPositions(earPoints[earIndex]);
        }
    }

    void UpdateTongue()
    {
        Vector3 tongueStartTargetPos = Vector3.zero;
        Vector3 tongueEndTargetPos = Vector3.zero;

        tongueStartTargetPos = myMouth.position;
        tongueStartTargetPos += myFace.forward * 0.05f;
        tongueStartTargetPos += myFace.right * 0.05f;

        // `tonguePoints[0]` still holds the previous step's tongue root (zero on the first call),
        // so the end target is measured from where the root was last step.
        tongueEndTargetPos = tonguePoints[0];

        // While grabbing no offset is added, so the tongue tip is pulled back to the root.
        if(targetSphere == null || !targetSphere.myDogHead.grabbing)
        {
            if (targetSphere == null || !targetSphere.mouthOpen)
            {
                // Closed mouth: the tongue hangs forward and down by its length; open mouth: it
                // sticks straight forward at twice its length.
                tongueEndTargetPos += myFace.forward * (tongueLength);
                tongueEndTargetPos += myFace.up * -(tongueLength);
            }
            else
            {
                tongueEndTargetPos += myFace.forward * (tongueLength * 2f);
            }
        }

        tonguePointEndTarget = tongueEndTargetPos;
        // Same spring as the ears with a lower second gain, so the tongue tip lags behind the
        // mouth.
        tonguePointEndAdd = BasicFunctions.SpringVector(tonguePointEndAdd, tonguePointEndCur, tonguePointEndTarget, 0.01f, 0.75f, 0.5f, 0.9f);
        tonguePointEndCur += tonguePointEndAdd;

        tonguePoints[0] = tongueStartTargetPos;
        tonguePoints[1] = tonguePointEndCur;
        tongueLine.SetPositions(tonguePoints);
    }

    void UpdateMouth()
    {
        bool mouthOpenBool = targetSphere.mouthOpen;

        // Exactly one of the two mouth meshes is shown at a time.
        mouthNormalObject.SetActive(!mouthOpenBool);
        mouthOpenObject.SetActive(mouthOpenBool);
    }

    void UpdateEyes()
    {
        // Knocked-out eyes are shown only in the Knocked physics state.
        bool knockedBool = targetSphere.curPhysicsState == DogSphere.PhysicsState.Knocked;

        eyesNormalObject.SetActive(!knockedBool);
        eyesKnockedObject.SetActive(knockedBool);
    }

    private void OnCollisionEnter(Collision _col)
    {
        if(_col != null)
        {
            Transform otherTransform = _col.transform;
            GameObject otherGO = _col.gameObject;

            // Only objects on layer 10 that have a rigidbody are pushed.
            if (otherGO.layer == 10)
            {
                if(otherGO.GetComponent<Rigidbody>() != null)
                {
                    Rigidbody otherRigidbody = otherGO.GetComponent<Rigidbody>();

                    if (otherRigidbody != null)
                    {
                        Vector3 myPos = myTransform.position;
                        Vector3 difDirNorm = (otherTransform.position - myPos).normalized;

                        // The unit direction away from the head gets 1.5 added upward, so the push
                        // is mostly a pop upward.
                        difDirNorm += Vector3.up * 1.5f;

                        // Inside a physics callback deltaTime is the fixed step; with a step of
                        // 0.02 this gives an impulse scale of 0.05.
                        float strMult = 2.5f * Time.deltaTime;

                        otherRigidbody.AddForce(difDirNorm * strMult, ForceMode.Impulse);

                        // The hit sound plays through the BallScript audio source on the object
                        // that was hit.
                        AudioManager.instance.PlaySound(otherGO.GetComponent<BallScript>().myMainAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.ballClips0), 0.2f, 0.4f, 0.5f, 0.525f);
                    }
                }
            }
        }
    }
}
