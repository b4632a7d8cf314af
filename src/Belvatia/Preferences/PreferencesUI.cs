/*
 * Builds the preferences screen from a PreferencesManager. SetupAsync clones one template row for
 * each bool, float and int setting, fills it from the saved value or the default, and wires its
 * control to notify the manager on every change. Each row also gets a SortInfo that holds its
 * selectables and a revert action. The SortInfo list, sorted by order, sets sibling order, builds
 * explicit up and down navigation, and drives the revert button. Labels come from LocalizationData
 * when useLocalization is set and are refreshed on language changes through UpdateAllLabels; the
 * Set…Externally methods change a control without firing its listener.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Belvatia.Data;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Belvatia.Preferences
{
    /// <summary>
    /// Have instances of preferences.
    /// The number of instances should be appropriately set (though it's used in a dynamic style).
    /// </summary>
    public class PreferencesUI : MonoBehaviour
    {
        /// <summary>
        /// One per setting row, holding what ordering, navigation and revert need. Bool and float
        /// rows put their single control into every selectable field; int rows take their top and
        /// bottom sets from the int input widget.
        /// </summary>
        public class SortInfo
        {
            public string ident;

            public Transform transform;
            
            // All selectables
            public List<Selectable> allSelectables;
            
            // Main top selectable
            public Selectable mainTopSelectable;
            
            // Top selectables
            public List<Selectable> topSelectables;
            
            // Main bottom selectable
            public Selectable mainBottomSelectable;
            
            // Bottom selectables
            public List<Selectable> bottomSelectables;
            
            /// <summary>
            /// Copied from the setting definition; rows are sorted ascending by it.
            /// </summary>
            public int order;

            // For the revert button when pressed.
            public System.Action revertAction;
        }


        [Header("Navigation")]
        // Set false if you want to enjoy standard automated navigation setup.
        public bool setupExplicitNavigation = true;


        /// <summary>
        /// Optional; when assigned, clicking it runs every row's revertAction in sorted order.
        /// </summary>
        [SerializeField]
        private Button revertButton;
        
        /// <summary>
        /// Read-only views keyed by setting ident; they are filled during SetupAsync and stay empty
        /// before it runs.
        /// </summary>
        public IReadOnlyDictionary<string, PreferencesBoolUI> BoolUIDict => boolUIDict;
        public IReadOnlyDictionary<string, PreferencesFloatUI> FloatUIDict => floatUIDict;
        public IReadOnlyDictionary<string, PreferencesIntUI> IntUIDict => intUIDict;

        private Dictionary<string, PreferencesBoolUI> boolUIDict = new Dictionary<string, PreferencesBoolUI>();
        private Dictionary<string, PreferencesFloatUI> floatUIDict = new Dictionary<string, PreferencesFloatUI>();
        private Dictionary<string, PreferencesIntUI> intUIDict = new Dictionary<string, PreferencesIntUI>();
        
        /// <summary>
        /// Parent for all cloned rows; sorting then reorders the rows among its children.
        /// </summary>
        [SerializeField]
        private RectTransform root;
        
        /// <summary>
        /// Each template is cloned once per setting of its type and deactivated after setup.
        /// </summary>
        [SerializeField]
        private PreferencesBoolUI boolUITemplate;
        
        [SerializeField]
        private PreferencesFloatUI floatUITemplate;
        
        [SerializeField]
        private PreferencesIntUI intUITemplate;

        /// <summary>
        /// When set, the first row's Up leads here, and this selectable's Down is pointed back at
        /// the first row. When it is null, Up from the first row wraps to the last row.
        /// </summary>
        public Selectable selectableAbove;

        /// <summary>
        /// Mirror of selectableAbove for the last row's Down; when it is null, Down wraps to the
        /// first row.
        /// </summary>
        public Selectable selectableBelow;

        /// <summary>
        /// Every built row in sorted order; navigation, revert, SelectTop and the selectable
        /// queries all walk this list.
        /// </summary>
        private List<SortInfo> sortInfos = new List<SortInfo>();


        [Header("Localization")]
        public bool useLocalization;

        /// <summary>
        /// Text group passed to LocalizationData.GetText, with the setting ident as the key.
        /// </summary>
        public string localizationTextGroup = "ui";


        public bool IsReady => isReady;
        /// <summary>
        /// didSetup blocks a second build as soon as setup starts, while isReady turns true only
        /// after every row exists.
        /// </summary>
        private bool didSetup;
        private bool isReady;


        /// <summary>
        /// The label listener is removed unless LocalizationState.IsShuttingDown is true, in which
        /// case LocalizationState.Instance is not touched.
        /// </summary>
        private void OnDestroy()
        {
            if (!LocalizationState.IsShuttingDown)
            {
                LocalizationState.Instance.OnLanguageChangedLate.RemoveListener(UpdateAllLabels);
            }
        }

        public async UniTask SetupAsync(PreferencesManager manager)
        {
            if (didSetup)
            {
                return;
            }
            // Set before the first await, so a second call made while the first is still waiting
            // returns at once instead of building duplicate rows.
            didSetup = true;

            if (useLocalization)
            {
                // Labels are read from LocalizationData below, so setup waits until it is ready;
                // destroying this object cancels the wait.
                await UniTask.WaitUntil(() => SingletonExisting<LocalizationData>.Instance.IsReady,
                    cancellationToken: this.GetCancellationTokenOnDestroy());
            }
            
            foreach (var def in manager.definition.boolSettings)
            {
                // A clone copies the template's active state, and the template may already be
                // inactive, so the row is switched on explicitly.
                var boolUI = Instantiate(boolUITemplate, root);
                boolUI.gameObject.SetActive(true);
                boolUI.gameObject.name = $"Preferences_bool_{def.ident}";
                
                var boolValue = def.defaultValue;
                // TryGetValue writes default(bool) to the out variable when the key is missing, so
                // the definition default is put back for unsaved settings.
                if (!manager.preferences.boolValues.TryGetValue(def.ident, out boolValue))
                {
                    boolValue = def.defaultValue;
                }
                boolUI.toggle.isOn = boolValue;

                var identCaptured = def.ident;
                // Every user change to the toggle is forwarded to the manager under this row's
                // ident.
                boolUI.toggle.onValueChanged.AddListener((isOn) =>
                    {
                        manager.NotifyBoolIsChanged(identCaptured, isOn);
                    });

                if (useLocalization)
                {
                    // An empty or missing localized text falls back to the raw ident.
                    var text = LocalizationData.Instance.GetText(localizationTextGroup, def.ident);
                    if (string.IsNullOrEmpty(text))
                    {
                        boolUI.label.text = def.ident;
                    }
                    else
                    {
                        boolUI.label.text = text;
                    }
                }
                else
                {
                    boolUI.label.text = def.ident;
                }

                // The indexer overwrites on a duplicate ident: the dictionary keeps the last row,
                // while both rows stay in sortInfos.
                boolUIDict[def.ident] = boolUI;
                
                // The toggle is the row's only control, so it serves as the top, the bottom and
                // the whole selectable set.
                var sortInfo = new SortInfo
                {
                    ident = def.ident,
                    transform = boolUI.transform,
                    order = def.order,

                    allSelectables = new List<Selectable>() { boolUI.toggle },
                    mainTopSelectable = boolUI.toggle,
                    topSelectables = new List<Selectable>() { boolUI.toggle },
                    mainBottomSelectable = boolUI.toggle,
                    bottomSelectables = new List<Selectable>() { boolUI.toggle },
                };

                var capturedDefaultValue = def.defaultValue;
                // Setting isOn fires the toggle's listener when the value actually changes, so the
                // manager may be notified twice; the explicit call notifies it even when the value
                // was already the default.
                sortInfo.revertAction = () =>
                {
                    boolUI.toggle.isOn = capturedDefaultValue;
                    manager.NotifyBoolIsChanged(identCaptured, capturedDefaultValue);
                };
                sortInfos.Add(sortInfo);
            }
            
            foreach (var def in manager.definition.floatSettings)
            {
                var floatUI = Instantiate(floatUITemplate, root);
                floatUI.gameObject.SetActive(true);
                floatUI.gameObject.name = $"Preferences_float_{def.ident}";

                var floatValue = def.defaultValue;
                // As with bools, a missing key takes the definition default rather than 0.
                if (!manager.preferences.floatValues.TryGetValue(def.ident, out floatValue))
                {
                    floatValue = def.defaultValue;
                }
                
                // The range is set before the value, because Slider clamps value to min and max.
                // With a template range of 0 to 1 and a saved 50 for a 0 to 100 setting, assigning
                // the value first would store 1.
                floatUI.slider.minValue = def.minValue;
                floatUI.slider.maxValue = def.maxValue;
                floatUI.slider.value = floatValue;
                
                var identCaptured = def.ident;
                floatUI.slider.onValueChanged.AddListener((value) =>
                {
                    manager.NotifyFloatIsChanged(identCaptured, value);
                });
                
                if (useLocalization)
                {
                    // The localized text is used as returned here; the ident fallback for empty
                    // text is applied only when UpdateAllLabels runs.
                    floatUI.label.text = LocalizationData.Instance.GetText(localizationTextGroup, def.ident);
                }
                else
                {
                    floatUI.label.text = def.ident;
                }
                
                floatUIDict[def.ident] = floatUI;
                
                var sortInfo = new SortInfo
                {
                    ident = def.ident,
                    transform = floatUI.transform,
                    order = def.order,

                    allSelectables = new List<Selectable>() { floatUI.slider },
                    mainTopSelectable = floatUI.slider,
                    topSelectables = new List<Selectable>() { floatUI.slider },
                    mainBottomSelectable = floatUI.slider,
                    bottomSelectables = new List<Selectable>() { floatUI.slider },
                };
                
                var capturedDefaultValue = def.defaultValue;
                sortInfo.revertAction = () =>
                {
                    floatUI.slider.value = capturedDefaultValue;
                    manager.NotifyFloatIsChanged(identCaptured, capturedDefaultValue);
                };
                sortInfos.Add(sortInfo);
            }

            foreach (var def in manager.definition.intSettings)
            {
                var intUI = Instantiate(intUITemplate, root);
                intUI.gameObject.SetActive(true);
                intUI.gameObject.name = $"Preferences_int_{def.ident}";

                var intValue = def.defaultValue;
                // A missing key takes the definition default, not 0.
                if (!manager.preferences.intValues.TryGetValue(def.ident, out intValue))
                {
                    intValue = def.defaultValue;
                }
                
                // As with the slider, the range is assigned before the value, and Setup runs after
                // both.
                intUI.intInput.minValue = def.minValue;
                intUI.intInput.maxValue = def.maxValue;
                
                intUI.intInput.value = intValue;
                intUI.intInput.Setup();

                var identCaptured = def.ident;
                // This is a C# delegate subscribed with +=, not a UnityEvent listener.
                intUI.intInput.onValueChanged += (value) =>
                {
                    manager.NotifyIntIsChanged(identCaptured, value);
                };

                if (useLocalization)
                {
                    intUI.label.text = LocalizationData.Instance.GetText(localizationTextGroup, def.ident);
                }
                else
                {
                    intUI.label.text = def.ident;
                }

                intUIDict[def.ident] = intUI;
                
                var sortInfo = new SortInfo
                {
                    ident = def.ident,
                    transform = intUI.transform,
                    order = def.order,
                };
                
                // All selectables is the top set followed by the bottom set. The main top and main
                // bottom selectables are the targets that neighbouring rows navigate to.
                sortInfo.allSelectables = new List<Selectable>();
                sortInfo.allSelectables.AddRange(intUI.intInput.TopSelectables);
                sortInfo.allSelectables.AddRange(intUI.intInput.BottomSelectables);
                sortInfo.mainTopSelectable = intUI.intInput.TopSelectable;
                sortInfo.topSelectables = intUI.intInput.TopSelectables;
                sortInfo.mainBottomSelectable = intUI.intInput.BottomSelectable;
                sortInfo.bottomSelectables = intUI.intInput.BottomSelectables;

                var capturedDefaultValue = def.defaultValue;
                sortInfo.revertAction = () =>
                {
                    // Assigning value here may or may not raise onValueChanged, depending on the
                    // int input widget, so the manager is notified explicitly as well.
                    intUI.intInput.value = capturedDefaultValue;
                    manager.NotifyIntIsChanged(identCaptured, capturedDefaultValue);
                };
                sortInfos.Add(sortInfo);
            }
            
            // Templates are hidden once cloning is done so they do not appear as extra rows; the
            // null checks skip unassigned templates.
            if (boolUITemplate != null)
            {
                boolUITemplate.gameObject.SetActive(false);
            }
            if (floatUITemplate != null)
            {
                floatUITemplate.gameObject.SetActive(false);
            }
            if (intUITemplate != null)
            {
                intUITemplate.gameObject.SetActive(false);
            }

            // Sorts ascending by order: orders 3, 1, 2 become 1, 2, 3. List.Sort is not stable, so
            // rows with equal order may end up in either sequence.
            sortInfos.Sort((a, b) => a.order - b.order);
            for (var i = 0; i < sortInfos.Count; i++)
            {
                // Row i moves to sibling index i, so the rows come first under root in sorted
                // order.
                sortInfos[i].transform.SetSiblingIndex(i);
            }
            
            // Must run after sorting, because neighbours are found by their index in sortInfos.
            SetupExplicitNavigation();

            // With no revert button assigned, nothing is wired and revert actions run only if
            // called elsewhere.
            revertButton?.onClick?.AddListener(() =>
            {
                foreach (var sortInfo in sortInfos)
                {
                    sortInfo.revertAction?.Invoke();
                }
            });
            
            // Keeps labels in step with later language changes; OnDestroy removes this listener
            // again.
            LocalizationState.Instance.OnLanguageChangedLate.AddListener(UpdateAllLabels);
            // Ready only now that every row exists, not while still waiting for localization.
            isReady = true;
        }

        /// <summary>
        /// For row i, each top selectable's Up goes to row i-1's main bottom, and each bottom
        /// selectable's Down goes to row i+1's main top. At either end the row links to
        /// selectableAbove or selectableBelow and points it back, or otherwise wraps around. With
        /// three rows and no outer selectables, Up from row 0 reaches row 2's main bottom and Down
        /// from row 2 reaches row 0's main top.
        /// </summary>
        void SetupExplicitNavigation()
        {
            if (!setupExplicitNavigation)
            {
                return;
            }

            for (var i = 0; i < sortInfos.Count; i++)
            {
                var sortInfo = sortInfos[i];
                
                foreach (var top in sortInfo.topSelectables)
                {
                    // Navigation is a struct, so it is copied, edited and assigned back; editing
                    // top.navigation in place would have no effect.
                    var topNavi = top.navigation;
                    // Explicit mode makes Unity follow only the selectOn targets set here instead
                    // of searching automatically.
                    topNavi.mode = Navigation.Mode.Explicit;
                    
                    if (i - 1 >= 0)
                    {
                        topNavi.selectOnUp = sortInfos[i - 1].mainBottomSelectable;
                    }
                    else if (selectableAbove != null)
                    {
                        topNavi.selectOnUp = selectableAbove;
                        
                        // When the first row has several top selectables, each one reassigns this
                        // link, so selectableAbove's Down ends at the last one in the list.
                        var aboveNavi = selectableAbove.navigation;
                        aboveNavi.selectOnDown = top;
                        selectableAbove.navigation = aboveNavi;
                    }
                    else
                    {
                        // ^1 indexes the last row, so Up from the first row wraps to the bottom of
                        // the list.
                        topNavi.selectOnUp = sortInfos[^1].mainBottomSelectable;    
                    }
                    
                    top.navigation = topNavi;
                }
                
                foreach (var bottom in sortInfo.bottomSelectables)
                {
                    var bottomNavi = bottom.navigation;
                    bottomNavi.mode = Navigation.Mode.Explicit;

                    if (i + 1 < sortInfos.Count)
                    {
                        bottomNavi.selectOnDown = sortInfos[i + 1].mainTopSelectable;
                    }
                    else if (selectableBelow != null)
                    {
                        bottomNavi.selectOnDown = selectableBelow;
                        
                        // As above: with several bottom selectables, selectableBelow's Up ends at
                        // the last one processed.
                        var belowNavi = selectableBelow.navigation;
                        belowNavi.selectOnUp = bottom;
                        selectableBelow.navigation = belowNavi;
                    }
                    else
                    {
                        bottomNavi.selectOnDown = sortInfos[0].mainTopSelectable;
                    }
                    
                    bottom.navigation = bottomNavi;
                }
            }
        }

        /// <summary>
        /// Gives every row's label its localized text, or the raw ident when useLocalization is off
        /// or the text is empty, for all three row types.
        /// </summary>
        private void UpdateAllLabels()
        {
            foreach (var kv in boolUIDict)
            {
                var text = useLocalization ?
                   LocalizationData.Instance.GetText(localizationTextGroup, kv.Key) :
                   null;
                if (string.IsNullOrEmpty(text))
                {
                    kv.Value.label.text = kv.Key;
                }
                else
                {
                    kv.Value.label.text = text;
                }
            }
            foreach (var kv in floatUIDict)
            {
                var text = useLocalization ?
                    LocalizationData.Instance.GetText(localizationTextGroup, kv.Key) :
                    null;
                if (string.IsNullOrEmpty(text))
                {
                    kv.Value.label.text = kv.Key;
                }
                else
                {
                    kv.Value.label.text = text;
                }
            }
            foreach (var kv in intUIDict)
            {
                var text = useLocalization ?
                    LocalizationData.Instance.GetText(localizationTextGroup, kv.Key) :
                    null;
                if (string.IsNullOrEmpty(text))
                {
                    kv.Value.label.text = kv.Key;
                }
                else
                {
                    kv.Value.label.text = text;
                }
            }
        }
        
        public void SetBoolValueExternally(string ident, bool value)
        {
            // Changes only the visible toggle without invoking its listener, so the manager is not
            // notified back. An ident with no row throws KeyNotFoundException.
            boolUIDict[ident].toggle.SetIsOnWithoutNotify(value);
        }

        public void SetFloatValueExternally(string ident, float value)
        {
            // Same as for bools: the slider moves without notifying the manager, and an unknown
            // ident throws.
            floatUIDict[ident].slider.SetValueWithoutNotify(value);
        }

        public void SetIntValueExternally(string ident, int value)
        {
            intUIDict[ident].intInput.SetValueWithoutNotify(value);
        }

        public void SelectTop()
        {
            // With no rows, for example before setup, there is nothing to select.
            if (sortInfos.Count == 0)
            {
                return;
            }
            
            sortInfos[0].mainTopSelectable.Select();
        }

        /// <summary>
        /// Lists each row's main top selectable, plus its main bottom one when it is a different
        /// control. A bool row followed by an int row with distinct ends yields toggle, int top,
        /// int bottom.
        /// </summary>
        public List<Selectable> GetSelectables()
        {
            var answer = new List<Selectable>();

            foreach (var sortInfo in sortInfos)
            {
                answer.Add(sortInfo.mainTopSelectable);
                if (sortInfo.mainTopSelectable != sortInfo.mainBottomSelectable)
                {
                    answer.Add(sortInfo.mainBottomSelectable);
                }
            }
            
            return answer;
        }

        // Perform an action for each selectables.
        // If a preferences is an integer, selectables contains both buttons (+ and -).
        public void ForEachSelectables(System.Action<string, IReadOnlyList<Selectable>> action)
        {
            // Rows are visited in sorted order, and the action receives each row's own list object
            // rather than a copy.
            foreach (var sortInfo in sortInfos)
            {
                action?.Invoke(sortInfo.ident, sortInfo.allSelectables);
            }
        }
    }
}
