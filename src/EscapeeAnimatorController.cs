/*
 * Forwards the escapee's running state to the Animator's IsRunning bool.
 */
using UnityEngine;

/// <summary>
/// 脱走者のビジュアルコントローラクラス
/// </summary>
public class EscapeeAnimatorController : MonoBehaviour
{
    [SerializeField] private Animator animator;

    /// <summary>
    /// 走っている時のアニメーション（手足の運動）を設定する
    /// </summary>
    public void SetRunning(bool running)
    {
        animator.SetBool( "IsRunning", running );
    }
}
