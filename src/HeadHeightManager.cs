/*
 * Tracks the player's head height, easing it toward a standing or crouching target for one second
 * after each crouch toggle, while forceCrouch overrides the eased value with the crouching height.
 * Setup supplies the two heights, CallMeOnCrouchToggled stamps the toggle time, and Update must be
 * called each frame on that same clock.
 */
using UnityEngine;

internal class HeadHeightManager
{
    private float currentHeadHeight;

    /// <summary>
    /// Starts at 0, so Update eases during the first second of the clock even before any toggle.
    /// </summary>
    private float timeCrouchToogled;

    private float headHightOnCrouchToggled;

    public bool forceCrouch;

    public void Setup(float standingHeight, float crouchingHeight)
    {
        headHeightWhenStanding = standingHeight;
        headHeightWhenCrouching = crouchingHeight;
    }

    // 頭の高さの設定
    private float headHeightWhenStanding = 1.4f;
    private float headHeightWhenCrouching = 0.7f;

    /// <summary>
    /// Field initializers run before this, so the start height is the default 1.4. A later Setup
    /// does not move currentHeadHeight, which only changes through Update.
    /// </summary>
    public HeadHeightManager()
    {
        currentHeadHeight = headHeightWhenStanding;
        headHightOnCrouchToggled = currentHeadHeight;
    }

    /// <summary>
    /// 現在の頭の高さを返す。
    /// </summary>
    public float GetHeadHeight()
    {
        if (forceCrouch)
        {
            return headHeightWhenCrouching;
        }
        return currentHeadHeight;
    }

    public void CallMeOnCrouchToggled(float time)
    {
        timeCrouchToogled = time;
        headHightOnCrouchToggled = currentHeadHeight;
    }

    /// <summary>
    /// 更新処理：しゃがみ状態の時間に応じて目標高さに向かって補間。
    /// </summary>
    public void Update(bool isCrouching,float time)
    {
        // しゃがみトグルから1 秒経過していないか
        if (time - timeCrouchToogled < 1f)
        {
            // 目標の高さへ滑らかに補間
            float targetHeight = isCrouching ? headHeightWhenCrouching : headHeightWhenStanding;
            // Each call closes 20% of the remaining gap. For example, 1.4 toward 0.7 gives 1.26
            // and then 1.148. Easing is counted per call, and once a second has passed since the
            // toggle the height stays wherever it reached.
            currentHeadHeight = Mathf.Lerp(currentHeadHeight, targetHeight, 0.2f);
        }
    }
}
