/*
 * When this item is selected by non-mouse input, tweens the ScrollRect content so the item comes
 * into view on the enabled axes. Init finds the parent ScrollRect, resets its anchored position
 * and finds the content by name among the ancestors. OnSelect compares the item's position with
 * the viewport corners and animates the content's anchored position over 0.3 seconds.
 */
using DG.Tweening;
using Belvatia.Input;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 選択された場合、ScrollRectのcontent のスクロールを 指定したポジションに移動する。
/// RectTransform が必要。
/// 
/// # 使い方
/// 1. ScrollRect の Content の子オブジェクトに ScrollRectSnapOnSelected を追加する。
/// 2. contentName に Content のオブジェクト名を指定する。
/// </summary>

[RequireComponent(typeof(RectTransform))]
public class ScrollRectSnapOnSelected : MonoBehaviour, UnityEngine.EventSystems.ISelectHandler
{
    private ScrollRect scrollRect;

    public string contentName = "Content";
    private RectTransform content;

    private RectTransform target;
    public bool axisX = false;
    public bool axisY = true;

    // ワールド空間で4つの角を得るために使うワーク
    Vector3[] corners = new Vector3[4];
    public Vector2 offset = Vector2.zero;

    private void Awake()
    {
        Init();
    }
    /// <summary>
    /// Init runs again in Start, repeating the lookups and the position reset after the scene's
    /// Awake calls have run.
    /// </summary>
    private void Start()
    {
        Init();
    }

    private void Init()
    {

        scrollRect = GetComponentInParent<ScrollRect>();

        if(scrollRect != null)
        {
            scrollRect.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
        
        target = GetComponent<RectTransform>();
        // GetComponentsInParent includes this object and walks upward, so the nearest object named
        // contentName wins. With no match, content stays null and OnSelect only logs a warning.
        RectTransform[] rects = GetComponentsInParent<RectTransform>();
        foreach(var rect in rects)
        {
            if(rect.name == contentName)
            {
                content = rect;
                break;
            }
        }
    }


    // ここでスクロールを発動させる。
    void UnityEngine.EventSystems.ISelectHandler.OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
    {
        if(ActiveInputDetector.Instance.IsMouseActive)
        {
            // マウスによる選択の時はなにもしない。
            return;
        }

        if(scrollRect == null)
        {
            Debug.LogWarning("scrollRect is null");
            return;
        }
        
        if( content== null)
        {
            Debug.LogWarning("content is null");
            return;
        }

        if(target == null)
        {
            Debug.LogWarning("target is null");
            return;
        }

        // 移動に必要な距離を出す。
        Vector2 diff = (Vector2)scrollRect.transform.InverseTransformPoint(content.position) -
                        (Vector2)scrollRect.transform.InverseTransformPoint(target.position);
        // diff is the content pivot minus the target pivot, both in the ScrollRect's local space.
        // Each new coordinate below starts from it.
        RectTransform rect = scrollRect.GetComponent<RectTransform>();
        Vector2 rectSize = rect.GetSize();

        // GetWorldCorners fills the array as bottom-left, top-left, top-right and bottom-right, so
        // index 0 gives the minimum corner and index 2 the maximum.
        rect.GetWorldCorners(corners);

        float rectMinX = corners[0].x;  // 左下
        float rectMinY = corners[0].y;

        float rectMaxX = corners[2].x;  // 右上
        float rectMaxY = corners[2].y;


        // An axis that is off, or a target already inside the viewport on that axis, keeps the
        // content's current coordinate.
        float x = content.anchoredPosition.x;

        if(axisX)
        {
            // Left of the viewport, x becomes diff.x plus target.GetSize().x plus offset.x. Past
            // the right edge, it becomes diff.x plus the viewport's GetSize().x, minus the
            // target's, minus offset.x.
            if( target.position.x < rectMinX)
            {           
                x = diff.x + target.GetSize().x + offset.x;
            }
            else if(target.position.x + target.GetSize().x > rectMaxX)
            {
                
                x = diff.x + rectSize.x - target.GetSize().x - offset.x;
            }
        }


        float y = content.anchoredPosition.y;
        if (axisY)
        {
            // Below the bottom edge, y is diff.y minus the viewport's GetSize().y, plus the
            // target's, plus offset.y. Above the top edge, y is diff.y minus the target's
            // GetSize().y minus offset.y.
            if (target.position.y - target.GetSize().y < rectMinY)
            {
                y = diff.y - rectSize.y + target.GetSize().y + offset.y; ;
            }
            else if (target.position.y > rectMaxY)
            {

                y = diff.y - target.GetSize().y - offset.y;
            }
        }

        // SetUpdate(true) runs the tween on unscaled time, so it still plays while Time.timeScale
        // is 0.
        content.DOAnchorPos(new Vector2(x, y), 0.300f)
            .SetEase(Ease.OutCubic)
            .SetUpdate(true);
    }
}
