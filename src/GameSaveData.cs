/*
 * Records which game modes have been cleared and the best, meaning lowest, clear time for each
 * mode.
 */
using Belvatia.Save;
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

[Serializable]
public class GameSaveData
{

    public HashSet<GameMode> clearedModeSet = new HashSet<GameMode>();
    public Dictionary<GameMode, float> timeRecordDict = new Dictionary<GameMode, float>();

    /// <summary>
    /// ゲームクリアをこのデータにセットする。
    /// モードごとに最良のタイムを保存した場合は true を返し、そうでなければ false を返す。
    /// </summary>
    /// <param name="mode">プレイしたモード</param>
    /// <param name="time">クリア時間</param>
    public bool ClearGame(GameMode mode, float time)
    {
        // The mode counts as cleared even when the time is not a new record.
        clearedModeSet.Add(mode);

        var updated = false;

        if (timeRecordDict.TryGetValue(mode, out var oldTime))
        {
            // Only a strictly lower time replaces the record: with an old time of 120, a new 95
            // replaces it, while an equal 120 or a slower 130 keeps 120 and returns false.
            if (time < oldTime)
            {
                timeRecordDict[mode] = time;
                updated = true;
            }
        }
        else
        {
            timeRecordDict[mode] = time;
            updated = true;
        }

        return updated;
    }
}
