/*
 * Shows one binding row in the rebinding list: the action name, the binding's current path as
 * readable text, and a mark when that path is overridden. Setup may be called again on the same
 * element; each call replaces the stored action and binding and refreshes the display, but the
 * click listener is added only on the first call. A click asks the manager to rebind, and the
 * callback updates the text and mark with the new path.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Belvatia.Input.UI
{
    public class InputRebindingsUIElement : MonoBehaviour
    {
        private InputActionsManager inputActionsManager;
        private InputAction action;
        private InputBinding binding;
        public Button button;
        [SerializeField]
        private Image overridedMark;
        [SerializeField]
        private TMP_Text textAction;
        [SerializeField]
        private TMP_Text textBinding;
        private bool initialized = false;
        
        public void Setup(InputActionsManager inputActionsManager, bool rebindable, InputAction action, InputBinding binding)
        {
            this.inputActionsManager = inputActionsManager;
            // Unrebindable bindings can still get an element when the list allows it, but the
            // button is disabled so no rebind can start from it.
            this.button.interactable = rebindable;
            this.action = action;
            this.binding = binding;
            // Update appearance
            UpdateContent();
            // Setup buttons
            if (!initialized)
            {
                // The listener reads the action and binding fields at click time, so later Setup
                // calls retarget it; the initialized flag stops repeated Setup calls from stacking
                // listeners that would start several rebinds per click.
                button.onClick.AddListener(() => {
                    inputActionsManager.Rebind(this.action, this.binding, (string newPath) => {
                        // Update binding text
                        textBinding.text = InputControlPath.ToHumanReadableString(newPath);
                        // Check if overrided 
                        SetOverridedMark(binding.path != newPath);
                    });
                });
            }
            initialized = true;
        }
        private void UpdateContent()
        {
            // Set action name
            string actionName = action.name;
            if (string.IsNullOrEmpty(binding.name))
            {
                textAction.text = actionName;
            }
            else
            {
                // Set binding name
                string bindingName = binding.name;
                // E.g. action "Move" with composite part "up" shows "Move - up".
                textAction.text = $"{actionName} - {bindingName}";
            }
            // Set binding label
            textBinding.text = InputControlPath.ToHumanReadableString(binding.effectivePath);
            // Check if overrided 
            SetOverridedMark(binding.path != binding.effectivePath);
        }
        public void SetOverridedMark(bool overrided)
        {
            overridedMark.enabled = overrided;
        }
    }
}
