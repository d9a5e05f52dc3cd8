/*
 * Makes an object whose top point, a set height above its base, sways on a spring and is pushed
 * away by nearby dog spheres. The child "visuals" tilts toward that top point. CanBePushedManager
 * calls CustomUpdate each frame for every registered instance. The spring, the push and the
 * rotation only run while some player front sphere is within 8 units. Otherwise the motion term is
 * zeroed and the top stays where it is.
 */
using UnityEngine;

public class CanBePushed : MonoBehaviour
{
    private bool nearPlayer;
    private bool doUpdate;
    /// <summary>
    /// Holds the squared distance (8 × 8 = 64), so it can be compared with sqrMagnitude.
    /// </summary>
    private float updateThreshold;

    private Transform myTransform;
    private Transform myVisuals;

    /// <summary>
    /// topTarget is the rest point, topCur is the moving top, and topAdd is the step added to
    /// topCur at the end of each CustomUpdate.
    /// </summary>
    private Vector3 topTarget;
    private Vector3 topCur;
    private Vector3 topAdd;

    [Header("stats")]
    public float bumpRadius;
    public float bumpForce;
    public float height;

    private void Start()
    {
        myTransform = transform;
        // A child named "visuals" is needed, because UpdateRotation rotates it.
        myVisuals = myTransform.Find("visuals");

        topTarget = myTransform.position + (Vector3.up * height);
        topCur = topTarget;

        topAdd = Vector3.zero;

        doUpdate = false;
        float distThreshold = 8f;
        updateThreshold = distThreshold * distThreshold;

        CanBePushedManager.instance.allCanBePushedScripts.Add(this);
    }

    public void CustomUpdate()
    {

        // The rest point is recomputed every call, so it follows the base if the object moves.
        topTarget = myTransform.position;
        topTarget += (Vector3.up * height);

        if (doUpdate)
        {
            topAdd = BasicFunctions.SpringVector(topAdd, topCur, topTarget, 0.01f, 0.1f, 0.5f, 0.925f);
        }
        else
        {
            topAdd = Vector3.zero;
        }
            

        // If DogManager or its player list is missing or empty, doUpdate keeps its previous value.
        if (DogManager.instance != null && DogManager.instance.playerFrontSpheres != null && DogManager.instance.playerFrontSpheres.Count > 0)
        {
            nearPlayer = false;

            for (int i = 0, c = DogManager.instance.playerFrontSpheres.Count; i < c; i++)
            {
                var cur = DogManager.instance.playerFrontSpheres[i];

                if (cur != null && cur.myTransform != null)
                {
                    // Example: a sphere 7 units away gives 49, which is at most 64, so the object
                    // counts as near.
                    if ((cur.myTransform.position - myTransform.position).sqrMagnitude <= updateThreshold)
                    {
                        nearPlayer = true;
                    }
                }
            }

            doUpdate = nearPlayer;
        }       

        if (doUpdate)
        {
            // The push loops over all dog spheres, not just the player ones.
            for (int i = 0, c = DogManager.instance.allDogSpheres.Count; i < c; i++)
            {
                //get dog pos and this pos
                Vector3 thisPos = topCur;

               Vector3 dogPos = DogManager.instance.allDogSpheres[i].myVisuals.position;

                // distFac comes from the squared distance, mapped by ConvertRange with its output
                // range reversed from bumpRadius down to 0.
                float distFac = BasicFunctions.ConvertRange((dogPos - thisPos).sqrMagnitude, 0f, bumpRadius, bumpRadius, 0f);

                // The direction points from the dog toward the top, so the top is pushed away from
                // the dog.
                Vector3 dirVec = Vector3.Normalize(thisPos - dogPos);

                float addFac = distFac * bumpForce;

                dirVec *= addFac;

                topAdd.x += dirVec.x;
                topAdd.y += dirVec.y;
                topAdd.z += dirVec.z;
            }

            UpdateRotation();
        }      

        // When doUpdate is false, topAdd is zero, so topCur stays where it is.
        topCur += topAdd;
    }

    void UpdateRotation()
    {
        Vector3 posBase = myTransform.position;

        // The 90° turn about x maps the visuals' local up axis onto the base-to-top direction.
        Quaternion targRotation = Quaternion.LookRotation((topCur - posBase).normalized, myTransform.right) * Quaternion.Euler(90f, 0f, 0f);

        // The blend rate is 20 × deltaTime, about 0.33 of the remaining angle per frame at 60 fps.
        myVisuals.rotation = Quaternion.Lerp(myVisuals.rotation, targRotation, 20f * Time.deltaTime);
    }
}
