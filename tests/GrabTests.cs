/*
 * Exercises the grab cycle through DogHead and GrabbableScript. Holding the Mouth0 token grabs the
 * nearest item and carries it kinematically, letting go drops it with physics back on, and a
 * cooldown blocks an instant regrab. Bones behave differently: they stay held when the mouth
 * closes and are then collected, which raises GameManager.instance.boneCount and removes them from
 * both manager lists.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ParkHelpers;

public class GrabTests
{
    /// <summary>
    /// Picks the grabbable whose GameObject name starts with prefix and lies nearest pos; First
    /// throws if no name matches.
    /// </summary>
    static GrabbableScript Nearest(string prefix, Vector3 pos) => GrabbableManager.instance.allGrabbables
        .Where(g => g.gameObject.name.StartsWith(prefix))
        .OrderBy(g => Vector3.Distance(g.myTransform.position, pos)).First();

    [Fact]
    public void TheDogGrabsAStickCarriesItAtItsMouthAndDropsItWithAToss()
    {
        Park park = Build();
        Frames(park, 60);
        GrabbableScript stick = Nearest("stick", Player.myTransform.position);
        DogHead head = Player.myDogHead;

        Frames(park, 30, "Mouth0");
        Assert.Same(stick, head.grabbableGrabbed);
        Assert.Same(head, stick.grabbedBy);
        Assert.True(head.grabbing && stick.fullyGrabbed);
        Frames(park, 60, "Mouth0", "Vertical0=1");
        // The carry point is 0.1125 ahead of the mouth along the face's forward direction, and the
        // stick must sit within 0.2 of it.
        Vector3 carried = head.myMouth.position + head.myFace.forward * 0.1125f;
        Assert.True(Vector3.Distance(carried, stick.myTransform.position) < 0.2f);
        Assert.True(stick.GetComponent<Rigidbody>().isKinematic);

        // Three frames without the Mouth0 token are enough for the drop.
        Frames(park, 3);
        Assert.False(head.grabbing);
        Assert.Null(head.grabbableGrabbed);
        Assert.False(stick.fullyGrabbed);
        Assert.False(stick.GetComponent<Rigidbody>().isKinematic);
        Assert.True(stick.GetComponent<CapsuleCollider>().enabled);
        Frames(park, 60);
        Assert.True(stick.myTransform.position.y < 0.5f);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void ADroppedItemCannotBeGrabbedAgainBeforeItsCooldown()
    {
        Park park = Build();
        Frames(park, 60);
        DogHead head = Player.myDogHead;
        Frames(park, 20, "Mouth0");
        GrabbableScript stick = head.grabbableGrabbed;
        Frames(park, 1);
        Assert.Null(head.grabbableGrabbed);
        // Ten frames after the drop the stick still refuses a grab, but within 30 more frames it
        // is taken again, so the cooldown is longer than ten frames and ends within about forty.
        Frames(park, 10, "Mouth0");
        Assert.False(stick.canBeGrabbed);
        Assert.Null(stick.grabbedBy);
        Frames(park, 30, "Mouth0");
        Assert.Same(stick, head.grabbableGrabbed);
    }

    [Fact]
    public void ABoneIsHeldCollectedAndCounted()
    {
        Park park = Build();
        Frames(park, 60);
        // a bone appears with dust and both of its sounds
        Assert.Equal(AudioManager.instance.boneClips0[0], GameManager.instance.mainAudioSource.clip);
        Assert.Equal(AudioManager.instance.boneAppearClips0[0], GameManager.instance.mainAudioSource2.clip);
        GrabbableScript bone = Nearest("bone", Vector3.zero);
        BoneScript boneScript = bone.GetComponent<BoneScript>();
        int bones = BoneManager.instance.allBoneScripts.Count;
        // The dog is put 0.4 above the bone and 1 behind it on z, close enough for the open mouth
        // to take it.
        Teleport(Player, bone.myTransform.position + new Vector3(0f, 0.4f, -1f));

        Frames(park, 20, "Mouth0");
        Assert.Same(bone, Player.myDogHead.grabbableGrabbed);
        // closing the mouth does not drop a bone
        Frames(park, 10);
        Assert.Same(bone, Player.myDogHead.grabbableGrabbed);
        Frames(park, 40);
        Assert.Null(Player.myDogHead.grabbableGrabbed);
        Assert.True(boneScript.doCollect);
        Assert.False(boneScript.fullyGrabbed);
        // Unity's == null is true for a destroyed object: the bone's GrabbableScript is already
        // gone here, while its BoneScript remains until collectDur frames have passed.
        Assert.True(bone == null);
        Assert.False(GameManager.instance.collectingBone);
        Frames(park, boneScript.collectDur + 2);

        Assert.Equal(1, GameManager.instance.boneCount);
        // Collection removes exactly one entry from the bone list.
        Assert.Equal(bones - 1, BoneManager.instance.allBoneScripts.Count);
        Assert.DoesNotContain(bone, GrabbableManager.instance.allGrabbables);
        Assert.True(boneScript == null);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void NoCollectionWithoutAHeldBone()
    {
        Park park = Build();
        Frames(park, 60);
        // one stale frame of redeeming starts nothing
        GameManager.instance.redeemingBone = true;
        Frames(park, 60);
        Assert.False(GameManager.instance.collectingBone);
        // holding a stick is not holding a bone
        Frames(park, 60, "Mouth0");
        Assert.NotNull(Player.myDogHead.grabbableGrabbed);
        Assert.False(GameManager.instance.collectingBone);
    }

    [Fact]
    public void AReleasedBoneIsNotReleasedAgainEveryStep()
    {
        Park park = Build();
        Frames(park, 60);
        GrabbableScript bone = Nearest("bone", Vector3.zero);
        BoneScript boneScript = bone.GetComponent<BoneScript>();
        Teleport(Player, bone.myTransform.position + new Vector3(0f, 0.4f, -1f));
        Frames(park, 15, "Mouth0");
        Assert.True(boneScript.fullyGrabbed);

        // GetKnocked releases the held bone at once, without waiting for a frame.
        Player.GetKnocked();
        Assert.False(boneScript.fullyGrabbed);
        Assert.Null(boneScript.grabbedBy);
        Frames(park, 2);
        // its grab cooldown runs from the release, not restarted every physics step
        int counter = boneScript.canBeGrabbedCounter;
        Frames(park, 5);
        // A counter that grew over five frames shows it is not reset on each physics step.
        Assert.True(boneScript.canBeGrabbedCounter > counter);
    }
}
