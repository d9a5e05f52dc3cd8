/*
 * Checks the static helpers in BasicFunctions one at a time with fixed inputs: range mapping with
 * clamping, Chaikin smoothing, the spring step, lerping by distance, approximate comparison and
 * random picks from arrays. The assembly attribute below turns off xUnit's parallel runs for every
 * test class in the assembly, since the park tests share singletons such as GameManager.instance
 * and the static Engine state.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BasicFunctionsTests
{
    [Fact]
    public void ConvertRangeMapsAndClamps()
    {
        // 10 lies halfway through 0..20, so it maps to 0.5 in 0..1.
        Assert.Equal(0.5f, BasicFunctions.ConvertRange(10, 0, 20, 0, 1), 4);
        // 300 is past the old maximum 300 * 0.75 = 225, so the result is clamped to the new
        // maximum 1.
        Assert.Equal(1f, BasicFunctions.ConvertRange(300, 0, 300 * 0.75f, 0, 1), 4);
        // -3 is below the old minimum 0, so the result is clamped to 0.
        Assert.Equal(0f, BasicFunctions.ConvertRange(-3, 0, 12, 0, 1), 4);
        // a reversed new range, as CanBePushed passes it: 0 past the old maximum
        Assert.Equal(4f, BasicFunctions.ConvertRange(0f, 0f, 4f, 4f, 0f), 4);
        // 9 is past the old maximum 4, so it clamps to the reversed range's far end, 0.
        Assert.Equal(0f, BasicFunctions.ConvertRange(9f, 0f, 4f, 4f, 0f), 4);
    }

    [Fact]
    public void ChaikinKeepsTheEndsAndLengthensTheLine()
    {
        Vector3[] points = { Vector3.zero, new Vector3(1f, 1f, 0f), new Vector3(2f, 0f, 0f) };
        // One pass turns three points into six, and a second pass grows the array again while the
        // first and last points stay where they were.
        Vector3[] once = BasicFunctions.Chaikin(points);
        Vector3[] twice = BasicFunctions.Chaikin(once);

        Assert.Equal(6, once.Length);
        Assert.True(twice.Length > once.Length);
        Assert.Equal(points[0], twice[0]);
        Assert.Equal(points[2], twice[twice.Length - 1]);
        // corners are cut: no point rises as high as the middle corner
        Assert.All(once, p => Assert.True(p.y < 1f));
    }

    [Theory]
    [InlineData(0.01f, 0.1f, 0.5f, 0.925f)]
    [InlineData(0.01f, 0.875f, 0.5f, 0.9f)]
    [InlineData(0.01f, 0.75f, 0.5f, 0.9f)]
    [InlineData(0.01f, 0.25f, 0.5f, 0.925f)]
    [InlineData(0.01f, 0.5f, 0.5f, 0.875f)]
    public void SpringVectorSettlesOnAStillTarget(float spdMult, float maxSpd, float friction, float bouncyness)
    {
        Vector3 cur = Vector3.zero;
        Vector3 add = Vector3.zero;
        Vector3 target = new Vector3(3f, -2f, 1f);
        float start = Vector3.Distance(cur, target);
        float overshoot = 0f;
        // Each step feeds the returned velocity back in as add and moves cur by it, 2000 steps in
        // all.
        for (int i = 0; i < 2000; i++)
        {
            add = BasicFunctions.SpringVector(add, cur, target, spdMult, maxSpd, friction, bouncyness);
            Assert.True(add.magnitude <= maxSpd + 1E-05f);
            cur += add;
            // Since cur starts at the origin, a positive projection of cur - target onto the
            // target's direction means cur has gone past the target.
            overshoot = Mathf.Max(overshoot, Vector3.Dot(cur - target, target.normalized));
        }
        Assert.True(Vector3.Distance(cur, target) < 0.01f);
        // The start distance is sqrt(9 + 4 + 1), about 3.74, so the spring must overshoot by more
        // than 0 but by less than about 0.374.
        Assert.True(overshoot > 0f && overshoot < start * 0.1f);
    }

    [Fact]
    public void LerpByDistanceAndIsApproximately()
    {
        Vector3 a = new Vector3(1f, 0f, 0f);
        Vector3 b = new Vector3(1f, 0f, 4f);
        // a and b are 4 apart, so moving half that distance from a lands at z = 2.
        Assert.Equal(new Vector3(1f, 0f, 2f), BasicFunctions.LerpByDistance(a, b, Vector3.Distance(a, b) * 0.5f));
        // 1.5002 differs by 0.0002, which is inside 0.00025, while 1.501 differs by 0.001, which
        // is outside.
        Assert.True(BasicFunctions.IsApproximately(1.5f, 1.5002f, 0.00025f));
        Assert.False(BasicFunctions.IsApproximately(1.5f, 1.501f, 0.00025f));
    }

    [Fact]
    public void RandomPicksFromAnEmptyOrNullArrayAreNull()
    {
        Assert.Null(BasicFunctions.PickRandomObjectFromArray(new GameObject[0]));
        Assert.Null(BasicFunctions.PickRandomAudioClipFromArray(null));
        AudioClip clip = new AudioClip("only");
        Assert.Same(clip, BasicFunctions.PickRandomAudioClipFromArray(new[] { clip }));
    }
}
