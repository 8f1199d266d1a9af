/*
 * Public entry points that clear achievement data or free chapter memory through the managers.
 */
using UnityEngine;

public class ClearData : MonoBehaviour
{
    public void CleanAchivementsData()
    {
        AchievementManager.CleanData();
    }

    public void FreeMemory()
    {
        ChapterManager.FreeMemory();
    }
}
