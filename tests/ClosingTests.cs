/*
 * Drives the park through its closing: a Cancel token sets GameManager.instance.parkIsClosing, the
 * transition's _CircleSize shrinks below zero, and the engine quits while the dogs stand still.
 * The sound tests at the end call AudioManager.instance.PlaySound directly, then let a jump and a
 * falling ball pick clips from the manager's clip arrays.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ParkHelpers;

public class ClosingTests
{
    [Fact]
    public void CancelClosesTheParkAndTheGameQuits()
    {
        Park park = Build();
        Frames(park, 200);
        Frames(park, 1, "Cancel");
        Assert.True(GameManager.instance.parkIsClosing);
        // Dog positions are taken right after Cancel, so the later check can show that forward
        // input no longer moves any dog.
        Vector3[] dogs = DogManager.instance.frontDogSpheres.Select(d => d.myTransform.position).ToArray();
        Frames(park, 60, "Vertical0=1");
        // Sixty frames in, the circle must already be below its full radius, which shows the
        // closing transition has begun.
        Assert.True(park.transition.PostProcessMat.GetFloat("_CircleSize") < park.transition.maxRadius - 0.1f);
        Frames(park, 600);
        Assert.True(Engine.hasQuit);
        Assert.True(park.transition.PostProcessMat.GetFloat("_CircleSize") < 0f);
        // 200 + 1 + 60 + 600 = 861 frames were asked for, so a lower frame count shows that not
        // all of them ran after the quit.
        Assert.True(Time.frameCount < 861);
        // nobody walks on: neither the player's dog nor the AI's
        Assert.All(DogManager.instance.frontDogSpheres, d => Assert.True(Vector3.Distance(Flat(d.myTransform.position), Flat(dogs[DogManager.instance.frontDogSpheres.IndexOf(d)])) < 1f));
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void AQuitIsNeverUndoneByALaterReset()
    {
        Park park = Build();
        Frames(park, 200);
        Frames(park, 1, "Cancel");
        Frames(park, 30);
        // A Reset issued in the middle of the close, followed by another Cancel, must not stop the
        // quit.
        park.transition.Reset(false, 2f, false, "", false);
        Frames(park, 30, "Cancel");
        Frames(park, 500);
        Assert.True(Engine.hasQuit);
        Assert.True(park.transition.goIn);
    }
}

public class SoundTests
{
    [Fact]
    public void PlaySoundPicksPitchAndVolumeInTheirRangesAndANullSourcePlaysNothing()
    {
        Park park = Build();
        Frames(park, 1);
        AudioSource source = GameManager.instance.mainAudioSource;
        AudioClip clip = AudioManager.instance.popClips0[1];
        // PlaySound chooses pitch and volume at random, so twenty calls test the ranges more than
        // once.
        for (int i = 0; i < 20; i++)
        {
            AudioManager.instance.PlaySound(source, clip, 0.5f, 0.7f, 0.125f, 0.15f);
            Assert.InRange(source.pitch, 0.5f, 0.7f);
            Assert.InRange(source.volume, 0.125f, 0.15f);
            Assert.Same(clip, source.clip);
            Assert.True(source.isPlaying);
        }
        // A null source must simply return without throwing.
        AudioManager.instance.PlaySound(null, clip, 0.5f, 0.7f, 0.125f, 0.15f);
        // A null clip leaves the source's earlier clip in place and its pitch inside the earlier
        // 0.5..0.7 range, not 2..3.
        AudioManager.instance.PlaySound(source, null, 2f, 3f, 2f, 3f);
        Assert.Same(clip, source.clip);
        Assert.InRange(source.pitch, 0.5f, 0.7f);
    }

    [Fact]
    public void AJumpPopsAndABallBouncesOnItsOwnSource()
    {
        Park park = Build();
        Frames(park, 60);
        Frames(park, 2, "Jump0");
        AudioSource movement = Player.myMovementAudioSource;
        Assert.Contains(movement.clip, AudioManager.instance.popClips0);

        BallScript ball = park.freeBall.GetComponent<BallScript>();
        Assert.Null(ball.myMainAudioSource.clip);
        Frames(park, 100);
        // Dropped from 1.5 above the player, the ball lands and bounces, which plays a ball clip
        // on the ball's own source.
        ball.myTransform.position = Player.myTransform.position + Vector3.up * 1.5f;
        Frames(park, 30);
        Assert.Contains(ball.myMainAudioSource.clip, AudioManager.instance.ballClips0);
        Assert.InRange(ball.myMainAudioSource.pitch, 0.2f, 0.4f);
    }
}
