/*
 * Shows an on/off state by enabling or disabling a single Image. The isOn setter updates it
 * immediately, and Awake applies the starting value.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ON/OFF表示
/// </summary>
public class OnOffUI : MonoBehaviour
{
    [SerializeField]
    private Image dot;

    private bool _isOn = false;
    public bool isOn
    {
        get
        {
            return _isOn;
        }
        set
        {
            _isOn = value;

            dot.enabled = _isOn;
        }
    }

    private void Awake()
    {
        dot.enabled = isOn;
    }
}
