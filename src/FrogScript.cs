/*
 * Drives one frog's behaviour and its drawn body. Start finds the child transforms, builds the
 * leg, arm and tongue line renderers, keeps the rigidbody kinematic while the frog sits, and
 * starts a coroutine that runs after each physics step. Update, FixedUpdate and that coroutine all
 * branch on curFrogAIState: Sit pins the frog to a flower until a dog sphere comes near, Flee
 * repeats jump, land and wait cycles under physics, and Grabbed holds it at a DogHead's mouth.
 * Scare, Grab and Release switch between these states, and the landed and curFrogVisualState flags
 * they set shape the limb and head animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrogScript : MonoBehaviour {

	//Variables
	[HideInInspector]
	public Transform myTransform;
	[HideInInspector]
	public Rigidbody myRigidbody;
	[HideInInspector]
	public SphereCollider myCollider;
	[HideInInspector]
	public Vector3 jumpDirCur;
	[HideInInspector]
	public bool landed;
	[HideInInspector]
	public bool inWater;
	int canLandDur;
	int canLandCounter;
	int waitForJumpDurMin;
	int waitForJumpDurMax;
	int waitForJumpDur;
	int waitForJumpCounter;
	[HideInInspector]
	public bool canBeGrabbed;
	[HideInInspector]
	public DogHead grabbedBy;
	[HideInInspector]
	public int canBeGrabbedDur;
	[HideInInspector]
	public int canBeGrabbedCounter;
	[HideInInspector]
	public bool fullyGrabbed;
		public enum FrogAIState {
			Sit,
			Flee,
			Grabbed
		};
		public FrogAIState curFrogAIState;
		public enum FrogVisualState {
			Sit,
			Jump,
			Grabbed
		};
		public FrogVisualState curFrogVisualState;
	public FlowerScript flowerSit;
	[HideInInspector]
	public Transform sitTransform;
	[HideInInspector]
	public Transform myVisuals;
	[HideInInspector]
	public Vector3 visualsOffTarget;
	[HideInInspector]
	public Vector3 visualsOffCur;
	[HideInInspector]
	public Transform myHead;
	Vector3 headTarget;
	Vector3 headCur;
	Vector3 headAdd;
	[HideInInspector]
	public Transform myFace;
	[HideInInspector]
	public Transform myMouth;
	[HideInInspector]
	public List<Vector3[]> legPointsTarget;
	[HideInInspector]
	public List<Vector3[]> legPointsCur;
	[HideInInspector]
	public List<LineRenderer> myLegs;
	[HideInInspector]
	public List<Vector3[]> armPointsTarget;
	[HideInInspector]
	public List<Vector3[]> armPointsCur;
	[HideInInspector]
	public List<LineRenderer> myArms;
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
	public Vector3 [] tonguePoints;
	[Header("layerMasks")]
	public LayerMask groundLayerMask;
	public LayerMask waterLayerMask;
	[Header("materials")]
	public Material limbMat;
	public Material tongueMat;
	public Color tongueColStart;
	public Color tongueColEnd;
	AudioSource myAudioSource;
	Transform myAudioSourceTransform;

	//Functions
	void Start () {
		myTransform = transform;
		myRigidbody = GetComponent<Rigidbody> ();
		myCollider = GetComponent<SphereCollider> ();
		// Each lookup searches the child found on the line before, so a missing child breaks every
		// later lookup.
		myVisuals = myTransform.Find ("visuals");
		myHead = myVisuals.Find ("head");
		myFace = myHead.Find ("face");
		myMouth = myFace.Find ("mouth");
		//Set Start Stats
		curFrogAIState = FrogAIState.Sit;
		curFrogVisualState = FrogVisualState.Sit;
		SitOnFlower (flowerSit);
		// A sitting frog counts as landed, so a scare hops it off its flower.
		landed = true;
		canLandDur = 4;
		canLandCounter = canLandDur;
		inWater = false;
		waitForJumpDurMin = 10;
		waitForJumpDurMax = 16;
		// Both bounds are ints, so the integer overload of Random.Range is used, its upper bound
		// is exclusive, and the wait is 10 to 15 Update frames.
		waitForJumpDur = Mathf.RoundToInt (Random.Range (waitForJumpDurMin, waitForJumpDurMax));
		waitForJumpCounter = 0;
		grabbedBy = null;
		canBeGrabbedDur = 30;
		canBeGrabbedCounter = 0;
		//Leg Setup
		myLegs = new List<LineRenderer>();
		legPointsTarget = new List<Vector3[]>();
		legPointsCur = new List<Vector3[]>();
		for(int i = 0; i < 2; i++){
			//legPoints Setup
			legPointsTarget.Add(new Vector3[2]);
			legPointsCur.Add(new Vector3[2]);
			//LineRenderer Setup
			GameObject goLine = new GameObject("legO" + i);
			LineRenderer myLeg = goLine.AddComponent<LineRenderer>();
			float limbWidth = 0.175f;
			myLeg.startWidth = limbWidth;
			myLeg.endWidth = limbWidth * 1.175f;
			myLeg.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
			myLeg.receiveShadows = false;
			myLeg.material = limbMat;
			myLeg.positionCount = 2;
			myLeg.numCapVertices = 6;
			myLegs.Add(myLeg);
		}
		//Arm Setup
		myArms = new List<LineRenderer>();
		armPointsTarget = new List<Vector3[]>();
		armPointsCur = new List<Vector3[]>();
		for(int i = 0; i < 2; i++){
			//armPoints Setup
			armPointsTarget.Add(new Vector3[2]);
			armPointsCur.Add(new Vector3[2]);
			//LineRenderer Setup
			GameObject goLine = new GameObject("armO" + i);
			LineRenderer myArm = goLine.AddComponent<LineRenderer>();
			float limbWidth = 0.175f;
			myArm.startWidth = limbWidth;
			myArm.endWidth = limbWidth * 1.175f;
			myArm.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
			myArm.receiveShadows = false;
			myArm.material = limbMat;
			myArm.positionCount = 2;
			myArm.numCapVertices = 6;
			myArms.Add(myArm);
		}
		//Tongue Setup
		tonguePoints = new Vector3[2];
		GameObject goTongueLine = new GameObject("tongueO");
		LineRenderer myTongueLine = goTongueLine.AddComponent<LineRenderer>();
		myTongueLine.positionCount = 2;
		myTongueLine.numCapVertices = 6;
		myTongueLine.material = tongueMat;
		myTongueLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
		myTongueLine.receiveShadows = false;
		float tongueWidth = 0.0875f;
		myTongueLine.startWidth = tongueWidth;
		myTongueLine.endWidth = tongueWidth;
		myTongueLine.startColor = tongueColStart;
		myTongueLine.endColor = tongueColEnd;
		tongueLine = myTongueLine;
		//Start Functions
		DisablePhysics ();
		StartCoroutine (LateFixedUpdate());
		if(FrogManager.instance != null){
			FrogManager.instance.allFrogScripts.Add (this);
		}
		//Audio Source Setup
		GameObject goAS = PrefabManager.instance.SpawnPrefabAsGameObject(
			PrefabManager.instance.audioSource3D0[0],
			myTransform.position, Quaternion.identity);
		myAudioSourceTransform = goAS.transform;
		myAudioSource = goAS.GetComponent<AudioSource> ();
	}

	void Update () {
		//Update Stats
		if(canBeGrabbedCounter < canBeGrabbedDur){
			canBeGrabbedCounter++;
		}
		if(myAudioSource != null){
			myAudioSourceTransform.position = myTransform.position;
		}
		switch(curFrogAIState){
			
		case FrogAIState.Sit:
			// Each sphere within 3 units calls Scare again, but only the first call launches a
			// hop, because Jump does nothing once landed is false.
			for(int i = 0; i < DogManager.instance.frontDogSpheres.Count; i++){
				DogSphere d = DogManager.instance.frontDogSpheres [i];
				if(myTransform != null && d.myVisuals != null){
					float distToDogPart = Vector3.Distance (myTransform.position, d.myVisuals.position);
					float scareRange = 3f;
					if(distToDogPart <= scareRange){
						Scare ();
					}
				}
			}
			break;
		case FrogAIState.Flee:
			if(!landed){
				inWater = false;
				// Ground checks wait 4 frames after a jump, so the linecast cannot hit the surface
				// the frog just left.
				if(canLandCounter < canLandDur){
					canLandCounter++;
				}else {
					int layerMask = groundLayerMask;
					Vector3 targetUpPos = myTransform.position + Vector3.up * 1.0f;
					Vector3 targetDownPos = myTransform.position;
					// The probe runs from 1 unit above the body down to 0.675 of the visuals'
					// height below it, for example 0.27 below for a height of 0.4.
					targetDownPos += Vector3.up * -(myVisuals.localScale.y * 0.675f);
					RaycastHit hit;
					if (Physics.Linecast (targetUpPos, targetDownPos, 
						out hit, layerMask)) {
						curFrogVisualState = FrogVisualState.Sit;
						waitForJumpDur = Mathf.RoundToInt (Random.Range (waitForJumpDurMin, waitForJumpDurMax));
						waitForJumpCounter = 0;
						landed = true;
					}
				}
			}else {
				if (waitForJumpCounter < waitForJumpDur) {
					waitForJumpCounter++;
				} else {
					Jump ();
				}
				// The water probe uses the same segment as the ground probe, but runs only while
				// the frog is landed.
				int layerMask;
				Vector3 targetUpPos = myTransform.position + Vector3.up * 1.0f;
				Vector3 targetDownPos = myTransform.position;
				targetDownPos += Vector3.up * -(myVisuals.localScale.y * 0.675f);
				layerMask = waterLayerMask;
				if (Physics.Linecast (targetUpPos, targetDownPos, layerMask)) {
					inWater = true;
				}else {
					inWater = false;
				}
			}
			if (inWater) {
				// A frog in water has its visuals sunk by half their height.
				visualsOffTarget.y = -(myVisuals.localScale.y * 0.5f);
			}else {
				visualsOffTarget.y = 0f;
			}
			visualsOffCur = Vector3.Lerp (visualsOffCur, visualsOffTarget, 20f * Time.deltaTime);
			// The target is set again on the next frame, so this decay only softens the offset
			// between frames; visualsOffCur follows the target twice as fast.
			visualsOffTarget = Vector3.Lerp (visualsOffTarget, Vector3.zero, 10f * Time.deltaTime);
			myVisuals.localPosition = visualsOffCur;
			break;
		case FrogAIState.Grabbed:
			break;
		}
	}

	void FixedUpdate(){
		switch(curFrogAIState){
		case FrogAIState.Sit:
			if(sitTransform != null){
				// Sitting keeps the frog on the flower's visuals, raised along their up axis by
				// the same 0.675 height factor and turned to the flower's rotation.
				Vector3 tarPos = sitTransform.position;
				tarPos += sitTransform.up * (myVisuals.localScale.y * 0.675f);
				myTransform.position = tarPos;
				myTransform.rotation = sitTransform.rotation;
			}
			break;
		case FrogAIState.Flee:
			if(!landed){
				Vector3 sPos = myTransform.position;
				// The look point keeps the frog's own height, so the frog only turns about the
				// vertical axis toward where it is moving.
				Vector3 tPos = sPos + myRigidbody.velocity.normalized;
				tPos.y = sPos.y;
				Quaternion tRot = Quaternion.LookRotation ((tPos - sPos).normalized);
				myTransform.rotation = Quaternion.Lerp (myTransform.rotation, tRot, 10f * Time.deltaTime);
			}
			break;
		case FrogAIState.Grabbed:
			break;
		}
	}

	WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
	/// <summary>
	/// Yielding WaitForFixedUpdate resumes this loop after the physics step, so the grabbed pose
	/// and the limbs are placed after the rigidbody has moved.
	/// </summary>
	IEnumerator LateFixedUpdate(){
		while(true){
		yield return waitForFixedUpdate;
			if(curFrogAIState == FrogAIState.Grabbed){
				// The frog is placed in front of and below the dog's mouth, facing the way the
				// dog's face faces; before fullyGrabbed is set, it stays where it is.
				if(fullyGrabbed){
					if(grabbedBy != null){
						Vector3 tPos = grabbedBy.myMouth.position;
						tPos += grabbedBy.myFace.forward * 0.1875f;
						tPos += grabbedBy.myFace.up * -0.15f;
						myTransform.position = tPos;
						myTransform.rotation = Quaternion.LookRotation (grabbedBy.myFace.forward);
					}else {
						// A grab whose DogHead is gone turns into a release with a hop.
						Release(null, 1.0f);
					}
				}
			}
			//Visual
			UpdateHead();
			UpdateLegs();
			UpdateArms ();
			UpdateTongue ();
		}
	}

	void UpdateHead(){
		Vector3 tPos = myTransform.position;
		tPos += myTransform.up * 0.2f;
		tPos += myTransform.forward * 0.125f;
		headTarget = tPos;
		// headAdd is a spring velocity that is added into headCur, so the head lags behind the
		// body and settles while the frog sits.
		headAdd = BasicFunctions.SpringVector (headAdd, headCur, headTarget, 0.01f, 0.25f, 0.5f, 0.925f);
		headCur += headAdd;
		// In the air or while grabbed the spring is skipped and its velocity cleared, so the head
		// snaps to the body and starts at rest on the next landing.
		if(!landed || curFrogVisualState == FrogVisualState.Grabbed){
			headCur = headTarget;
			headAdd = Vector3.zero;
		}
		myHead.position = headCur;
		myHead.rotation = Quaternion.Lerp (myHead.rotation, myTransform.rotation, 10f * Time.deltaTime);
	}

	void UpdateLegs(){
		for (int i = 0; i < myLegs.Count; i++) {
			Vector3 targetUp = Vector3.zero;
			Vector3 targetDown = Vector3.zero;
			// Leg 0 uses dir 1 and leg 1 uses dir -1, which mirrors each sideways offset across
			// the body.
			float dir = i == 0 ? 1f : -1f;
			targetUp = myVisuals.position;
			targetUp += myVisuals.up * -0.125f;
			targetUp += myVisuals.right * (0.175f * dir);
			switch (curFrogVisualState) {
				case FrogVisualState.Sit:
				targetDown = targetUp;
				targetDown += myVisuals.right * (0.25f * dir);
				targetDown += myVisuals.forward * 0.325f;
					break;
			}
			if (curFrogVisualState == FrogVisualState.Jump) {
				targetDown = targetUp;
				targetDown += myVisuals.right * (0.125f * dir);
				targetDown += myVisuals.up * -0.2f;
				targetDown += myVisuals.forward * -0.225f;
				// Vertical speed shifts the foot, for example a fall at -5 moves it 0.075 down.
				targetDown += myVisuals.up * (myRigidbody.velocity.y * 0.015f);
			}
			if (curFrogVisualState == FrogVisualState.Grabbed) {
				targetDown = targetUp;
				targetDown += myVisuals.right * (0.125f * dir);
				targetDown += myVisuals.up * -0.075f;
				targetDown += myVisuals.forward * 0.075f;
				// A grabbed frog's feet circle with radius 0.0675 at 20 radians per second, and
				// the two sides move out of phase through dir.
				float pace = Time.time * 20f;
				float paceSwing = 0.0675f;
				float paceX = Mathf.Cos (pace) * paceSwing;
				float paceY = Mathf.Sin (pace) * (paceSwing * dir);
				targetDown += myVisuals.forward * paceX;
				targetDown += myVisuals.up * paceY;
			}
			legPointsTarget [i] [0] = targetUp;
			legPointsTarget [i] [1] = targetDown;
			float springiness = 10f;
			if (!landed) {
				springiness = 20f;
			}
			if (curFrogVisualState == FrogVisualState.Grabbed) {
				springiness = 40f;
			}
			// Only the foot end is smoothed; the hip end follows the body exactly.
			legPointsCur [i] [0] = legPointsTarget [i] [0];
			// Vector3.Lerp clamps its factor to 1, so with springiness 40 and a step of 0.03 the
			// factor 1.2 snaps the foot straight to its target.
			legPointsCur [i] [1] = Vector3.Lerp (legPointsCur [i] [1], legPointsTarget [i] [1], springiness * Time.deltaTime);
			myLegs [i].SetPositions (legPointsCur [i]);
		}
	}

	void UpdateArms(){
		for (int i = 0; i < myArms.Count; i++) {
			Vector3 targetUp = Vector3.zero;
			Vector3 targetDown = Vector3.zero;
			float dir = i == 0 ? 1f : -1f;
			targetUp = myVisuals.position;
			targetUp += myVisuals.up * 0.1375f;
			targetUp += myVisuals.right * (0.175f * dir);
			targetUp += myVisuals.forward * 0.175f;
			switch (curFrogVisualState) {
			case FrogVisualState.Sit:
				targetDown = targetUp;
				targetDown += myVisuals.right * (-0.025f * dir);
				targetDown += myVisuals.forward * 0.225f;
				targetDown += myVisuals.up * -0.25f;
				break;
			}
			if (curFrogVisualState == FrogVisualState.Jump) {
				targetDown = targetUp;
				targetDown += myVisuals.right * (0.125f * dir);
				targetDown += myVisuals.up * 0.175f;
				targetDown += myVisuals.forward * 0.175f;
				targetDown += myVisuals.up * (myRigidbody.velocity.y * 0.015f);
			}
			if (curFrogVisualState == FrogVisualState.Grabbed) {
				targetDown = targetUp;
				targetDown += myVisuals.right * (0.125f * dir);
				targetDown += myVisuals.up * 0.075f;
				targetDown += myVisuals.forward * 0.075f;
				float pace = Time.time * 20f;
				float paceSwing = 0.0675f;
				float paceX = Mathf.Cos (pace) * paceSwing;
				// The sine uses -dir here and dir for the legs, so each arm swings against the leg
				// on its side.
				float paceY = Mathf.Sin (pace) * (-paceSwing * dir);
				targetDown += myVisuals.forward * paceX;
				targetDown += myVisuals.up * paceY;
			}
			// In water the hands rise and spread out on top of the pose picked above.
			if(inWater){
				targetDown += myVisuals.up * 0.125f;
				targetDown += myVisuals.right * (0.15f * dir);
			}
			armPointsTarget [i] [0] = targetUp;
			armPointsTarget [i] [1] = targetDown;
			float springiness = 10f;
			if (!landed) {
				springiness = 20f;
			}
			if (curFrogVisualState == FrogVisualState.Grabbed) {
				springiness = 40f;
			}
			armPointsCur [i] [0] = armPointsTarget [i] [0];
			armPointsCur [i] [1] = Vector3.Lerp (armPointsCur [i] [1], armPointsTarget [i] [1], springiness * Time.deltaTime);
			myArms [i].SetPositions (armPointsCur [i]);
		}
	}

	void UpdateTongue(){
		Vector3 pointStart = Vector3.zero;
		Vector3 pointEndTarget = Vector3.zero;
		pointStart = myMouth.position;
		pointStart += myMouth.up * 0.05f;
		// tonguePoints[0] still holds the mouth point from the previous call (zero on the first
		// call), so the tongue tip springs toward where the mouth was one step ago, shifted 0.125
		// forward and down.
		pointEndTarget = tonguePoints [0];
		float addToSide = 0.125f;
		pointEndTarget += myFace.forward * addToSide;
		pointEndTarget += myFace.up * -addToSide;
		tonguePointEndTarget = pointEndTarget;
		tonguePointEndAdd = BasicFunctions.SpringVector (tonguePointEndAdd, tonguePointEndCur, tonguePointEndTarget, 0.01f, 0.75f, 0.5f, 0.90f);
		tonguePointEndCur += tonguePointEndAdd;
		tonguePoints [0] = pointStart;
		tonguePoints [1] = tonguePointEndCur;
		tongueLine.SetPositions (tonguePoints);
	}

	public void Jump(){
		// Only a landed frog can hop, so repeated calls while airborne do nothing.
		if(landed){
			Vector3 jumpDir = Vector3.up * Random.Range (2f, 2.125f);
			// Mathf.Sign returns 1 for zero, so each horizontal sign is 1 or -1 and never 0.
			float xDir = Mathf.Sign (Random.Range (-1f, 1f));
			float zDir = Mathf.Sign(Random.Range (-1f, 1f));
			float xyRandFac = 0.5f;
			// Each horizontal part lies between 0.1875 and 0.5 in size, while the upward part is 2
			// to 2.125.
			float xRand = Random.Range ((xyRandFac*0.375f), xyRandFac) * xDir;
			float zRand = Random.Range ((xyRandFac*0.375f), xyRandFac) * zDir;
			jumpDir += Vector3.right * xRand;
			jumpDir += Vector3.forward * zRand;
			//Dog Affection
			float jumpAwayDogDist = 8f;
			for(int i = 0; i < DogManager.instance.frontDogSpheres.Count; i++){
				DogSphere dS = DogManager.instance.frontDogSpheres [i];
				float distToDog = Vector3.Distance (myTransform.position, dS.myVisuals.position);
				if(distToDog <= jumpAwayDogDist){
					Vector3 sPos = myTransform.position;
					Vector3 tPos = dS.myVisuals.position;
					tPos.y = sPos.y;
					Vector3 jumpAwayDogDir = (tPos - sPos).normalized;
					jumpAwayDogDir.y = 0;
					// The frog is pushed away from the dog, then the vector is capped; for example
					// (0.3, 2.05, 0.3) with a dog along +x becomes (-0.95, 2.05, 0.3), about 2.28
					// long, and is scaled to about (-0.57, 1.24, 0.18).
					jumpDir -= (jumpAwayDogDir * 1.25f);
					// Each nearby dog pushes and caps again, so the hop vector is never longer
					// than 1.375 once any dog is within 8 units.
					jumpDir = Vector3.ClampMagnitude (jumpDir, 1.375f);
				}
			}
			// The impulse is 400 / 60 ≈ 6.7 at any frame rate, so a hop vector of length 1.375
			// gives an impulse of about 9.2.
			float jumpForce = Mathf.Lerp(400f, 400f, 0.5f) / 60f;
			myRigidbody.AddForce (jumpDir * jumpForce, ForceMode.Impulse);
			//Animation States
			landed = false;
			// Resetting the counter starts the 4-frame wait before the next ground check in
			// Update.
			canLandCounter = 0;
			curFrogVisualState = FrogVisualState.Jump;
			//Audio
			AudioManager.instance.PlaySound (myAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.frogClips0),
				0.5f, 0.9f, 0.525f, 0.550f);
		}
	}

	public void EnablePhysics(){
		if(myRigidbody != null){
			myRigidbody.isKinematic = false;
			// The body is made non-kinematic before continuous detection is chosen; Unity does not
			// support continuous detection on kinematic bodies and warns about it.
			myRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
			myRigidbody.useGravity = true;
		}
		if(myCollider != null){
			myCollider.enabled = true;
		}
	}

	public void DisablePhysics(){
		if(myRigidbody != null){
			// In reverse order to EnablePhysics, the mode goes back to Discrete before the body
			// becomes kinematic, for the same reason.
			myRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
			myRigidbody.isKinematic = true;
			myRigidbody.useGravity = false;
		}
		if(myCollider != null){
			myCollider.enabled = false;
		}
	}

	public void Grab(DogHead _by){
		// With physics off, only the coroutine's grab placement moves the frog.
		DisablePhysics ();
		curFrogAIState = FrogAIState.Grabbed;
		curFrogVisualState = FrogVisualState.Grabbed;
		grabbedBy = _by;
		// Resetting the counter restarts the 30-frame count in Update.
		canBeGrabbedCounter = 0;
		//Audio
		AudioManager.instance.PlaySound (myAudioSource, BasicFunctions.PickRandomAudioClipFromArray(AudioManager.instance.frogClips0),
			0.3f, 0.5f, 0.725f, 0.750f);
	}

	public void Release(DogHead _by, float _upFac){
		EnablePhysics ();
		grabbedBy = null;
		canBeGrabbedCounter = 0;
		curFrogAIState = FrogAIState.Flee;
		curFrogVisualState = FrogVisualState.Jump;
		// Jump launches only if landed is still true at this point; otherwise the frog just falls
		// under the physics it just got back.
		Jump ();
	}

	public void SitOnFlower(FlowerScript _flower){
		if (_flower != null) {
			// A null flower leaves sitTransform as it was; if it is still unset, the Sit branch of
			// FixedUpdate leaves the frog where it is.
			sitTransform = _flower.myVisuals;
		}
	}

	public void Scare(){
		// Because Start sets landed to true, the Jump call that follows launches the first hop.
		curFrogAIState = FrogAIState.Flee;
		EnablePhysics ();
		Jump ();
	}

}
