using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Belvatia.Input.UI
{
    public class InputRebindingsUI : MonoBehaviour
    {
        [SerializeField]
        private InputActionsManager inputActionsManager;
        [SerializeField]
        private TMP_Text textMessage;
        [SerializeField]
        private Transform root;
        [Header("Prefabs")]
        [SerializeField]
        private GameObject prefabHeader;
        [SerializeField]
        private InputRebindingsUIElement prefabElement;
        [Header("Properties")]
        public bool setupOnStart = true;
        public bool makeElementIfUnrebindable = false;
        private bool didSetup = false;
        public List<ControlSchemeHeaderInfo> controlSchemeHeaderInfoList;
        private Dictionary<string, InputRebindingsUIElement> elementDict = new();

        [System.Serializable]
        public class ControlSchemeHeaderInfo
        {
            public string controlSchemeName = "keymouse";
            public string headerName = "Keyboard & Mouse";
        };
        
        private async void Start()
        {
            // Call OnBindingStatusChanged when binding status is changed
            inputActionsManager.onBindingStatusChanged.AddListener(OnBindingStatusChanged);
            // Call setup if needed
            if (setupOnStart)
            {
                // The manager's actions are read in Setup, so the list is built only after the
                // manager reports ready; the listener above is added first so status changes
                // during that wait still reach the message text.
                await UniTask.WaitUntil(() => inputActionsManager.IsReady);
                Setup();
            }
        }
        private void OnDestroy()
        {
            // Remove listener when destroyed
            inputActionsManager.onBindingStatusChanged.RemoveListener(OnBindingStatusChanged);
        }

        /// <summary>
        /// Builds one header per scheme followed by that scheme's binding rows, all under root in
        /// list order; a second call is ignored because of didSetup.
        /// </summary>
        public void Setup()
        {
            // Don't setup if already did
            if (didSetup)
            {
                return;
            }

            // Make header and elements for each control scheme
            foreach (ControlSchemeHeaderInfo controlSchemeHeaderInfo in controlSchemeHeaderInfoList)
            {
                // Make header
                if (prefabHeader != null)
                {
                    // The header is created only when a prefab is assigned; rows are still made
                    // without one.
                    GameObject instance = GameObject.Instantiate(prefabHeader);
                    instance.transform.SetParent(root);
                    // Setup
                    TMP_Text textHeader = instance.GetComponentInChildren<TMP_Text>();
                    if (textHeader != null)
                    {
                        textHeader.text = controlSchemeHeaderInfo.headerName;
                    }
                }
                // Make elements for each action
                foreach (InputAction action in inputActionsManager.Actions)
                {
                    // Make elements for each binding with specified control scheme
                    foreach (InputBinding binding in action.bindings)
                    {
                        // Only bindings whose groups string exactly equals the scheme name get a
                        // row, so a binding shared by several schemes (for example
                        // "keymouse;gamepad") is skipped here.
                        if (binding.groups == controlSchemeHeaderInfo.controlSchemeName)
                        {
                            // Make Binding UI
                            MakeOrUpdateBindingElementUI(action, binding);
                        }
                    }
                }
            }
            // Flag
            didSetup = true;
        }
        private void MakeOrUpdateBindingElementUI(InputAction action, InputBinding binding)
        {
            // Find the control
            InputControl control = InputSystem.FindControl(binding.path);
            // Check if it is rebindable.
            bool rebindable = false;
            if (control != null)
            {
                // If the control is not a Vector2 composite, it is rebindable.
                rebindable = (control?.layout != "Vector2");
            }
            // Don't make element if unrebindable and the option doesn't permit.
            if (!makeElementIfUnrebindable && !rebindable)
            {
                return;
            }
            // Update if the element has already existed.
            string dictKey = MakeDictKey(action, binding);
            // Existing rows are reused by key, so calling this again only refreshes text and the
            // button state and never duplicates rows.
            if (elementDict.ContainsKey(dictKey))
            {
                elementDict[dictKey].Setup(inputActionsManager, rebindable, action, binding);
                return;
            }
            // Make a binding element
            InputRebindingsUIElement instance = GameObject.Instantiate(prefabElement);
            instance.transform.SetParent(root);
            // Instantiating without a parent and then reparenting can leave a scale inherited from
            // the layout, so it is reset to one.
            instance.transform.localScale = Vector3.one;
            // Setup
            instance.Setup(inputActionsManager, rebindable, action, binding);
            elementDict[dictKey] = instance;
        }
        /// <summary>
        /// Key is action name, binding name and groups, e.g. "Move@up@keymouse". Two bindings of
        /// one action with the same name and groups share a key, so only the first gets a row.
        /// </summary>
        private string MakeDictKey(InputAction action, InputBinding binding)
        {
            return action.name + "@" + binding.name + "@" + binding.groups;
        }

        /// <summary>
        /// Refreshes every row from the current binding values, building the list first if Setup
        /// has not run.
        /// </summary>
        [ContextMenu("UpdateAllBindingElement")]
        public void UpdateAllBindingElement()
        {
            // Setup if not yet
            if (!didSetup)
            {
                Setup();
            }

            // Update all binding
            foreach (ControlSchemeHeaderInfo controlSchemeHeaderInfo in controlSchemeHeaderInfoList)
            {
                // Update elements for each action
                foreach (InputAction action in inputActionsManager.Actions)
                {
                    // Update binding elements for each binding
                    foreach (InputBinding binding in action.bindings)
                    {
                        if (binding.groups == controlSchemeHeaderInfo.controlSchemeName)
                        {
                            // Update Binding UI
                            MakeOrUpdateBindingElementUI(action, binding);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Shows the waiting prompt while a rebind is in progress and clears it otherwise.
        /// </summary>
        private void OnBindingStatusChanged()
        {
            if (textMessage != null)
            {
                textMessage.text = inputActionsManager.IsWaitingRebind ? "Waiting for your input" : "";
            }
        }
    }
}
