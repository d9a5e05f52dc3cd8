using UnityEngine;

/// <summary>
/// Small helpers shared by most scripts.
/// </summary>
public static class BasicFunctions
{
    /// <summary>
    /// Maps value from the old range onto the new one, clamped to the new range.
    /// </summary>
    public static float ConvertRange(float _value, float _oldMin, float _oldMax, float _newMin, float _newMax)
    {
        float result = _newMin + ((_value - _oldMin) / (_oldMax - _oldMin)) * (_newMax - _newMin);

        return Mathf.Clamp(result, Mathf.Min(_newMin, _newMax), Mathf.Max(_newMin, _newMax));
    }

    public static bool IsApproximately(float _a, float _b, float _tolerance)
    {
        return Mathf.Abs(_a - _b) <= _tolerance;
    }

    /// <summary>
    /// The point _x along the line from _a toward _b.
    /// </summary>
    public static Vector3 LerpByDistance(Vector3 _a, Vector3 _b, float _x)
    {
        return _a + (_x * (_b - _a).normalized);
    }

    /// <summary>
    /// One pass of Chaikin corner cutting on an open line; both ends are kept.
    /// </summary>
    public static Vector3[] Chaikin(Vector3[] _points)
    {
        Vector3[] result = new Vector3[_points.Length * 2];
        int last = _points.Length - 1;

        result[0] = _points[0];
        for (int i = 0; i < last; i++)
        {
            result[(i * 2) + 1] = Vector3.Lerp(_points[i], _points[i + 1], 0.25f);
            result[(i * 2) + 2] = Vector3.Lerp(_points[i], _points[i + 1], 0.75f);
        }
        result[result.Length - 1] = _points[last];

        return result;
    }

    /// <summary>
    /// The next step of a damped spring moving _cur toward _target: the pull grows with the
    /// distance times _spdMult, _bouncyness keeps that much of the motion each step, _friction
    /// brakes a step that moves away from the target, and no step is longer than _maxSpd.
    /// </summary>
    public static Vector3 SpringVector(Vector3 _add, Vector3 _cur, Vector3 _target, float _spdMult, float _maxSpd, float _friction, float _bouncyness)
    {
        Vector3 dif = _target - _cur;

        _add += dif * _spdMult;
        _add *= _bouncyness;

        if (Vector3.Dot(_add, dif) < 0f)
        {
            _add *= _friction;
        }

        return Vector3.ClampMagnitude(_add, _maxSpd);
    }

    /// <summary>
    /// Null for an empty or null array.
    /// </summary>
    public static GameObject PickRandomObjectFromArray(GameObject[] _array)
    {
        if (_array == null || _array.Length == 0)
        {
            return null;
        }

        return _array[Random.Range(0, _array.Length)];
    }

    public static AudioClip PickRandomAudioClipFromArray(AudioClip[] _array)
    {
        if (_array == null || _array.Length == 0)
        {
            return null;
        }

        return _array[Random.Range(0, _array.Length)];
    }
}
