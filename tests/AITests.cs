/*
 * Drives a built park frame by frame through the ParkHelpers functions and checks the state the
 * dogs reach. AITests covers AI dogs roaming, following a stronger odour, chasing and fleeing with
 * a ball, ignoring sticks, and lunging at a dog that holds a ball. KnockTests covers dashing into
 * a dog, the item it drops and how hard that item is thrown, getting back up, and the knock and
 * void achievements. Each test starts from its own Build() and moves dogs with Teleport rather
 * than by steering them.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ParkHelpers;

public class AITests
{
    [Fact]
    public void AIDogsRoamFollowChaseSitAndBark()
    {
        Park park = Build();
        Frames(park, 10);
        // Start positions are kept in AIDogs order, so IndexOf(d) later finds each dog's own
        // start.
        Vector3[] starts = AIDogs.Select(d => d.myTransform.position).ToArray();
        bool barked = false, followed = false, sat = false;
        // 120 rounds of 10 frames each, so 1200 frames. The three flags stay true once any dog has
        // shown the behaviour in any round.
        for (int i = 0; i < 120; i++)
        {
            Frames(park, 10);
            // A dog counts as barking while its barkCounter is below barkDur.
            barked |= AIDogs.Any(d => d.barkCounter < d.barkDur);
            followed |= AIDogs.Any(d => d.curAIState == DogSphere.AIState.Follow);
            sat |= AIDogs.Any(d => d.myBackSphere.curPhysicsState == DogSphere.PhysicsState.Sit);
        }
        Assert.True(barked && followed && sat);
        // At least one dog must end more than 3 units from its start, measured on the flattened
        // positions so that height is ignored. All dogs must keep x within -17 to 17.
        Assert.Contains(AIDogs, d => Vector3.Distance(Flat(d.myTransform.position), Flat(starts[AIDogs.IndexOf(d)])) > 3f);
        Assert.All(AIDogs, d => Assert.InRange(d.myTransform.position.x, -17f, 17f));

        // a free ball within range is chased, grabbed and fled with
        DogSphere chaser = AIDogs.First(d => d.curAIState != DogSphere.AIState.Chase);
        Teleport(chaser, park.freeBall.myTransform.position + new Vector3(3f, 0.4f, 0f));
        Frames(park, 5);
        Assert.Equal(DogSphere.AIState.Chase, chaser.curAIState);
        Assert.Same(park.freeBall, chaser.grabbableChasing);
        // This waits up to 60 rounds of 5 frames (300 frames) and stops as soon as the head holds
        // something.
        for (int i = 0; i < 60 && chaser.myDogHead.grabbableGrabbed == null; i++)
        {
            Frames(park, 5);
        }
        Assert.Same(park.freeBall, chaser.myDogHead.grabbableGrabbed);
        // with a dog near, it flees with the ball
        Teleport(Player, chaser.myTransform.position + new Vector3(2f, 0f, 0f));
        Frames(park, 1);
        Assert.Equal(DogSphere.AIState.Flee, chaser.curAIState);
        Frames(park, 60);
        // After 60 frames the chaser must have opened a gap of more than 3 units from the player
        // and still hold the ball.
        Assert.True(Vector3.Distance(Player.myTransform.position, chaser.myTransform.position) > 3f);
        Assert.Same(park.freeBall, chaser.myDogHead.grabbableGrabbed);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void ADogFollowsAStrongerOdourOneLevelDeep()
    {
        Park park = Build();
        Frames(park, 5);
        DogSphere a = AIDogs[0], b = AIDogs[1], c = AIDogs[2];
        // b has the strongest odour (50), so a (10) is expected to follow b. b must not follow
        // anyone in return.
        a.odorStrength = 10f;
        b.odorStrength = 50f;
        c.odorStrength = 5f;
        Player.odorStrength = 1f;
        Teleport(a, new Vector3(20f, 0.6f, 20f));
        Teleport(b, new Vector3(22f, 0.6f, 20f));
        Teleport(c, new Vector3(-20f, 0.6f, -20f));
        Frames(park, 3);
        Assert.Equal(DogSphere.AIState.Follow, a.curAIState);
        Assert.Contains(a, b.myFollowers);
        Assert.NotEqual(DogSphere.AIState.Follow, b.curAIState);

        // c finds only a, who follows b already: nobody leads two levels deep
        Teleport(c, a.myTransform.position + new Vector3(0f, 0f, -2f));
        // b is moved away so that a, who follows b, is the only dog near c. The follow must not
        // chain from c to a to b.
        Teleport(b, new Vector3(28f, 0.6f, 28f));
        Frames(park, 3);
        Assert.DoesNotContain(c, a.myFollowers);
        Assert.NotEqual(DogSphere.AIState.Follow, c.curAIState);

        // a knocked follower leaves its leader, and follows again once it is up
        Teleport(c, new Vector3(-20f, 0.6f, -20f));
        // The asserts come right after this call with no frames between them, so leaving the
        // leader's myFollowers happens inside GetKnocked itself.
        a.GetKnocked();
        Assert.DoesNotContain(a, b.myFollowers);
        // 160 frames is also the wait the knock test uses for a knocked dog to be back in Normal.
        Frames(park, 160);
        Teleport(a, b.myTransform.position + new Vector3(-2f, 0f, 0f));
        Frames(park, 3);
        Assert.Equal(DogSphere.AIState.Follow, a.curAIState);
        Assert.Contains(a, b.myFollowers);
    }

    [Fact]
    public void OnlyBallsAreChased()
    {
        Park park = Build();
        Frames(park, 30);
        DogSphere dog = AIDogs.First(d => d.curAIState != DogSphere.AIState.Chase);
        GrabbableScript stick = GrabbableManager.instance.allGrabbables.First(g => g.myGrabType == GrabbableScript.GrabType.Misc && g.GetComponent<MiscGrabObject>() != null && g.myTransform.position.x > 1f && g.myTransform.position.x < 3f);
        Teleport(dog, stick.myTransform.position + new Vector3(0f, 0.4f, 1.5f));
        Frames(park, 30);
        Assert.NotEqual(DogSphere.AIState.Chase, dog.curAIState);
        Assert.Null(dog.myDogHead.grabbableGrabbed);
    }

    [Fact]
    public void AnAIDogLungesAtADogHoldingItsBall()
    {
        Park park = Build();
        Frames(park, 30);
        Teleport(Player, park.freeBall.myTransform.position + new Vector3(0f, 0.4f, -1f));
        Frames(park, 20, "Mouth0");
        Assert.Same(park.freeBall, Player.myDogHead.grabbableGrabbed);
        DogSphere dog = AIDogs.First(d => d.curAIState != DogSphere.AIState.Chase);
        bool dashed = false;
        // The dog is put back 1.5 units beside the player every frame because it may move off.
        // There are at most 100 tries, and the loop stops at the first frame the dog is in Dash.
        for (int i = 0; i < 100 && !dashed; i++)
        {
            Teleport(dog, Player.myTransform.position + new Vector3(1.5f, 0f, 0f));
            Frames(park, 1, "Mouth0");
            dashed = dog.curPhysicsState == DogSphere.PhysicsState.Dash;
        }
        Assert.True(dashed);
        Assert.Equal(DogSphere.AIState.Chase, dog.curAIState);
    }
}

public class KnockTests
{
    /// <summary>
    /// Stands an AI dog face to face with the player's dog, a dash ahead of it, with item in its
    /// mouth, and dashes into it until the knock drops the item (during a physics step).
    /// </summary>
    static DogSphere DashIntoADogHolding(Park park, GrabbableScript item)
    {
        DogSphere other = AIDogs[0];
        Vector3 fwd = Player.myTransform.forward;
        // The other dog stands 1 unit ahead of the player. Its back sphere is 0.45 units further
        // along fwd, and it is turned to face back along -fwd, so the two meet head on.
        Teleport(other, Player.myTransform.position + fwd * 1f);
        other.myBackSphere.myTransform.position = other.myTransform.position + fwd * 0.45f;
        other.myTransform.rotation = Quaternion.LookRotation(-fwd);
        other.myBackSphere.myTransform.rotation = other.myTransform.rotation;
        DogHead otherHead = other.myDogHead;
        item.Grab(ref otherHead);
        item.SetFullyGrabbed(true);
        Rigidbody itemBody = item.GetComponent<Rigidbody>();
        // Dash0 is passed for up to 30 single frames. The loop stops once the item's Rigidbody has
        // any velocity, which is taken as the knock having dropped it.
        for (int i = 0; i < 30 && itemBody.velocity == Vector3.zero; i++)
        {
            Frames(park, 1, "Dash0");
        }
        return other;
    }

    [Fact]
    public void ADashIntoADogKnocksItOverAndItGetsUp()
    {
        Park park = Build();
        Frames(park, 60);
        // it carries a stick that it drops, tossed no harder than at 60 frames a second
        GrabbableScript stick = GrabbableManager.instance.allGrabbables.First(g => g.GetComponent<MiscGrabObject>() != null && g.myGrabType == GrabbableScript.GrabType.Misc);
        DogSphere other = DashIntoADogHolding(park, stick);
        Rigidbody stickBody = stick.GetComponent<Rigidbody>();
        // The stick's flat speed must be at least 0.1 and at most 0.5 × 0.5 / mass. For a mass of
        // 1 that limit is 0.25.
        Assert.InRange(Flat(stickBody.velocity).magnitude, 0.1f, 0.5f * 0.5f / stickBody.mass);

        Assert.Equal(DogSphere.PhysicsState.Knocked, other.curPhysicsState);
        Assert.Equal(DogSphere.AIState.Knocked, other.curAIState);
        Assert.True(other.myDogHead.eyesKnockedObject.activeSelf);
        Assert.Null(other.myDogHead.grabbableGrabbed);
        Assert.Contains(AudioManager.instance.knockedClips0, c => c == other.myCartoonAudioSource.clip);
        Assert.Contains("ACHIEVEMENT_KNOCK", AchievementHelper.unlockedAchievements);

        Frames(park, 160);
        Assert.Equal(DogSphere.PhysicsState.Normal, other.curPhysicsState);
        Assert.NotEqual(DogSphere.AIState.Knocked, other.curAIState);
        Assert.False(other.myDogHead.eyesKnockedObject.activeSelf);
    }

    [Fact]
    public void AFrogDroppedInAKnockHopsNoHarderThanAtSixtyFrames()
    {
        Park park = Build();
        Frames(park, 60);
        FrogScript frog = FrogManager.instance.allFrogScripts[0];
        DogSphere other = DashIntoADogHolding(park, frog.GetComponent<GrabbableScript>());
        // with a dog near, the hop is 1.375 long
        Assert.Equal(DogSphere.PhysicsState.Knocked, other.curPhysicsState);
        // The upper bound is 1.375 × 400 / 60 / mass. For a mass of 1 that is about 9.17, and the
        // speed must also be at least 3.
        Assert.InRange(frog.myRigidbody.velocity.magnitude, 3f, 1.375f * 400f / 60f / frog.myRigidbody.mass);
    }

    [Fact]
    public void NoKnockWithoutADash()
    {
        Park park = Build();
        Frames(park, 60);
        DogSphere other = AIDogs[0];
        // The dog is placed 1.6 units and then 0.5 units ahead, and no Dash0 is passed in either
        // case. Being close alone must neither knock it nor unlock any achievement.
        Teleport(other, Player.myTransform.position + Player.myTransform.forward * 1.6f);
        Frames(park, 10);
        Teleport(other, Player.myTransform.position + Player.myTransform.forward * 0.5f);
        Frames(park, 10);
        Assert.NotEqual(DogSphere.PhysicsState.Knocked, other.curPhysicsState);
        Assert.Empty(AchievementHelper.unlockedAchievements);
    }

    [Fact]
    public void TheKnockedPlayerGetsUpAndTheVoidIsUnlockedOnce()
    {
        Park park = Build();
        Frames(park, 60);
        Player.GetKnocked();
        // After 100 frames the player is still knocked, and by 160 frames in all it is Normal
        // again.
        Frames(park, 100);
        Assert.Equal(DogSphere.PhysicsState.Knocked, Player.curPhysicsState);
        Frames(park, 60);
        Assert.Equal(DogSphere.PhysicsState.Normal, Player.curPhysicsState);

        Teleport(Player, new Vector3(200f, -150f, 0f));
        Frames(park, 10);
        // The list must hold exactly ACHIEVEMENT_VOID. This shows the void is unlocked once, and
        // that calling GetKnocked directly unlocked nothing.
        Assert.Equal(new[] { "ACHIEVEMENT_VOID" }, AchievementHelper.unlockedAchievements);
    }
}
