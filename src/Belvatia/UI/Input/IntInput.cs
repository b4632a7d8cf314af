using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Belvatia.UI.Input
{
    /// <summary>
    /// An integer stepper: the '-' and '+' buttons step the value within [minValue, maxValue].
    /// Only the buttons raise onValueChanged; setting value from code does not.
    /// </summary>
    public class IntInput : MonoBehaviour
    {
        [SerializeField] Button buttonMinus;
        [SerializeField] Button buttonPlus;
        [SerializeField] TextMeshProUGUI textValue;

        public int minValue;
        public int maxValue = 10;

        int currentValue;

        public event Action<int> onValueChanged;

        public int value
        {
            get { return currentValue; }
            set { SetValueWithoutNotify(value); }
        }

        // Both buttons sit on one row, so each is reachable from the rows above and below.
        public List<Selectable> TopSelectables => new List<Selectable> { buttonMinus, buttonPlus };
        public List<Selectable> BottomSelectables => new List<Selectable> { buttonMinus, buttonPlus };
        public Selectable TopSelectable => buttonMinus;
        public Selectable BottomSelectable => buttonMinus;

        void Awake()
        {
            buttonMinus.onClick.AddListener(() => Step(-1));
            buttonPlus.onClick.AddListener(() => Step(1));
        }

        /// <summary>
        /// Called once the range and the starting value are set: clamps the value and shows it.
        /// </summary>
        public void Setup()
        {
            SetValueWithoutNotify(currentValue);
        }

        public void SetValueWithoutNotify(int input)
        {
            currentValue = Mathf.Clamp(input, minValue, maxValue);
            textValue.text = currentValue.ToString();
        }

        void Step(int delta)
        {
            var next = Mathf.Clamp(currentValue + delta, minValue, maxValue);
            if (next == currentValue)
                return;

            SetValueWithoutNotify(next);
            onValueChanged?.Invoke(currentValue);
        }
    }
}
