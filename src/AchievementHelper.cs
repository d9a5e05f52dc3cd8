using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records unlocked achievements; each id is unlocked and logged once.
/// </summary>
public static class AchievementHelper
{
    public static readonly HashSet<string> unlockedAchievements = new HashSet<string>();

    public static void UnlockAchievement(string _id)
    {
        if (unlockedAchievements.Add(_id))
        {
            Debug.Log("achievement unlocked: " + _id);
        }
    }
}
