/*
 * Starts the park and checks its state after the first frames: the manager singletons exist, the
 * transition circle has opened to maxRadius, and four dogs stand on their legs. Each dog is a
 * front sphere, with a back sphere and a head that both target it. Turned-round heads spring back,
 * and a head with no target sphere still draws without errors.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ParkHelpers;

public class ParkStartTests
{
    [Fact]
    public void TheParkStartsAndTheCircleOpens()
    {
        Park park = Build();
        Frames(park, 300);

        Assert.Empty(Engine.errors);
        Assert.NotNull(GameManager.instance);
        Assert.NotNull(AudioManager.instance);
        Assert.NotNull(GrabbableManager.instance);
        Assert.NotNull(BallManager.instance);
        Assert.NotNull(BoneManager.instance);
        // Once the opening has finished, _CircleSize matches maxRadius to three decimals.
        Assert.Equal(park.transition.maxRadius, park.transition.PostProcessMat.GetFloat("_CircleSize"), 3);
        Assert.Equal(DepthTextureMode.Depth, Camera.main.depthTextureMode);
        Assert.False(Engine.hasQuit);
    }

    [Fact]
    public void DogsAreBuiltWiredAndStandOnTheirLegs()
    {
        Park park = Build();
        Frames(park, 120);

        Assert.Equal(4, DogManager.instance.frontDogSpheres.Count);
        // Four dogs give eight spheres, because each dog has a front sphere and a back sphere.
        Assert.Equal(8, DogManager.instance.allDogSpheres.Count);
        Assert.Single(DogManager.instance.playerFrontSpheres);
        Assert.Equal(1, GameManager.instance.playerCount);
        foreach (DogSphere dog in DogManager.instance.frontDogSpheres)
        {
            Assert.Equal(dog, dog.myBackSphere.targetSphere);
            Assert.Equal(dog, dog.myDogHead.targetSphere);
            Assert.True(dog.myBackSphere.hasTail);
            // the tail is drawn to its sprung end
            Assert.Equal(dog.myBackSphere.tailPointEndCur, dog.myBackSphere.tailLine.GetPosition(1));
            Assert.Equal(2, dog.myLegs.Count);
            Assert.Equal(2, dog.myBackSphere.myLegs.Count);
            Assert.True(dog.grounded);
            // the AI dog waiting by the human sits on its back sphere
            Assert.True(dog.myBackSphere.grounded || dog.myBackSphere.curPhysicsState == DogSphere.PhysicsState.Sit);
            Assert.InRange(dog.myTransform.position.y, 0.3f, 1f);
            Assert.True(dog.myDogHead.myTransform.position.y > dog.myTransform.position.y);
        }
        // a head turned round, as a collision turns it, springs back above its dog all the same
        Player.myDogHead.myTransform.rotation = Quaternion.Euler(0f, 180f, 0f);
        // Thirty frames of walking and sixty at rest give the head time to settle back on
        // headTargetTransform.
        Frames(park, 30, "Vertical0=1");
        Frames(park, 60);
        Assert.True(Vector3.Distance(Player.myDogHead.myTransform.position, Player.myDogHead.headTargetTransform.position) < 0.1f);
        Assert.Equal(Player, park.cameraScript.dogSphereFollow);
        Assert.True(Vector3.Distance(park.cameraScript.myTransform.position, Player.myTransform.position) < 15f);
        // AI dogs get random looks
        Assert.True(AIDogs.Select(d => d.myRadius).Distinct().Count() > 1);

        // a head left without a target sphere still draws its ears and tongue
        DogHead loose = PrefabManager.instance.SpawnPrefabAsGameObject(PrefabManager.instance.dogHead0[0], new Vector3(-20f, 2f, 20f), Quaternion.identity).GetComponent<DogHead>();
        loose.hasTongue = true;
        Frames(park, 5);
        Assert.Empty(Engine.errors);
        Assert.NotEqual(Vector3.zero, loose.earLines[0].GetPosition(1));
    }
}
