/*
 * Drives the player's dog with keyboard tokens and with an attached InControl InputDevice. The
 * tests measure walking, running, jumping, dashing, barking and the mouth, and they check that
 * jumps and dashes are refused in the air or in water and that movement stops while the park
 * closes. CameraTests follow the same dog's camera as it orbits on a rotate axis with a small dead
 * zone, zooms out near the two sport fields and is kept on the dog's side of the wall.
 */
using InControl;
using UnityEngine;
using Xunit;
using static ParkHelpers;

public class PlayerTests
{
    /// <summary>
    /// Returns how far the player's dog moved on the ground plane during the given frames, with
    /// height ignored.
    /// </summary>
    static float Moved(Park park, int frames, params string[] tokens)
    {
        Vector3 start = Player.myTransform.position;
        Frames(park, frames, tokens);
        return Vector3.Distance(Flat(start), Flat(Player.myTransform.position));
    }

    [Fact]
    public void ThePlayersDogWalksRelativeToTheCameraRunsJumpsDashesBarksAndOpensItsMouth()
    {
        Park park = Build();
        Frames(park, 60);
        Vector3 camForward = Flat(park.cameraScript.myTransform.forward).normalized;
        Vector3 start = Player.myTransform.position;
        float walked = Moved(park, 60, "Vertical0=1");
        // Forward input moves the dog along the camera's flat forward direction, within about 26
        // degrees.
        Assert.True(Vector3.Dot((Flat(Player.myTransform.position - start)).normalized, camForward) > 0.9f);
        float ran = Moved(park, 60, "Vertical0=1", "Run0");
        Assert.True(Player.running);
        // Running must cover at least 20% more ground than walking over the same 60 frames.
        Assert.True(ran > walked * 1.2f);

        Frames(park, 60);
        float groundY = Player.myTransform.position.y;
        Frames(park, 15, "Jump0");
        Assert.Equal(DogSphere.PhysicsState.Jump, Player.curPhysicsState);
        // Fifteen frames into the jump, the dog is more than 1 unit above where it stood.
        Assert.True(Player.myTransform.position.y > groundY + 1f);
        Frames(park, 150);
        Assert.Equal(DogSphere.PhysicsState.Normal, Player.curPhysicsState);
        Assert.True(Player.grounded);

        Vector3 before = Player.myTransform.position;
        Frames(park, 2, "Dash0");
        Assert.Equal(DogSphere.PhysicsState.Dash, Player.curPhysicsState);
        Frames(park, 60);
        Assert.True(Vector3.Distance(Flat(before), Flat(Player.myTransform.position)) > 1f);

        DogHead head = Player.myDogHead;
        Frames(park, 1, "Bark0");
        // A bark lifts the head's bark offset and starts the bark sound in the same frame; the
        // mouth opens one frame later and closes within 30.
        Assert.True(head.barkOffTarget.y > 0.1f);
        Assert.True(head.myBarkAudioSource.isPlaying);
        Frames(park, 1);
        Assert.True(Player.mouthOpen);
        Frames(park, 30);
        Assert.False(Player.mouthOpen);
        Frames(park, 2, "Mouth0");
        Assert.True(Player.mouthOpen);
        Assert.True(head.mouthOpenObject.activeSelf);
        Assert.False(head.mouthNormalObject.activeSelf);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void ThePadDrivesTheDogAndItsTriggerReplacesTheMouthButton()
    {
        Park park = Build();
        InputDevice pad = new InputDevice();
        InputManager.AttachDevice(pad);
        Frames(park, 60);
        // Once attached, the pad becomes the input device of the player's dog.
        Assert.Same(pad, Player.inputDeviceUse);

        pad.LeftStick.Y = 1f;
        Vector3 start = Player.myTransform.position;
        Frames(park, 60);
        Assert.True(Vector3.Distance(Flat(start), Flat(Player.myTransform.position)) > 1f);
        pad.RightTrigger.Set(true);
        Frames(park, 5);
        Assert.True(Player.running);
        pad.LeftStick.Y = 0f;
        pad.RightTrigger.Set(false);
        Frames(park, 60);

        // the keyboard's mouth button is overruled by the pad's released trigger
        Frames(park, 2, "Mouth0");
        // While the pad is in use, the mouth follows its left trigger, so Mouth0 alone leaves the
        // mouth shut.
        Assert.False(Player.mouthOpen);
        pad.LeftTrigger.Set(true);
        Frames(park, 2);
        Assert.True(Player.mouthOpen);
        pad.LeftTrigger.Set(false);

        // Action1 on the pad starts a jump.
        pad.Action1.Set(true);
        Frames(park, 5);
        Assert.Equal(DogSphere.PhysicsState.Jump, Player.curPhysicsState);
    }

    [Fact]
    public void NoJumpOrDashInTheAirOrInWater()
    {
        Park park = Build();
        Frames(park, 60);
        Frames(park, 10, "Jump0");
        Assert.Equal(DogSphere.PhysicsState.Jump, Player.curPhysicsState);
        // a dash asked for in the air is not taken
        Frames(park, 5, "Dash0");
        Assert.Equal(DogSphere.PhysicsState.Jump, Player.curPhysicsState);
        Assert.False(Player.wantsToDash);
        Frames(park, 150);

        // Placed one unit above the pond, the dog is in the water within 60 frames.
        Teleport(Player, park.pond.position + Vector3.up);
        Frames(park, 60);
        Assert.True(Player.inWater);
        Frames(park, 5, "Jump0");
        Frames(park, 5, "Dash0");
        Assert.Equal(DogSphere.PhysicsState.Normal, Player.curPhysicsState);
        // In water, neither a jump request nor a dash request is stored.
        Assert.False(Player.wantsToJump || Player.wantsToDash);
    }

    [Fact]
    public void InputStopsWhileTheParkCloses()
    {
        Park park = Build();
        Frames(park, 60);
        GameManager.instance.parkIsClosing = true;
        // With the park closing, 60 frames of forward input move the dog less than 0.1.
        Assert.True(Moved(park, 60, "Vertical0=1") < 0.1f);
    }
}

public class CameraTests
{
    [Fact]
    public void TheCameraFollowsOrbitsZoomsNearTheFieldsAndIsPushedOffTheWall()
    {
        Park park = Build();
        CameraScript cam = park.cameraScript;
        Frames(park, 120);
        Vector3 offset = cam.myTransform.position - Player.myTransform.position;
        // After 120 frames the camera sits 3 to 12 units from the dog.
        Assert.InRange(offset.magnitude, 3f, 12f);

        // orbit
        float around = cam.rotateAround;
        Frames(park, 30, "Rotate0=1");
        // Full rotate input for 30 frames must raise rotateAround by more than 100.
        Assert.True(cam.rotateAround > around + 100f);
        Frames(park, 120);
        Vector3 orbited = cam.myTransform.position - Player.myTransform.position;
        // A dot below 0.5 means the flat offset has turned by more than 60 degrees.
        Assert.True(Vector3.Dot(Flat(offset).normalized, Flat(orbited).normalized) < 0.5f);

        // zoom out near the football field and back
        Teleport(Player, GameManager.instance.voetbalveldBaseTransform.position + new Vector3(0f, 0.6f, -5f));
        Frames(park, 180);
        // Near voetbalveldBaseTransform the camera pulls back beyond 6.5, and back at the origin
        // it returns below 5.2.
        Assert.True(cam.DistanceAway > 6.5f);
        Teleport(Player, new Vector3(0f, 0.6f, 0f));
        Frames(park, 300);
        Assert.True(cam.DistanceAway < 5.2f);
        // and near the basketball court
        Teleport(Player, GameManager.instance.basketbalBaseTransform.position + new Vector3(5f, 0.6f, 0f));
        Frames(park, 180);
        Assert.True(cam.DistanceAway > 6.5f);
    }

    [Fact]
    public void TheCameraIsPushedOffAWallBetweenItAndTheDog()
    {
        Park park = Build();
        Frames(park, 60);
        CameraScript cam = park.cameraScript;
        // the camera looks from the -x, +z side: put the wall behind the dog
        Teleport(Player, new Vector3(-9f, 0.6f, 9.5f));
        Frames(park, 120);
        Vector3 p = cam.myTransform.position;
        Assert.True(p.z < park.wall.position.z, $"camera at {p}");
        // The line from half a unit above the dog to the camera must hit nothing on the wall layer
        // (the mask 1 << Park.wallLayer), so the wall does not block the view.
        Assert.True(Physics.Linecast(Player.myTransform.position + Vector3.up * 0.5f, cam.myTransform.position, 1 << Park.wallLayer) == false);
    }

    [Fact]
    public void SmallRotateInputIsIgnored()
    {
        Park park = Build();
        Frames(park, 30);
        float around = park.cameraScript.rotateAround;
        Frames(park, 60, "Rotate0=0.2");
        // Input of 0.2 leaves rotateAround exactly unchanged while 0.3 moves it, so the dead zone
        // ends between those two values.
        Assert.Equal(around, park.cameraScript.rotateAround);
        Frames(park, 10, "Rotate0=0.3");
        Assert.NotEqual(around, park.cameraScript.rotateAround);
    }
}
