using UnityEngine;

/// <summary>
/// Follow camera that orbits the followed dog sphere, zooms out near the two sports fields and is
/// pushed off occluding walls.
/// </summary>
public class CameraScript : MonoBehaviour
{
    public float smooth = 4f;
    public float rotateAround = 70f;          //where is the camera
    private float cameraHeight = 55f;
    private float camRotateSpeed = 350f;

    [Header("offsets")]
    public Vector3 posOffset;
    public Vector3 rotOffset;
    public Vector3 posOffsetCin;
    public Vector3 rotOffsetCin;

    [Header("focus target")]
    public DogSphere dogSphereFollow;
    private Vector3 extraLookTarget;
    private Vector3 extraLookCur;

    private float angularRot;

    [HideInInspector]
    public Transform myTransform;

    [HideInInspector]
    public Camera myCam;

    public bool followPlayer;

    public LayerMask camCollideLayerMask;

    private bool hardSet;

    private bool zoomingVoetbal;
    private bool zoomingBasket;

    [Header("Camera Properties")]
    public float DistanceAway;		// how far away from player
    public float DistanceUp;			// how high should the camera be
    private float distanceUpBase;
    private float distanceAwayBase;

    private float distanceFacTarget;
    private float distanceFacCur;

    [Header("Layer(s) to include")]
    public LayerMask CamOcclusion;

    RaycastHit hit;

    private float cameraPan;

    Vector3 camPosition;
    Vector3 camMask;
    Vector3 followMask;

    void Awake()
    {
        myTransform = transform;

        hardSet = false;

        zoomingVoetbal = false;
        zoomingBasket = false;

        myCam = GetComponent<Camera>();

        extraLookTarget = Vector3.zero;
        extraLookCur = extraLookTarget;

        distanceUpBase = DistanceUp;
        distanceAwayBase = DistanceAway;
    }

    void FixedUpdate()
    {
        if (dogSphereFollow != null)
        {
            if (dogSphereFollow.myRefTransform != null)
            {
                //rotate around
                float rotateVal = Input.GetAxis("Rotate" + dogSphereFollow.pID.ToString());
                // Keyboard axis and the pad's right stick are summed then clamped, so using both
                // never rotates faster than one.
                if (dogSphereFollow != null && dogSphereFollow.inputDeviceUse != null)
                {
                    rotateVal += dogSphereFollow.inputDeviceUse.RightStick.X;
                }
                rotateVal = Mathf.Clamp(rotateVal, -1f, 1f);

                // Dead zone so stick drift does not turn the camera.
                float rotTreshold = 0.25f;
                if (Mathf.Abs(rotateVal) > rotTreshold)
                {
                    rotateAround += rotateVal * camRotateSpeed * Time.deltaTime;
                }

                Vector3 targetPos = dogSphereFollow.myRefTransform.position;

                Quaternion rotation = Quaternion.Euler(cameraHeight, rotateAround, cameraPan);

                // Using (1,1,1) instead of forward makes the offset diagonal, so distance scales
                // both height and depth of the view.
                Vector3 forward = Vector3.one;

                Vector3 rotatedPos = rotation * forward;

                // Distances are reset from the base values each step before the zoom is added, so
                // the zoom never accumulates.
                DistanceUp = distanceUpBase;
                DistanceAway = distanceAwayBase;

                //zoom out if in one of the soccer fields
                Vector3 posCur = myTransform.position;
                Vector3 posVoet = GameManager.instance.voetbalveldBaseTransform.position;
                // Heights are flattened so only horizontal distance to the field counts.
                posVoet.y = posCur.y;
                float voetZoomThres = 22f;

                if (!zoomingVoetbal)
                {
                    float distThres = voetZoomThres;

                    if (Vector3.Distance(posCur, posVoet) <= distThres)
                    {
                        zoomingVoetbal = true;
                    }
                }
                else
                {
                    // Leaving needs 17.5% more distance than entering (22 vs about 25.85), a
                    // hysteresis band that stops the zoom flickering at the edge.
                    float distThres = voetZoomThres * 1.175f;

                    if (Vector3.Distance(posCur, posVoet) > distThres)
                    {
                        zoomingVoetbal = false;
                    }
                }

                Vector3 posBasket = GameManager.instance.basketbalBaseTransform.position;
                posBasket.y = posCur.y;
                float basketZoomThres = 20f;

                if (!zoomingBasket)
                {
                    float distThres = basketZoomThres;

                    if (Vector3.Distance(posCur, posBasket) <= distThres)
                    {
                        zoomingBasket = true;
                    }
                }
                else
                {
                    float distThres = basketZoomThres * 1.175f;

                    if (Vector3.Distance(posCur, posBasket) > distThres)
                    {
                        zoomingBasket = false;
                    }
                }

                // Zoom adds up to 2 units to both height and distance and eases in and out rather
                // than jumping.
                distanceFacTarget = (zoomingVoetbal || zoomingBasket) ? 2f : 0f;
                distanceFacCur = Mathf.Lerp(distanceFacCur, distanceFacTarget, 2.5f * Time.deltaTime);

                float facMultiplier = 1f;

                DistanceUp += facMultiplier * distanceFacCur;
                DistanceAway += facMultiplier * distanceFacCur;

                camPosition = targetPos + Vector3.up * DistanceUp - (rotatedPos * DistanceAway);

                // The smoothing target sits one unit lower than camMask, so the occlusion ray is
                // cast to a point above the actual target.
                camPosition += Vector3.up * -1f;

                camMask = targetPos + Vector3.up * DistanceUp - (rotatedPos * DistanceAway);

                // Occlusion may replace camPosition and raise smooth, so it has to run after the
                // target is built and before smoothing.
                OccludeRay(ref targetPos);

                //smoothly interpolates between the camera current position ant it's target position
                SmoothCamMethod();

                Vector3 targetLook = dogSphereFollow.myRefTransform.position;

                //draw debug line from the camera towards where it's looking
                Debug.DrawLine(myTransform.position, targetLook, Color.black);

                transform.LookAt(targetLook);

                // Tilts the view 7.5 degrees after LookAt; angularRot adds a yaw offset when
                // nonzero.
                transform.rotation *= Quaternion.Euler(-7.5f, angularRot * 5f, 0f);

                //clamp value
                if (rotateAround > 360)
                {
                    rotateAround -= 360f;
                }
                else if (rotateAround < 0)
                {
                    rotateAround += 360f;
                }
            }
        }
    }

    void SmoothCamMethod()
    {
        transform.position = Vector3.Lerp(transform.position, camPosition, Time.deltaTime * smooth);

        // Reset after each use because OccludeRay raises smooth to 10 on a hit; without this it
        // would stay fast after leaving a wall.
        smooth = 4.0f;
    }

    /// <summary>
    /// Places the camera on the followed sphere at once, skipping smoothing; needs dogSphereFollow
    /// and its transform set.
    /// </summary>
    public void HardSet()
    {
        transform.position = dogSphereFollow.myRefTransform.position;
    }

    void OccludeRay(ref Vector3 targetFollow)
    {
        //declare a new raycast hit.
        RaycastHit wallHit = new RaycastHit();
        //linecast from your player (targetFollow) to your cameras mask (camMask) to find collisions.
        if (Physics.Linecast(targetFollow, camMask, out wallHit, CamOcclusion))
        {
            float addFac = 0.5f;
            smooth = 10;
            //the smooth is increased so you detect geometry collisions faster. This will eliminate the bugs where if you
            //were to rotate later, these objects will now become visible. You have to play with this value to suit your needs. 
            camPosition = new Vector3(wallHit.point.x + wallHit.normal.x * addFac, camPosition.y, wallHit.point.z + wallHit.normal.z * addFac);

            //the camPosition is set to the hit object so that your camera don't clip over the wall.
            // + Normals ( So that it's pushed off based on where the wall is facing)  * forwardPush (Push off value, make this too high and you'll easily see the forward face)
        }


        float addFac2 = 1f;
        //Reset our raycast hit so that we don't keep our last one in case we don't hit a new one.
        wallHit = new RaycastHit();

        Vector3 botPoint = camPosition;
        botPoint.y -= addFac2;

        Vector3 topPoint = camPosition;
        topPoint.y += addFac2;
        //Now camera gets checked for bottom wall collisions and if the spot is in between the top and bottom then okay, otherwise it moves it to top when colliding. To avoid jittery we actually use up and not top.
        if (Physics.Linecast(botPoint, topPoint, out wallHit, CamOcclusion))
        {
            float addFac3 = 1f;
            smooth = 10;

            if (camPosition.y > wallHit.point.y - 0.05f)
            {
                camPosition = new Vector3(wallHit.point.x + wallHit.normal.x * addFac3, camPosition.y, wallHit.point.z + wallHit.normal.z * addFac3);
            }
        }
    }
}
