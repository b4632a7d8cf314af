/*
 * Loads, edits and saves the game's preference values, keeping the Preferences dictionaries, the
 * PreferencesUI and the event listeners in step. Setup first awaits the UI's own setup, then
 * LoadFromFile fills every key with its definition default and overlays the saved JSON. Notify
 * calls write one value, raise its typed event and set IsChanged. ReflectPreferencesToGame pushes
 * every stored value to the UI and raises the events for all of them. SaveToFile and LoadFromFile
 * both clear IsChanged.
 */
using UnityEngine;
using Belvatia.UI;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Belvatia.Platform;
using System;
namespace Belvatia.Preferences
{
    /// <summary>
    /// ゲームの設定をセーブ・復元するクラスです。
    /// 
    /// This class saves and restores preferences of the game.
    /// </summary>
    public class PreferencesManager : MonoBehaviour
    {
        public event Action<string, bool> OnBoolChanged;
        public event Action<string, float> OnFloatChanged;
        public event Action<string, int> OnIntChanged;

        public bool setupOnStart;

        public PreferencesDefinition definition;

        public string saveIdentifier = "preferences.txt";
        public Preferences preferences = new Preferences();

        [SerializeField] private PreferencesUI preferencesUI;

        /// <summary>
        /// Set before the first await in SetupAsync, so a second call made while the UI is still
        /// setting up returns at once; it is never reset, so setup runs once per component.
        /// </summary>
        private bool didSetup;

        private bool isChanged;
        public bool IsChanged => isChanged;
        [ContextMenu("Print Preferences")]
        private void PrintPreferences()
        {
            this.preferences.DebugPrint();
        }

        private void Start()
        {
            if (this.setupOnStart) 
            {
                this.Setup();
            }
        }

        /// <summary>
        /// Fire-and-forget: this returns before loading finishes, so the dictionaries may still be
        /// empty right after the call.
        /// </summary>
        public void Setup()
        {
            SetupAsync().Forget();
        }

        [ContextMenu("Setup")]
        public async UniTaskVoid SetupAsync()
        {
            if (didSetup) return;
            didSetup = true;

            // The UI must be built before loading, because ReflectPreferencesToGame hands every
            // value to it.
            await this.preferencesUI.SetupAsync(this);
            this.LoadFromFile();
        }

        [ContextMenu("Save to file")]
        public void SaveToFile()
        {
            // Serializes the whole Preferences object, meaning its three dictionaries, as indented
            // JSON under saveIdentifier.
            string json = JsonConvert.SerializeObject(this.preferences, Formatting.Indented);
            IO.WriteText(saveIdentifier, json);
            isChanged = false;
        }
        
        [ContextMenu("Load from file")]
        public void LoadFromFile()
        {
            bool exists = IO.Exists(saveIdentifier);
            // Defaults go in first, so when a file exists listeners receive two rounds of events:
            // the defaults, then the saved values.
            this.RestoreFromPreset();
            if (exists)
            {
                string json = IO.ReadText(saveIdentifier);
                // Read into the defaults just restored, so a setting missing from an older file keeps its default.
                JsonConvert.PopulateObject(json, this.preferences);
                
                this.ReflectPreferencesToGame();
            }
            isChanged = false;
        }

        /// <summary>
        /// Overwrites only the keys named in the definition; keys already present but absent from
        /// the definition stay. IsChanged is not touched.
        /// </summary>
        public void RestoreFromPreset()
        {
            foreach (var def in this.definition.boolSettings)
            {
                this.preferences.boolValues[def.ident] = def.defaultValue;
            }
            foreach (var def in this.definition.floatSettings)
            {
                this.preferences.floatValues[def.ident] = def.defaultValue;
            }
            foreach (var def in this.definition.intSettings)
            {
                this.preferences.intValues[def.ident] = def.defaultValue;
            }
            this.ReflectPreferencesToGame();
        }

        /// <summary>
        /// Stores the value even for an ident missing from the definition, then notifies listeners;
        /// the change stays in memory until SaveToFile.
        /// </summary>
        public void NotifyBoolIsChanged(string ident, bool value)
        {
            this.preferences.boolValues[ident] = value;
            this.OnBoolChanged?.Invoke(ident, value);
            this.isChanged = true;
        }

        public void NotifyFloatIsChanged(string ident, float value)
        {
            this.preferences.floatValues[ident] = value;
            this.OnFloatChanged?.Invoke(ident, value);
            this.isChanged = true;
        }
        public void NotifyIntIsChanged(string ident, int value)
        {
            this.preferences.intValues[ident] = value;
            this.OnIntChanged?.Invoke(ident, value);
            this.isChanged = true;
        }

        /// <summary>
        /// For each stored key, updates the UI control and then raises the event; IsChanged is left
        /// as it is.
        /// </summary>
        public void ReflectPreferencesToGame()
        {
            foreach(var pair in this.preferences.boolValues)
            {
                this.preferencesUI.SetBoolValueExternally(pair.Key, pair.Value);
                this.OnBoolChanged?.Invoke(pair.Key, pair.Value);
            }
            
            foreach(var pair in this.preferences.floatValues)
            {
                this.preferencesUI.SetFloatValueExternally(pair.Key, pair.Value);
                this.OnFloatChanged?.Invoke(pair.Key, pair.Value);
            }
            
            foreach(var pair in this.preferences.intValues)
            {
                this.preferencesUI.SetIntValueExternally(pair.Key, pair.Value);
                this.OnIntChanged?.Invoke(pair.Key, pair.Value);
            }
        }


    }
}
