/*
 * Shows a loading overlay while work is pending, tracked two ways: named entries added and removed
 * by StartLoading and EndLoading, and a counter raised around each task awaited through WithTask.
 * After every change, UpdateEnabledByTasks enables the component when either source is non-zero.
 * Enabling or disabling fades the CanvasGroup, and raycast blocking switches only once the fade
 * finishes. While enabled, Update spins the pivot and animates the image alphas.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Belvatia.UI
{
  public class LoadingUI : MonoBehaviour
  {
    [SerializeField]
    CanvasGroup canvasGroup;

    public float fadeDuration = 0.2f;

    [SerializeField]
    Transform pivotTransform;

    [HeaderAttribute("Image")]
    [SerializeField]
    AnimationCurve alphaCurve;

    public float animationSpeed = -120;
    public float alphaOffset = 0.3f;
    public float alphaSpeed = 1.0f;
    public List<Image> images;

    public bool isLoading = true;

    public void StartLoading(string taskName)
    {
      taskNames.Add(taskName);
      UpdateEnabledByTasks(taskName);
    }

    public void EndLoading(string taskName)
    {
      // List.Remove drops only the first matching name. A name started twice stays active until it
      // is ended twice, and ending an unknown name changes nothing.
      taskNames.Remove(taskName);
      UpdateEnabledByTasks(taskName);
    }

    List<string> taskNames = new List<string>();

    int taskCounter;
    

    void OnEnable()
    {
      canvasGroup.DOFade(1, fadeDuration).OnComplete(() =>
      {
        canvasGroup.blocksRaycasts = true;
      });
    }

    void OnDisable()
    {
      canvasGroup.DOFade(0, fadeDuration).OnComplete(() =>
      {
        canvasGroup.blocksRaycasts = false;
      });
    }

    void Update()
    {
      // Rotation comes from absolute time rather than being accumulated; with -120 the pivot turns
      // 120 degrees per second in the negative Z direction.
      pivotTransform.localRotation = Quaternion.Euler(0, 0, Time.time * animationSpeed);

      for (int i = 0; i < images.Count; i++)
      {
        // Each image samples the curve shifted by its index. With alphaOffset 0.3, the third image
        // (i = 2) reads the curve 0.6 ahead of the first, giving a travelling fade.
        images[i].color = new Color(1, 1, 1, alphaCurve.Evaluate(Time.time * alphaSpeed + alphaOffset * i));
      }
    }

    public async UniTask WithTask(UniTask task, string taskName = "")
    {
      taskCounter++;
      UpdateEnabledByTasks(taskName);
      // The counter is decremented even if the task throws or is cancelled, so the indicator
      // never stays on.
      try
      {
        await task;
      }
      finally
      {
        taskCounter--;
        UpdateEnabledByTasks(taskName);
      }
    }

    /// <summary>
    /// Same counting as the non-generic overload; the awaited result is passed through to the
    /// caller.
    /// </summary>
    public async UniTask<T> WithTask<T>(UniTask<T> task, string taskName = "")
    {
      taskCounter++;
      UpdateEnabledByTasks(taskName);
      try
      {
        return await task;
      }
      finally
      {
        taskCounter--;
        UpdateEnabledByTasks(taskName);
      }
    }

    void UpdateEnabledByTasks(string taskName = "")
    {
      this.enabled = taskNames.Count > 0 || taskCounter > 0;
      print($"LoadingUI.UpdateEnabledByTasks@{taskName} {enabled} = {taskNames.Count} || {taskCounter}");
    }
  }
}
