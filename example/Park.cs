// The host example: what the Unity player does for these scripts. It builds the prefabs and the
// park scene in code (blank materials and clips stand in for the missing art), then runs frames.
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;

/// <summary>
/// Holds the handles to the built scene that the example driver reads back for its status lines.
/// Build is the only place that creates and fills one.
/// </summary>
public class Park
{
    /// <summary>
    /// These are layer indices. Build turns each into a one-bit mask with 1 &lt;&lt; layer, so
    /// ground 8 becomes mask 256 and water 4 becomes mask 16.
    /// </summary>
    public const int groundLayer = 8;
    public const int wallLayer = 9;
    public const int waterLayer = 4;
    public const int ballLayer = 10;
    public const int dogLayer = 11;

    /// <summary>
    /// Build fills these in once, and Program.Status reads them after frames have run.
    /// </summary>
    public CameraScript cameraScript;
    public TransitionScript transition;
    public HumanSphere humanLower;
    public HumanSphere humanUpper;
    public GrabbableScript heldBall;
    public GrabbableScript freeBall;
    public Transform wall;
    public Transform pond;
    /// <summary>
    /// Holds the spring of every lily pad placed in Build, in placement order. Status reports the
    /// largest distance of any pad from its target.
    /// </summary>
    public List<SpringBackToOrigin> lilyPads = new List<SpringBackToOrigin>();

    /// <summary>
    /// Each call makes a separate material that carries only a name. The DogManager colours set
    /// later write into these separate instances.
    /// </summary>
    static Material Blank(string _name) => new Material { name = _name };

    /// <summary>
    /// The parent is set before localPosition, so _pos is relative to _parent, or in world space
    /// when _parent is null.
    /// </summary>
    static GameObject Make(string _name, Vector3 _pos, Transform _parent = null, int _layer = 0)
    {
        GameObject go = new GameObject(_name) { layer = _layer };
        go.transform.parent = _parent;
        go.transform.localPosition = _pos;
        return go;
    }

    /// <summary>
    /// Adds the component, runs the optional initializer on it at once and returns it. This lets a
    /// component be made and configured in one expression, before anything else touches it.
    /// </summary>
    static T Add<T>(GameObject _go, Action<T> _init = null) where T : Component, new()
    {
        T c = _go.AddComponent<T>();
        _init?.Invoke(c);
        return c;
    }

    /// <summary>
    /// Wraps one template as a one-element array for a PrefabManager slot.
    /// </summary>
    static GameObject[] One(GameObject _go) => new[] { _go };

    /// <summary>
    /// Returns two clips whose names get the suffixes 0 and 1. For example, Clips("frog") gives
    /// frog0 and frog1.
    /// </summary>
    static AudioClip[] Clips(string _name) => new[] { new AudioClip(_name + "0"), new AudioClip(_name + "1") };

    /// <summary>visuals with high, mid and low renderers, as dogs and their feet have.</summary>
    static void LodVisuals(GameObject _go)
    {
        Transform visuals = Make("visuals", Vector3.zero, _go.transform).transform;
        foreach (string lod in new[] { "high", "mid", "low" })
        {
            Add<MeshRenderer>(Make(lod, Vector3.zero, visuals));
        }
    }

    /// <summary>
    /// The collider takes _size around the object's own position. Passing _trigger makes it a
    /// trigger, which Unity does not treat as a solid blocker; the pond uses this.
    /// </summary>
    static GameObject Box(string _name, Vector3 _pos, Vector3 _size, int _layer, bool _trigger = false)
    {
        GameObject go = Make(_name, _pos, null, _layer);
        Add<BoxCollider>(go, b => { b.size = _size; b.isTrigger = _trigger; });
        return go;
    }

    /// <summary>
    /// A particle system game object with an emission rate of 10.
    /// </summary>
    static GameObject Particles(string _name) => Add<ParticleSystem>(new GameObject(_name), p => p.emissionRate = 10f).gameObject;

    static GameObject Renderer(string _name) => Add<MeshRenderer>(new GameObject(_name)).gameObject;

    /// <summary>Builds the park and wakes it; frames run with Engine.RunFrame.</summary>
    public static Park Build(int _seed)
    {
        // Engine and input state are reset before anything is made. The achievement set is static,
        // so it is cleared here; otherwise unlocks from an earlier Build would still be counted.
        Engine.Reset(_seed);
        InputManager.DetachAll();
        AchievementHelper.unlockedAchievements.Clear();
        Park park = new Park();
        // the project's physics setting: a stronger pull than the default, so jumps come down fast
        Physics.gravity = new Vector3(0f, -30f, 0f);

        // Masks built from the layer constants, e.g. 1 << 9 = 512 for walls. They are combined
        // with | where a script needs more than one layer.
        int groundMask = 1 << groundLayer;
        int waterMask = 1 << waterLayer;
        int wallMask = 1 << wallLayer;

        // prefabs
        Engine.makingPrefabs = true;
        // The objects made from here until makingPrefabs is cleared are templates. PrefabManager
        // hands them out, or Instantiate copies them later in Build.
        GameObject audio2D = Add<AudioSource>(new GameObject("audioSource2D")).gameObject;
        GameObject audio3D = Add<AudioSource>(new GameObject("audioSource3D")).gameObject;

        GameObject dogSphere = new GameObject("dogSphere") { layer = dogLayer };
        Add<Rigidbody>(dogSphere, r => r.drag = 8f);
        Add<SphereCollider>(dogSphere);
        // The dog's ground mask is ground | water, so with layers 8 and 4 it is 256 | 16 = 272.
        // Walls go in the avoid mask instead.
        Add<DogSphere>(dogSphere, d => { d.groundLayerMask = groundMask | waterMask; d.avoidLayerMask = wallMask; d.waterLayerMask = waterMask; });
        LodVisuals(dogSphere);

        GameObject dogHead = new GameObject("dogHead");
        // The head has no gravity and weighs 0.2. DogHead drives it with force 80 and drag 6.
        Add<Rigidbody>(dogHead, r => { r.useGravity = false; r.mass = 0.2f; });
        Add<SphereCollider>(dogHead);
        Add<MeshRenderer>(dogHead);
        Add<DogHead>(dogHead, h => { h.force = 80f; h.drag = 6f; });
        Transform face = Make("face", new Vector3(0f, 0f, 0.4f), dogHead.transform).transform;
        Transform mouth = Make("mouth", new Vector3(0f, -0.15f, 0.2f), face).transform;
        Make("mouthNormal", Vector3.zero, mouth);
        // Each expression has a normal and an alternate child. The alternates (open mouth, knocked
        // eyes) start inactive, so the normal face shows first.
        Make("mouthOpen", Vector3.zero, mouth).SetActive(false);
        Add<MeshRenderer>(Make("muzzle", new Vector3(0f, -0.1f, 0.1f), face));
        Transform eyes = Make("eyes", new Vector3(0f, 0.15f, 0.05f), face).transform;
        Make("eyesNormal", Vector3.zero, eyes);
        Make("eyesKnocked", Vector3.zero, eyes).SetActive(false);

        GameObject dogFoot = new GameObject("dogFoot");
        LodVisuals(dogFoot);

        GameObject humanFoot = Renderer("humanFoot");

        // The ball sits on its own layer and carries its own AudioSource, which BallScript picks
        // up in Start.
        GameObject ball = new GameObject("ball") { layer = ballLayer };
        Add<Rigidbody>(ball, r => { r.mass = 0.2f; r.drag = 0.3f; });
        Add<CapsuleCollider>(ball, c => { c.radius = 0.2f; c.height = 0.4f; });
        Add<AudioSource>(ball);
        Add<BallScript>(ball);
        Add<GrabbableScript>(ball, g => g.myGrabType = GrabbableScript.GrabType.Ball);
        // GrabbableScript.Update lets this be grabbed only once the MiscGrabObject counter reaches
        // 30.
        Add<MiscGrabObject>(ball, m => m.canBeGrabbedDur = 30);

        // The bone has no MiscGrabObject, so its grab cooldown comes from BoneScript.
        GameObject bone = new GameObject("bone");
        Add<Rigidbody>(bone, r => { r.mass = 0.3f; r.drag = 0.5f; });
        Add<MeshCollider>(bone, c => c.radius = 0.2f);
        Add<BoneScript>(bone);
        Add<GrabbableScript>(bone, g => g.myGrabType = GrabbableScript.GrabType.Bone);

        GameObject stick = new GameObject("stick");
        Add<Rigidbody>(stick, r => { r.mass = 0.3f; r.drag = 0.5f; });
        Add<CapsuleCollider>(stick, c => { c.radius = 0.05f; c.height = 0.5f; });
        Add<MiscGrabObject>(stick, m => m.canBeGrabbedDur = 30);
        // The stick is typed Misc, and its cooldown also comes from MiscGrabObject with a duration
        // of 30.
        Add<GrabbableScript>(stick, g => g.myGrabType = GrabbableScript.GrabType.Misc);

        GameObject[] flowerTops = new GameObject[2];
        for (int i = 0; i < flowerTops.Length; i++)
        {
            flowerTops[i] = new GameObject("flowerTop" + i);
            // Flower tops float with gravity off and each gets an empty visuals child.
            Add<Rigidbody>(flowerTops[i], r => r.useGravity = false);
            Add<SphereCollider>(flowerTops[i]);
            Make("visuals", Vector3.zero, flowerTops[i].transform);
        }

        GameObject[] dust = new GameObject[6];
        for (int i = 0; i < dust.Length; i++)
        {
            dust[i] = Particles("dust" + i);
        }
        // The water particle templates are ordered trail, wake, splash.
        GameObject[] water = { Particles("waterTrail"), Particles("waterWake"), Particles("waterSplash") };
        GameObject flowerRoot = Renderer("flowerRoot");
        GameObject waterCircle = Renderer("waterCircle");
        // Templates are done. From here on, objects belong to the scene itself.
        Engine.makingPrefabs = false;

        // Everything from here to EndScene is the scene proper.
        Engine.BeginScene();

        // managers
        GameObject gm = new GameObject("GameManager");
        // Both main audio sources sit on the GameManager's own object.
        GameManager gameManager = Add<GameManager>(gm, g => { g.mainAudioSource = Add<AudioSource>(gm); g.mainAudioSource2 = Add<AudioSource>(gm); });
        Add<AudioManager>(new GameObject("AudioManager"), a =>
        {
            a.barkClips0 = Clips("bark0_"); a.barkClips1 = Clips("bark1_"); a.barkClips2 = Clips("bark2_"); a.barkClips3 = Clips("bark3_");
            a.boneClips0 = Clips("bone"); a.boneAppearClips0 = Clips("boneAppear"); a.frogClips0 = Clips("frog"); a.ballClips0 = Clips("ball");
            a.waterClips0 = Clips("water"); a.dashClips0 = Clips("dash"); a.popClips0 = Clips("pop"); a.knockedClips0 = Clips("knocked");
        });
        Add<PrefabManager>(new GameObject("PrefabManager"), p =>
        {
            p.audioSource2D0 = One(audio2D); p.audioSource3D0 = One(audio3D);
            // The dogCreator, humanSphere and humanHead slots are empty arrays rather than null.
            p.dogSphere0 = One(dogSphere); p.dogHead0 = One(dogHead); p.dogFoot0 = One(dogFoot); p.dogCreator0 = new GameObject[0];
            p.humanSphere0 = new GameObject[0]; p.humanHead0 = new GameObject[0]; p.humanFoot0 = One(humanFoot);
            p.ball0 = One(ball); p.bone0 = One(bone); p.stick0 = One(stick);
            p.flowerTop0 = flowerTops; p.flowerRoot0 = One(flowerRoot);
            p.dustParticles0 = dust; p.waterParticles0 = water; p.waterCircles0 = One(waterCircle);
        });
        Add<DogManager>(new GameObject("DogManager"), d =>
        {
            // There are four base materials. Index 1 ("white") is the only one whose colour is not
            // set below.
            d.baseMaterials = new[] { Blank("brown"), Blank("white"), Blank("black"), Blank("grey") };
            d.baseMaterials[0].color = new Color(0.55f, 0.35f, 0.2f);
            d.baseMaterials[2].color = new Color(0.1f, 0.1f, 0.1f);
            d.baseMaterials[3].color = new Color(0.5f, 0.5f, 0.5f);
            d.tongueColors = new[] { new Color(0.9f, 0.45f, 0.5f) };
        });
        Add<FrogManager>(new GameObject("FrogManager"));
        Add<FlowerManager>(new GameObject("FlowerManager"));
        Add<CanBePushedManager>(new GameObject("CanBePushedManager"));
        Add<GrabbableManager>(new GameObject("GrabbableManager"));
        Add<BallManager>(new GameObject("BallManager"));
        Add<BoneManager>(new GameObject("BoneManager"));
        Add<PlayerInput>(new GameObject("PlayerInput"));

        // the park
        Box("ground", new Vector3(0f, -0.5f, 0f), new Vector3(120f, 1f, 120f), groundLayer);
        // The pond is a water-layer trigger centred at y 0.2 with height 0.4, so its top is at y
        // 0.4. The lily pads at y 0.45 float just above it.
        park.pond = Box("pond", new Vector3(10f, 0.2f, -10f), new Vector3(8f, 0.4f, 8f), waterLayer, true).transform;
        // The wall's layer is the one the camera treats as occluding and as colliding.
        park.wall = Box("wall", new Vector3(-12f, 3f, 12f), new Vector3(10f, 6f, 0.5f), wallLayer).transform;
        // Two named anchor points for GameManager, 45 units out on +z and on -x.
        gameManager.voetbalveldBaseTransform = Make("voetbalveldBase", new Vector3(0f, 0f, 45f)).transform;
        gameManager.basketbalBaseTransform = Make("basketbalBase", new Vector3(-45f, 0f, 0f)).transform;

        // the main camera
        GameObject cam = Make("Main Camera", new Vector3(0f, 8f, -10f));
        // The MainCamera tag makes this the camera Unity's Camera.main finds.
        cam.tag = "MainCamera";
        Add<Camera>(cam);
        // The camera follows the player at 5 back and 2 up, and only the wall layer occludes or
        // blocks it.
        park.cameraScript = Add<CameraScript>(cam, c => { c.DistanceAway = 5f; c.DistanceUp = 2f; c.CamOcclusion = wallMask; c.camCollideLayerMask = wallMask; c.followPlayer = true; });
        // Status reads _CircleSize back from this transition material.
        park.transition = Add<TransitionScript>(cam, t => { t.PostProcessMat = Blank("transition"); t.speedTarget = 2f; t.maxRadius = 1.5f; });
        Add<TurnOnDepthBuffer>(cam);
        // Only this one camera is registered as a player camera.
        gameManager.playerCameraScripts = new List<CameraScript> { park.cameraScript };

        // dogs: the player's, then three AI dogs
        Vector3[] dogPositions = { new Vector3(0f, 0.6f, 0f), new Vector3(-6f, 0.6f, 4f), new Vector3(6f, 0.6f, 6f), new Vector3(-4f, 0.6f, -6f) };
        // Index 0 becomes the player's dog, and the other three are AI dogs with random visuals.
        // All four share pID 0.
        for (int i = 0; i < dogPositions.Length; i++)
        {
            // The initializer runs inside Add before the loop advances, so reading i here gets
            // this iteration's value even though the lambda captures the loop variable.
            Add<DogCreator>(Make("DogCreator" + i, dogPositions[i]), d =>
            {
                d.playerControlled = i == 0; d.pID = 0; d.randomVisuals = i != 0;
                d.myDiameter = 0.6f; d.legLength = 0.8f; d.legWidth = 0.1f;
                d.earLength = 0.3f; d.earWidth = 0.15f; d.earHang = 0.2f; d.earColStart = new Color(0.5f, 0.3f, 0.2f); d.earColEnd = new Color(0.4f, 0.25f, 0.15f);
                d.tailLength = 0.3f; d.tailWidth = 0.08f; d.tailHang = 0.1f;
                d.tongueLength = 0.15f; d.tongueWidth = 0.08f; d.tongueColStart = Color.red; d.tongueColEnd = Color.red;
                d.bodyLengthFac = 1f;
                d.bodyMat = Blank("dogBody"); d.limbMat = Blank("dogLimb"); d.earMat = Blank("dogEar"); d.tailMat = Blank("dogTail"); d.tongueMat = Blank("dogTongue");
            });
        }

        // flowers, each with a frog on it; the second stands in the pond with a water ring
        Vector3[] flowerPositions = { new Vector3(6f, 0f, -3f), new Vector3(10f, 0f, -10f) };
        // The second flower stands at the pond's centre, (10, 0, -10).
        for (int i = 0; i < flowerPositions.Length; i++)
        {
            FlowerScript flower = Add<FlowerScript>(Make("flower" + i, flowerPositions[i]), f =>
            {
                // hasWaterCircle is true only for i == 1, the flower in the pond.
                f.myIndex = i; f.heightMin = 0.9f; f.heightMax = 1.1f; f.force = 100f; f.drag = 15f; f.sclFac = 1f; f.extraRotHeight = 0.5f;
                f.lineMat = Blank("stem"); f.hasWaterCircle = i == 1; f.waterLayerMask = waterMask;
            });
            // Each frog starts one unit above its flower and is told which flower to sit on.
            GameObject frog = Make("frog" + i, flowerPositions[i] + Vector3.up);
            Add<Rigidbody>(frog, r => { r.mass = 2f; r.drag = 0.5f; });
            Add<SphereCollider>(frog, s => s.radius = 0.15f);
            Add<FrogScript>(frog, f => { f.flowerSit = flower; f.groundLayerMask = groundMask; f.waterLayerMask = waterMask; f.limbMat = Blank("frogLimb"); f.tongueMat = Blank("frogTongue"); });
            // Frogs can be grabbed as Misc items; their cooldown counter lives on FrogScript.
            Add<GrabbableScript>(frog, g => g.myGrabType = GrabbableScript.GrabType.Misc);
            Transform frogVisuals = Make("visuals", Vector3.zero, frog.transform).transform;
            // The frog's visuals are scaled to 0.3, and the head, face and mouth are nested under
            // them in that order.
            frogVisuals.localScale = Vector3.one * 0.3f;
            Transform frogHead = Make("head", new Vector3(0f, 0.2f, 0.1f), frogVisuals).transform;
            Make("mouth", new Vector3(0f, -0.05f, 0.1f), Make("face", new Vector3(0f, 0f, 0.1f), frogHead).transform);
        }

        // bones, a free ball and a human holding a second ball
        UnityEngine.Object.Instantiate(bone, new Vector3(-3f, 0.3f, -3f), Quaternion.identity);
        UnityEngine.Object.Instantiate(bone, new Vector3(3f, 0.3f, 8f), Quaternion.identity);
        UnityEngine.Object.Instantiate(stick, new Vector3(2f, 0.3f, 0f), Quaternion.identity);
        // Unity names clones "<name>(Clone)", which Program.Name strips when printing.
        park.freeBall = UnityEngine.Object.Instantiate(ball, new Vector3(-9f, 0.2f, 6f), Quaternion.identity).GetComponent<GrabbableScript>();

        // The lower human sphere starts at y 1.9 and the upper at 2.8, 0.9 apart. Their radii add
        // up to 0.8.
        GameObject lower = Make("humanLower", new Vector3(-8f, 1.9f, -10f));
        Add<Rigidbody>(lower, r => r.drag = 20f);
        SphereCollider lowerCollider = Add<SphereCollider>(lower, s => s.radius = 0.4f);
        Make("visuals", Vector3.zero, lower.transform);
        GameObject upper = Make("humanUpper", new Vector3(-8f, 2.8f, -10f));
        // The upper sphere has no gravity. HumanSphere pulls it toward its target sphere with
        // force 300 and drag 20.
        Add<Rigidbody>(upper, r => { r.useGravity = false; r.drag = 2f; });
        SphereCollider upperCollider = Add<SphereCollider>(upper, s => s.radius = 0.4f);
        Add<MeshRenderer>(Make("visuals", Vector3.zero, upper.transform));
        park.humanLower = Add<HumanSphere>(lower);
        park.humanUpper = Add<HumanSphere>(upper);
        // Both spheres get the same settings. Each is given the upper sphere as its top sphere,
        // including the upper sphere itself.
        foreach (HumanSphere h in new[] { park.humanLower, park.humanUpper })
        {
            h.myRadius = 0.4f; h.legLength = 2f; h.legWidth = 0.15f; h.groundLayerMask = groundMask; h.avoidLayerMask = wallMask;
            h.limbMat = Blank("humanLimb"); h.bodyMat = Blank("humanBody"); h.headMat = Blank("humanHead");
            h.myTopSphere = park.humanUpper;
        }
        // Only the lower sphere gets legs and only the upper sphere gets arms.
        park.humanLower.hasLegs = true;
        park.humanUpper.hasArms = true;
        park.humanUpper.targetSphere = park.humanLower;
        park.humanUpper.force = 300f;
        park.humanUpper.drag = 20f;
        // The held ball is cloned at the upper sphere and linked both ways here, before its Start
        // runs. Start then sees humanGrabbedBy set and makes the ball kinematic with its collider
        // off.
        park.heldBall = UnityEngine.Object.Instantiate(ball, upper.transform.position, Quaternion.identity).GetComponent<GrabbableScript>();
        park.humanUpper.humanGrabbableGrabbing = park.heldBall;
        park.heldBall.humanGrabbedBy = park.humanUpper;
        // The two spheres of one human never collide with each other.
        Physics.IgnoreCollision(lowerCollider, upperCollider);

        // props: things to push, lily pads on the pond, and sticks
        foreach (Vector3 pos in new[] { new Vector3(3f, 0f, -2f), new Vector3(-2f, 0f, 3f) })
        {
            GameObject prop = Make("pushable", pos);
            // Each pushable has a bump radius of 4, a bump force of 0.01 and a height of 1. Status
            // counts it as tilted by its visuals child.
            Add<CanBePushed>(prop, c => { c.bumpRadius = 4f; c.bumpForce = 0.01f; c.height = 1f; });
            Make("visuals", Vector3.zero, prop.transform);
        }
        // Each pad's world position is where it is placed. Status measures how far a pad has
        // drifted from its spring target.
        foreach (Vector3 pos in new[] { new Vector3(8f, 0.45f, -8f), new Vector3(12f, 0.45f, -11f) })
        {
            GameObject pad = Make("lilyPad", pos);
            Add<Rigidbody>(pad, r => { r.useGravity = false; r.mass = 0.5f; });
            Add<SphereCollider>(pad, s => s.radius = 0.4f);
            // Each pad is added to lilyPads as it is made.
            park.lilyPads.Add(Add<SpringBackToOrigin>(pad, s => { s.force = 5f; s.drag = 2f; }));
        }
        // The stick spawner is configured with 6 sticks and a range of 12.
        Add<StickSpawner>(new GameObject("StickSpawner"), s => { s.stickCount = 6; s.rangeMax = 12f; });

        // The scene closes here, and frames then run through Engine.RunFrame.
        Engine.EndScene();
        return park;
    }
}
