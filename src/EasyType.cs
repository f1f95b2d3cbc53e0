using UnityEngine;

/// <summary>
/// Turns a linear factor into an eased one.
/// </summary>
public static class EasyType
{
    /// <summary>
    /// The eased factor for t from 0 to 1; t outside that range is clamped.
    /// </summary>
    public static float MatchedLerpType(LerpType lerpType, float t)
    {
        t = Mathf.Clamp01(t);

        if (lerpType == LerpType.EaseIn)
        {
            return t * t;
        }
        else if (lerpType == LerpType.EaseOut)
        {
            return 1 - (1 - t) * (1 - t);
        }
        else if (lerpType == LerpType.EaseInOut)
        {
            return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
        }

        return t;
    }
}
