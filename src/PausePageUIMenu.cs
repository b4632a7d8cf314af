/*
 * Wires the pause menu's buttons. Continue closes the PauseUI singleton, and Give Up asks through
 * the YesNoUI singleton, closing the pause screen and raising onGiveUp only on yes.
 */
using System;
using Belvatia.Data.Singleton;
using Belvatia.UI.TabPage;
using UnityEngine;
using UnityEngine.UI;
using Belvatia.Localization;

public class PausePageUIMenu : MonoBehaviour
{
    [SerializeField]
    private TabPageUI     tabPageUI;
    [SerializeField]
    private Button        buttonContinue;
    [SerializeField]
    private Button        buttonGiveup;
    [SerializeField]
    private LocalizedString stringGiveUp;

    public event Action onGiveUp;//ギブアップしたときに呼ばれる

    private void Awake()
    {
        buttonContinue.onClick.AddListener(() => 
        {
            SingletonExisting<PauseUI>.Instance.Close();
        });

        buttonGiveup.onClick.AddListener(() => 
        {
            SingletonExisting<YesNoUI>.Instance.Open(stringGiveUp.text, (yes) =>
            {
                if (yes)
                {
                    // Close runs before onGiveUp, so listeners see the pause screen already
                    // closed, unless a pending rebind makes Close return early.
                    SingletonExisting<PauseUI>.Instance.Close();
                    onGiveUp?.Invoke();
                }
            }, true, true);
        });
    }
}
