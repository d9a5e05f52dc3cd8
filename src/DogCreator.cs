/*
 * Builds one dog in Start from three spawned prefabs: a front sphere, a back sphere and a head. It
 * copies size, limb, ear, tail and tongue settings into them, randomising many of these when
 * randomVisuals is set. The back sphere and the head both target the front sphere, and collisions
 * between the three parts are ignored. The parts are linked to each other and added to
 * DogManager's lists. For a player-controlled dog, the front sphere is also given to the camera at
 * index pID.
 */
using UnityEngine;

public class DogCreator : MonoBehaviour
{
    Transform myTransform;

    [Header("AI data")]
    public bool playerControlled;
    /// <summary>
    /// pID indexes GameManager's playerCameraScripts and is copied to both spheres.
    /// </summary>
    public int pID;

    [Header("stats")]
    public bool randomVisuals;
    public float myDiameter;
    public float legLength;
    public float legWidth;
    public float earLength;
    public float earWidth;
    public float earHang;
    public Color earColStart;
    public Color earColEnd;
    public float tailLength;
    public float tailWidth;
    public Color tailColStart;
    public Color tailColEnd;
    public float tailHang;
    public float tongueLength;
    public float tongueWidth;
    public Color tongueColStart;
    public Color tongueColEnd;
    public float bodyLengthFac;

    [Header("materials")]
    public Material bodyMat;
    public Material limbMat;
    public Material earMat;
    public Material tailMat;
    public Material tongueMat;

    // Start is called before the first frame update
    void Start()
    {
        myTransform = transform;

        // Without randomVisuals, the ear and tail gradients both run from earColStart to
        // earColEnd.
        Material colorRefMat = bodyMat;
        Color colorRefEar = earColStart;
        Color colorRefTail = earColEnd;
        Color colorRefTongue = DogManager.instance.tongueColors[0];
        Color colorRefTongue2 = colorRefTongue;
        // The tongue's end color is the first tongue color brightened by the same 0.05 to 0.0675
        // on each channel.
        float addTongueCol = Random.Range(0.05f, 0.0675f);
        colorRefTongue2.r += addTongueCol;
        colorRefTongue2.g += addTongueCol;
        colorRefTongue2.b += addTongueCol;

        if (randomVisuals)
        {
            myDiameter *= Random.Range(0.75f, 1.1f);
            bodyLengthFac *= Random.Range(0.675f, 1.25f);

            legLength *= Random.Range(0.875f, 1.425f);
            
            tongueLength *= Random.Range(0.75f, 2.5f);

            tailLength *= Random.Range(0.5f, 1.75f);
            tailHang += Random.Range(0f, 0.375f);

            earLength *= Random.Range(0.75f, 1.25f);
            earWidth *= Random.Range(0.75f, 1f);
            earHang += Random.Range(-0.1f, 0.1f);

            // The rounding makes the first and last index half as likely as the others. With 4
            // materials, values 0 to 0.5 give 0 and values 2.5 to 3 give 3.
            colorRefMat = DogManager.instance.baseMaterials[Mathf.RoundToInt(Random.Range(0f, DogManager.instance.baseMaterials.Length - 1f))];

            colorRefEar = colorRefMat.color;
            colorRefTail = colorRefMat.color;
            // The tail's end color is lighter or darker than the body color by 0.0875 to 0.0975
            // per channel, depending on dir.
            float addCol = Random.Range(0.0875f, 0.0975f);
            float dir = Mathf.Sign(Random.Range(-1f, 1f));
            colorRefTail.r += addCol * dir;
            colorRefTail.g += addCol * dir;
            colorRefTail.b += addCol * dir;
        }

        float myActualRadius = myDiameter * 0.5f;

        //first spawn front one, then back one, then head
        GameObject tdFront = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.dogSphere0[0], myTransform.position, myTransform.rotation);
        tdFront.name = "frontO";
        tdFront.transform.localScale = Vector3.one * myDiameter;
        DogSphere tdSFront = tdFront.GetComponent<DogSphere>();
        tdSFront.myRadius = myActualRadius;
        tdSFront.legLength = legLength;
        tdSFront.legWidth = legWidth;
        tdSFront.limbMat = limbMat;
        tdSFront.bodyMat = colorRefMat;
        tdSFront.playerControlled = playerControlled;
        tdSFront.pID = pID;
        tdSFront.rowIndex = 0;
        tdSFront.bodyLengthFac = bodyLengthFac;
        // Mass and speed grow with size. A diameter of 1.2 adds 1.728 to massFactor and sets
        // spdFactor to 1 + 1.44 = 2.44.
        tdSFront.massFactor += Mathf.Pow(myDiameter, 3f);
        tdSFront.spdFactor = 1f + Mathf.Pow(myDiameter, 2f);

        if (playerControlled)
        {
            GameManager.instance.playerCameraScripts[pID].dogSphereFollow = tdSFront;
        }

        // The back sphere starts one diameter behind the front sphere, where the two spheres just
        // touch.
        GameObject tdBack = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.dogSphere0[0], myTransform.position + (myTransform.forward * -(myActualRadius * 2f)), myTransform.rotation);

        // Layer 0 is Unity's Default layer, so the back sphere leaves whatever layer the prefab
        // had.
        tdBack.layer = 0;

        tdBack.name = "backO";
        tdBack.transform.localScale = Vector3.one * myDiameter;
        DogSphere tdSBack = tdBack.GetComponent<DogSphere>();
        tdSBack.myRadius = myActualRadius;        
        tdSBack.legLength = legLength;
        tdSBack.legWidth = legWidth;
        tdSBack.limbMat = limbMat;
        tdSBack.bodyMat = colorRefMat;

        tdSBack.playerControlled = playerControlled;
        tdSBack.pID = pID;

        // Row 1 follows the front sphere, which is row 0.
        tdSBack.targetSphere = tdSFront;
        tdSBack.rowIndex = 1;

        tdSBack.hasTail = true;
        tdSBack.tailMat = tailMat;
        tdSBack.tailHang = tailHang;
        tdSBack.tailLength = tailLength;
        tdSBack.tailWidth = tailWidth;
        tdSBack.tailColStart = colorRefEar;
        tdSBack.tailColEnd = colorRefTail;
        tdSBack.bodyLengthFac = bodyLengthFac;
        tdSBack.massFactor += Mathf.Pow(myDiameter, 3f);
        tdSBack.spdFactor = 1f + Mathf.Pow(myDiameter, 2f);

        float headRadiusFac = 0.875f;      

        // Example with diameter 1: the head radius is 0.4375, and the head spawns 1 unit above the
        // front sphere.
        float myActualRadiusHead = (myDiameter * headRadiusFac) * 0.5f;
        GameObject tdHead = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.dogHead0[0], myTransform.position + (myTransform.up * (myActualRadius * 2f)), myTransform.rotation);

        tdHead.name = "headO";
        tdHead.transform.localScale = Vector3.one * myDiameter * headRadiusFac;
        DogHead tdSHead = tdHead.GetComponent<DogHead>();
        tdSHead.myRadius = myActualRadiusHead;
        // The head shares the front sphere's body material, including any randomly picked one.
        tdSHead.headMat = tdSFront.bodyMat;

        tdSHead.targetSphere = tdSFront;
        tdSHead.earLength = earLength;
        tdSHead.earWidth = earWidth;
        tdSHead.earHang = earHang;
        tdSHead.earMat = earMat;
        tdSHead.earColStart = colorRefEar;
        tdSHead.earColEnd = colorRefTail;

        // A coin flip decides whether the dog has a tongue, whatever randomVisuals is set to.
        tdSHead.hasTongue = Random.value <= 0.5f;
        tdSHead.tongueLength = tongueLength;
        tdSHead.tongueWidth = tongueWidth;
        tdSHead.tongueMat = tongueMat;
        tdSHead.tongueColStart = colorRefTongue;
        tdSHead.tongueColEnd = colorRefTongue2;

        tdSHead.neckHeightFac = Random.Range(-0.05f, 0.05f);
        tdSHead.massFactor += Mathf.Pow(myDiameter, 3f);

        //ignore colliders
        Physics.IgnoreCollision(tdSBack.GetComponent<SphereCollider>(), tdSFront.GetComponent<SphereCollider>());
        Physics.IgnoreCollision(tdSBack.GetComponent<SphereCollider>(), tdSHead.GetComponent<SphereCollider>());
        Physics.IgnoreCollision(tdSFront.GetComponent<SphereCollider>(), tdSHead.GetComponent<SphereCollider>());

        //set stuff
        tdSBack.myDogHead = tdSHead;
        tdSFront.myDogHead = tdSHead;
        tdSFront.myBackSphere = tdSBack;

        //add to stuff
        DogManager.instance.frontDogSpheres.Add(tdSFront);

        DogManager.instance.allDogSpheres.Add(tdSFront);
        DogManager.instance.allDogSpheres.Add(tdSBack);

        //add to playerlists
        if (tdSFront.playerControlled)
        {
            DogManager.instance.playerFrontSpheres.Add(tdSFront);
        }
    }    
}
