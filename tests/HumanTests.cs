/*
 * Follows the HumanSphere pair, whose upper body holds a ball in its first hand and, when a
 * player's dog is in range, winds up and throws it toward that dog. The lower body tracks
 * closestDog and the ball it just threw, and a knocked human returns to Normal and Roam. Dogs
 * cannot take the ball while the human holds it.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ParkHelpers;

public class HumanTests
{
    /// <summary>
    /// Stands the player's dog distance units along +x from the lower body.
    /// </summary>
    static void NearHuman(Park park, float distance)
    {
        StandAt(Player, park.humanLower.myTransform.position + new Vector3(distance, 0f, 0f));
    }

    [Fact]
    public void TheHumanWindsUpAndThrowsTheBallTowardTheDog()
    {
        Park park = Build();
        Frames(park, 60);
        HumanSphere upper = park.humanUpper;
        Assert.True(park.humanLower.grounded);
        Assert.Equal(2, upper.handTransforms.Count);
        Assert.True(Vector3.Distance(park.heldBall.myTransform.position, upper.handTransforms[0].position) < 0.05f);
        Assert.True(park.heldBall.GetComponent<Rigidbody>().isKinematic);

        NearHuman(park, 5f);
        // The AI dogs are moved far off and 3 units apart, so the player's dog is the closest dog.
        for (int i = 0; i < AIDogs.Count; i++)
        {
            Teleport(AIDogs[i], new Vector3(20f + i * 3f, 0.64f, 20f));
        }
        Frames(park, 200);
        Assert.Same(park.heldBall, upper.humanGrabbableGrabbing);
        // The wind-up lasts beyond the first 200 frames, and up to 150 more are allowed for the
        // release.
        for (int i = 0; i < 150 && upper.humanGrabbableGrabbing != null; i++)
        {
            Frames(park, 1);
        }
        Assert.Null(upper.humanGrabbableGrabbing);
        Assert.Null(park.heldBall.humanGrabbedBy);
        Assert.Same(park.heldBall, park.humanLower.humanGrabbableJustThrown);
        Assert.True(upper.justThrewBallCounter < upper.justThrewBallDur);
        Rigidbody ball = park.heldBall.GetComponent<Rigidbody>();
        Assert.False(ball.isKinematic);
        Assert.Same(Player, park.humanLower.closestDog);
        Vector3 toDog = Flat(Player.myTransform.position - park.heldBall.myTransform.position).normalized;
        Frames(park, 2);
        Assert.True(ball.velocity.y > 0f);
        // A dot above 0.9 keeps the ball's ground heading within about 26 degrees of the direction
        // to the dog.
        Assert.True(Vector3.Dot(Flat(ball.velocity).normalized, toDog) > 0.9f);

        Frames(park, 60);
        Assert.True(park.heldBall.myTransform.position.y < 0.5f);
        Assert.True(Vector3.Distance(park.heldBall.myTransform.position, upper.myTransform.position) > 2f);
        // An AI dog placed 4 units from the landed ball switches to Chase within two frames.
        Teleport(AIDogs[0], park.heldBall.myTransform.position + new Vector3(0f, 0.5f, 4f));
        Frames(park, 2);
        Assert.Same(park.heldBall, AIDogs[0].grabbableChasing);
        Assert.Equal(DogSphere.AIState.Chase, AIDogs[0].curAIState);
        Assert.Empty(Engine.errors);

        // an upper body turned round, as a collision turns it, springs back onto its target
        upper.myTransform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Frames(park, 60);
        Assert.True(Vector3.Distance(upper.myTransform.position, upper.topTargetTransform.position) < 0.1f);
    }

    [Fact]
    public void AKnockedHumanGetsUpAfterKnockedDur()
    {
        Park park = Build();
        Frames(park, 30);
        park.humanLower.GetKnocked();
        // The human is still knocked after 200 frames and back up after 260, so the knocked time
        // falls between the two.
        Frames(park, 200);
        Assert.Equal(HumanSphere.PhysicsState.Knocked, park.humanLower.curPhysicsState);
        Frames(park, 60);
        Assert.Equal(HumanSphere.PhysicsState.Normal, park.humanLower.curPhysicsState);
        Assert.Equal(HumanSphere.AIState.Roam, park.humanLower.curAIState);
    }

    [Fact]
    public void NoThrowWithoutAPlayersDogInRangeAndTheWindUpRestarts()
    {
        Park park = Build();
        Frames(park, 60);
        NearHuman(park, 11f);
        // At 11 units no throw happens, even after 400 frames.
        Frames(park, 400);
        Assert.NotNull(park.humanUpper.humanGrabbableGrabbing);

        NearHuman(park, 5f);
        Frames(park, 200);
        NearHuman(park, 11f);
        // Five frames out of range between two 200-frame spells prevent the throw, so the wind-up
        // starts over; 120 more frames then finish it.
        Frames(park, 5);
        NearHuman(park, 5f);
        Frames(park, 200);
        Assert.NotNull(park.humanUpper.humanGrabbableGrabbing);
        Frames(park, 120);
        Assert.Null(park.humanUpper.humanGrabbableGrabbing);
    }

    [Fact]
    public void DogsCannotGrabAHeldBall()
    {
        Park park = Build();
        Frames(park, 60);
        NearHuman(park, 1.5f);
        Frames(park, 60, "Mouth0");
        // The held ball is the dog's closest grabbable, yet because humanGrabbedBy is set the dog
        // cannot grab it.
        Assert.Same(park.heldBall, Player.closestGrabbable);
        Assert.Null(Player.myDogHead.grabbableGrabbed);
        Assert.Same(park.humanUpper, park.heldBall.humanGrabbedBy);
    }
}
