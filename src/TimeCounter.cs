/*
 * Timer that adds scaled frame time while counting and pushes the total to GameUI every frame.
 * Pausing keeps the value, and StartCount resumes from it.
 */
using Belvatia.Data.Singleton;
using UnityEngine;

public class TimeCounter : Singleton<TimeCounter>
{
    private bool isCounting;
    
    public float time;

    protected override void Awake()
    {
        base.Awake();
        if (IsDestoyed)
            return;

    }

    void Update()
    {
        if (!isCounting)
            return;

        time += Time.deltaTime;
        GameUI.Instance.SetTimeRecord(time);
    }

    public void StartCount()
    {
        isCounting = true;
    }

    public void PauseCount()
    {
        isCounting = false;
    }

    public float GetTime()
    {
        return time;
    }
}
