/*
 * Checks the park's world props through their managers. A dog that walks into the pond slows down,
 * paddles, and has its back sphere hidden, and all of this is undone when it leaves. Frogs sit on
 * flowers, flee from dogs and barks in hops, can be carried, and sink in water. Flowers spring
 * only while a player is near, pushable props react only to players, and lily pads spring back to
 * where they started.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ParkHelpers;

public class WaterTests
{
    [Fact]
    public void ADogInThePondSplashesSlowsPaddlesSinksAndLeaves()
    {
        Park park = Build();
        Frames(park, 60);
        Teleport(Player, new Vector3(2f, 0.64f, -9f));
        Frames(park, 40, "Vertical0=1");
        // Land speed is measured after 40 frames of walking and serves as the reference for the
        // slowdown in water.
        float landSpeed = Flat(Player.myRigidbody.velocity).magnitude;
        for (int i = 0; i < 60 && !Player.inWater; i++)
        {
            Frames(park, 1, "Vertical0=1");
        }
        Assert.True(Player.inWater);
        Assert.Contains(AudioManager.instance.waterClips0, c => c == Player.myMovementAudioSource.clip);
        Frames(park, 40, "Vertical0=1");
        // In water, the flat speed must drop below 75% of the land speed.
        Assert.True(Flat(Player.myRigidbody.velocity).magnitude < landSpeed * 0.75f);
        // the legs paddle up and down
        float low = float.MaxValue, high = float.MinValue;
        for (int i = 0; i < 15; i++)
        {
            Frames(park, 1, "Vertical0=1");
            // This is the height of the first leg's end point relative to the visuals; a spread of
            // more than 0.1 over 15 frames shows the legs moving up and down.
            float foot = Player.myLegs[0].GetPosition(1).y - Player.myVisuals.position.y;
            low = Mathf.Min(low, foot);
            high = Mathf.Max(high, foot);
        }
        Assert.True(high - low > 0.1f);
        Frames(park, 60);
        // After 60 idle frames in water, the back sphere is hidden and its body line is turned
        // off.
        Assert.True(Player.myBackSphere.hideVisuals);
        Assert.False(Player.myBackSphere.bodyLine.enabled);
        Assert.True(Player.waterParticleSystem.isPlaying);

        // Walking backward for 200 frames takes the dog out of the water and undoes the hiding and
        // the splash particles.
        Frames(park, 200, "Vertical0=-1");
        Assert.False(Player.inWater);
        Assert.False(Player.myBackSphere.hideVisuals);
        Assert.False(Player.waterParticleSystem.isPlaying);
        Assert.Empty(Engine.errors);
    }
}

public class FrogTests
{
    static FrogScript Frog(int i) => FrogManager.instance.allFrogScripts[i];

    [Fact]
    public void FrogsSitThenFleeHopAwayLandAndSinkInWater()
    {
        Park park = Build();
        Frames(park, 60);
        FrogScript frog = Frog(0);
        Assert.Equal(FrogScript.FrogAIState.Sit, frog.curFrogAIState);
        Assert.True(Vector3.Distance(frog.myTransform.position, frog.flowerSit.myVisuals.position) < 0.5f);

        Vector3 dogPos = frog.myTransform.position + new Vector3(-2.5f, 0f, 0f);
        // The dog stands 2.5 units from the frog on its -x side, which scares the frog within two
        // frames.
        StandAt(Player, dogPos);
        Frames(park, 2);
        Assert.Equal(FrogScript.FrogAIState.Flee, frog.curFrogAIState);
        Assert.False(frog.myRigidbody.isKinematic);
        bool landed = false, hopped = false;
        for (int i = 0; i < 120; i++)
        {
            Frames(park, 1);
            landed |= frog.landed;
            // hopped turns true only when the frog leaves the ground after a landing, so the test
            // needs both a landing and a later hop.
            hopped |= landed && !frog.landed;
        }
        Assert.True(landed && hopped);
        // away from the dog
        Assert.True(frog.myTransform.position.x - dogPos.x > 3f);

        // the pond's frog, scared by a bark within 8 units, lands in the water and sinks
        FrogScript pondFrog = Frog(1);
        StandAt(Player, pondFrog.myTransform.position + new Vector3(-6f, 0f, 0f));
        Frames(park, 2, "Bark0");
        Assert.Equal(FrogScript.FrogAIState.Flee, pondFrog.curFrogAIState);
        // Moving the dog far away leaves only the earlier bark to explain the flee.
        Teleport(Player, new Vector3(-20f, 0.64f, 20f));
        bool sank = false;
        for (int i = 0; i < 200 && !sank; i++)
        {
            Frames(park, 1);
            // Sinking here means the frog is in water and its visual offset has dropped below
            // -0.05.
            sank = pondFrog.inWater && pondFrog.visualsOffCur.y < -0.05f;
        }
        Assert.True(sank);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void AFrogIsCarriedAndFleesWhenDropped()
    {
        Park park = Build();
        Frames(park, 60);
        FrogScript frog = Frog(0);
        // the frog hops off as the dog comes near, so the dog comes with its mouth open
        StandAt(Player, frog.myTransform.position + new Vector3(-1.5f, 0f, 0f));
        // Forty frames with the mouth open are enough to grab the frog.
        Frames(park, 40, "Mouth0");
        Assert.Same(frog.GetComponent<GrabbableScript>(), Player.myDogHead.grabbableGrabbed);
        Assert.Equal(FrogScript.FrogAIState.Grabbed, frog.curFrogAIState);
        Assert.True(Vector3.Distance(frog.myTransform.position, Player.myDogHead.myMouth.position) < 0.4f);
        // Two frames after the mouth closes, the frog has been dropped and is fleeing while still
        // in the air.
        Frames(park, 2);
        Assert.Equal(FrogScript.FrogAIState.Flee, frog.curFrogAIState);
        Assert.False(frog.landed);
    }

    [Fact]
    public void AFrogWaitsCanLandFramesBeforeLanding()
    {
        Park park = Build();
        Frames(park, 60);
        FrogScript frog = Frog(0);
        frog.Scare();
        for (int i = 0; i < 120 && !frog.landed; i++)
        {
            Frames(park, 1);
        }
        Assert.True(frog.landed);
        // held still on the ground, a new hop is not taken for a landing before canLandDur frames
        frog.myRigidbody.isKinematic = true;
        frog.Jump();
        Frames(park, 3);
        Assert.False(frog.landed);
        Frames(park, 3);
        Assert.True(frog.landed);
    }
}

public class FlowerTests
{
    [Fact]
    public void FlowersSpringWhileAPlayerIsNearAndSleepOtherwise()
    {
        Park park = Build();
        Frames(park, 1);
        // A flower without a water ring is picked, and the player is moved far away so the flower
        // can settle.
        FlowerScript flower = FlowerManager.instance.allFlowerScripts.First(f => !f.hasWaterCircle);
        Teleport(Player, new Vector3(-20f, 0.64f, 20f));
        Frames(park, 100);
        Assert.NotNull(flower.flowerTopTransform);
        Assert.True(Vector3.Distance(flower.flowerTopTransform.position, flower.topTargetTransform.position) < 0.1f);
        Assert.False(flower.flowerTopCollider.enabled);
        // With no player near, the top rests at its target, its collider is off and its rigidbody
        // is asleep.
        Assert.True(flower.flowerTopRigidbody.IsSleeping());

        StandAt(Player, flower.transform.position + new Vector3(-4f, 0f, 0f));
        Frames(park, 2);
        // A player 4 units away turns the top's collider on within two frames.
        Assert.True(flower.flowerTopCollider.enabled);
        flower.flowerTopTransform.position += new Vector3(0.5f, 0f, 0f);
        // a top turned round, as a collision turns it, springs back all the same
        flower.flowerTopTransform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Frames(park, 90);
        Assert.True(Vector3.Distance(flower.flowerTopTransform.position, flower.topTargetTransform.position) < 0.1f);

        Teleport(Player, new Vector3(-20f, 0.64f, 20f));
        Frames(park, 2);
        // Moving the player away turns the collider off again within two frames.
        Assert.False(flower.flowerTopCollider.enabled);

        // the pond's flower keeps its water ring on the water surface
        FlowerScript pondFlower = FlowerManager.instance.allFlowerScripts.First(f => f.hasWaterCircle);
        Assert.Equal(park.pond.position.y + 0.2f + 0.025f, pondFlower.waterCircleTransform.position.y, 3);
    }
}

public class PropTests
{
    [Fact]
    public void PropsArePushedLilyPadsSpringBackAndSticksAreScattered()
    {
        Park park = Build();
        Frames(park, 30);
        CanBePushed prop = CanBePushedManager.instance.allCanBePushedScripts[0];
        Transform visuals = prop.transform.Find("visuals");
        Teleport(Player, prop.transform.position + new Vector3(-1f, 0.64f, 0f));
        Frames(park, 60);
        // A dot below 0.999 against identity shows that the prop's visuals tilted once the
        // player's dog was placed beside the prop.
        Assert.True(Quaternion.Dot(visuals.rotation, Quaternion.identity) < 0.999f);

        SpringBackToOrigin pad = park.lilyPads[0];
        Vector3 origin = pad.targetTransform.position;
        pad.transform.position += new Vector3(1f, 0f, 0.5f);
        // turned round as well, it still springs back to where it started
        pad.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Frames(park, 300);
        // After 300 frames the pad is back within 0.2 of its target position.
        Assert.True(Vector3.Distance(pad.transform.position, origin) < 0.2f);

        // The park holds seven grabbables whose names start with stick.
        Assert.Equal(7, GrabbableManager.instance.allGrabbables.Count(g => g.gameObject.name.StartsWith("stick")));
    }

    [Fact]
    public void APropAwayFromPlayersStaysPut()
    {
        Park park = Build();
        Frames(park, 30);
        CanBePushed prop = CanBePushedManager.instance.allCanBePushedScripts[1];
        Transform visuals = prop.transform.Find("visuals");
        Teleport(Player, new Vector3(-20f, 0.64f, 20f));
        Frames(park, 1);
        Quaternion rotation = visuals.rotation;
        DogSphere ai = AIDogs[0];
        // Only an AI dog stands by this prop, and the player is far away.
        Teleport(ai, prop.transform.position + new Vector3(-1f, 0.64f, 0f));
        Frames(park, 60);
        // The rotation keeps a dot above 0.99999 with its earlier value, so an AI dog alone does
        // not push the prop.
        Assert.True(Quaternion.Dot(rotation, visuals.rotation) > 0.99999f);
    }
}
