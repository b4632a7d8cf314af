/*
 * Covers the screen with a single-colored image and tweens its alpha to hide or reveal everything
 * beneath. Awake builds an overlay canvas with a stretched image at runtime, and Start applies the
 * starting opacity. FadeIn and FadeOut share one tween field, so starting either one cancels
 * whichever fade is still running.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Belvatia.UI
{
    public class ScreenFader : MonoBehaviour
    {
        /// <summary>
        /// Read only in Awake, so changing it later does not move the canvas.
        /// </summary>
        public int canvasSortOrder = 100;
        
        public Color color = Color.black;

        /// <summary>
        /// True from the start of a fade until its OnComplete clears the tween.
        /// </summary>
        public bool IsFading => tween != null;

        /// <summary>
        /// When true, Start makes the image opaque so the scene begins hidden.
        /// </summary>
        public bool outInitially = true;
        
        public Ease fadeInEase = Ease.Linear;
        public float fadeInDuration = 1;
        public Ease fadeOutEase = Ease.Linear;
        public float fadeOutDuration = 1;
        
        Image fadeImage;
        Tween tween;

        void Awake()
        {
            var rootCanvasObject = new GameObject("Canvas");
            rootCanvasObject.transform.SetParent(transform);
            var rootCanvas = rootCanvasObject.AddComponent<Canvas>();
            rootCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            rootCanvas.sortingOrder = canvasSortOrder;

            var fadeImageObject = new GameObject("Image");
            fadeImageObject.transform.SetParent(rootCanvasObject.transform);
            
            fadeImage = fadeImageObject.AddComponent<Image>();

            // Anchors spanning 0 to 1 with a zero size delta stretch the image over the whole
            // canvas.
            var rect = fadeImageObject.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;
        }

        void Start()
        {
            fadeImage.color = GetColor(!outInitially);
        }

        public Color GetColor(bool transparent) => new Color(color.r, color.g, color.b, transparent ? 0 : 1);
        public void FadeIn() => FadeIn(null);
        public void FadeIn(Action doComplete)
        {
            // Killing without completing means the interrupted fade's callback never runs.
            tween?.Kill();
            // SetUpdate(true) runs the tween on unscaled time, so the fade still plays when
            // Time.timeScale is zero.
            tween = fadeImage.DOColor(GetColor(true), fadeInDuration)
                .OnComplete(() => {
                    tween = null;
                    // Disabling the transparent image stops it drawing and catching pointer input.
                    fadeImage.enabled = false;
                    doComplete?.Invoke();
                })
                .SetEase(fadeInEase)
                .SetUpdate(true);
        }
        
        public void FadeOut() => FadeOut(null);
        public void FadeOut(Action doComplete)
        {
            tween?.Kill();

            // Re-enabled before tweening because a finished FadeIn leaves the image disabled.
            fadeImage.enabled = true;
            tween = fadeImage.DOColor(GetColor(false), fadeOutDuration)
                .OnComplete(() => {
                    tween = null;
                    doComplete?.Invoke();
                })
                .SetEase(fadeOutEase)
                .SetUpdate(true);
        }
    }
}
