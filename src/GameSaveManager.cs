/*
 * Sets the aesIV and key fields of the generic save manager for GameSaveData before base.Awake
 * runs, and adds an editor context-menu entry that saves.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using Belvatia.Preferences;
using Belvatia.Save;

public class GameSaveManager : SaveDataManager<GameSaveData>
{
    protected override void Awake()
    {
        aesIV = "IV_PLACEHOLDER16";
        key = "KEY_PLACEHOLDER_";

        base.Awake();
    }

    [ContextMenu("Save")]
    private void Save_() => Save();
}
