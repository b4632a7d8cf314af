/*
 * Loads ResultScene when the closing credit raises OnFinished or when the input detector's start
 * event fires.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Belvatia.UI;


public class CreditScene : MonoBehaviour
{
    [SerializeField] ClosingCredit closingCredit;

    void Start()
    {
        closingCredit.OnFinished += OnFinished;
        GeneralInputDetector.Instance.onStart += OnFinished;
    }

    void OnFinished() => SceneManager.LoadScene("ResultScene");
}
