/*
 * A MonoBehaviour component that declares no members of its own.
 */
using UnityEngine;

namespace Belvatia.Achievement
{
    public class AchievementTester : MonoBehaviour
    {
    }
}
