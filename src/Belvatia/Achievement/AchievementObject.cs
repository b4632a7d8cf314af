/*
 * A ScriptableObject asset holding one achievement ID; its methods pass the asset itself to
 * AchievementManager.Instance, which does all the checking and state changes.
 */
using Belvatia.Data.Singleton;
using UnityEngine;

namespace Belvatia.Achievement
{
    [CreateAssetMenu(menuName = "Belvatia/Create AchievementObject", fileName = "NewAchievementObject")]
    public class AchievementObject : ScriptableObject
    {
        [SerializeField] private string achievementId = "";
        public string AchievementId => achievementId;

        public bool IsUnlocked()
        {
            return AchievementManager.Instance.IsUnlocked(this);
        }

        public void Unlock()
        {
            AchievementManager.Instance.Unlock(this);
        }

        public void Clear()
        {
            AchievementManager.Instance.Clear(this);
        }
    }
}
