/*
 * Tracks whether the keyboard and mouse or some other device was used last, loads saved binding
 * overrides from a colon-separated text file, and turns bindings into display names through
 * InputAtlasMapper. SetupAsync must finish before use: it copies the action lists, waits a frame,
 * finds the mouse and keyboard by device name, waits for IO to be ready, loads overrides, attaches
 * the device detector and only then sets IsReady. A dictionary keyed by action, groups and binding
 * name feeds the display lookups, and it is rebuilt after each load or override removal and
 * updated after each rebind. Rebind disables the actions while listening and reports its waiting
 * state through onBindingStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

using Cysharp.Threading.Tasks;
using Belvatia.Data.Singleton;
using Belvatia.Data.Optional;
using Belvatia.Platform;


namespace Belvatia.Input
{
    
    public class VirtualGamepadHelper : MonoBehaviour
    {
		/// <summary>
		/// One fixed file name for every user, unlike a per-user file name.
		/// </summary>
		static string kGameActionmapIdentifier = "keybindings.txt";


		List<InputAction>  actions = new List<InputAction>();
        List<InputAction>  actionsForActiveDevice = new List<InputAction>();


		/// <summary>
		/// Key is "action@groups@bindingName", so an unnamed Gamepad binding of "Jump" is
		/// "Jump@Gamepad@"; with duplicate keys the last binding added wins.
		/// </summary>
		Dictionary<string, InputBinding> actionBindingDict = new Dictionary<string, InputBinding>();

		public string keyboardMouseGroupsName = "KeyboardMouse";
		public string gamepadGroupsName = "Gamepad";
			

		public float waitingTimeForBinding = 0.25f;
		/// <summary>
		/// Seconds after a device switch during which further switches are ignored.
		/// </summary>
		public float intervalCheckingActiveDevice = 0.5f;


		bool isReady = false;
		public IReadOnlyList<InputAction> GetActions()
		{
			return actions;
		}
		public bool IsReady {
			get {
				return isReady;
			}
		}





		private bool bindingsAreModified = false;
		private float lastTimeActiveDeviceUpdated = 0f;
		private InputDevice activeInputDevice = default;
		private InputDevice deviceMouse = default;
		private InputDevice deviceKeyboard = default;

		/// <summary>
		/// Receives true when the newly active device is the keyboard or mouse.
		/// </summary>
		public Action<bool> onActiveDeviceChanged;

		/// <summary>
		/// Guards against attaching the performed handlers twice, which would run each handler once
		/// per attachment.
		/// </summary>
		bool didSetupActiveInputDetector = false;


		/// <summary>
		/// Both lists are copied, so later changes to the caller's lists do not reach this helper.
		/// </summary>
		public async UniTask SetupAsync(List<InputAction> allActions, List<InputAction> actionsForActiveDevice)
        {
            this.actions = new List<InputAction>(allActions);
            this.actionsForActiveDevice = new List<InputAction>(actionsForActiveDevice);


			await UniTask.Yield();


			// Devices are picked by name substring; if several names contain "Mouse" or
			// "Keyboard", the last one listed wins.
			foreach (var device in InputSystem.devices) {
				if (device.name.Contains("Mouse")) {
					deviceMouse = device;
				}
				else if (device.name.Contains("Keyboard")) {
					deviceKeyboard = device;
				}
			}
			// The keyboard counts as active until another device performs a tracked action, so
			// display names start in the keyboard and mouse group.
			activeInputDevice = deviceKeyboard;

			// Loading reads through IO, so it waits until IO reports ready.
			await UniTask.WaitUntil(() =>
            {
				return IO.IsReady();
			});
			
			LoadBindingsWithOverride(false);



			SetActiveInputDetector();

			isReady = true;
		}
		/// <summary>
		/// InputBinding values are copies, so the dictionary has to be rebuilt after overrides
		/// change to show the new override paths.
		/// </summary>
		private void ResetActionsBindingDict()
		{
			actionBindingDict.Clear();
			for (int i = 0; i < actions.Count; i++) {
				var action = actions[i];
				foreach (var binding in action.bindings) {
					AddBindingToDict(action, binding);
				}
			}
		}



		private void AddBindingToDict(InputAction action, InputBinding binding)
        {
			string key = action.name + "@" + binding.groups + "@" + binding.name;
			actionBindingDict[key] = binding;
		}

		/// <summary>
		/// The group comes from the device used last, so the same call returns a keyboard name or a
		/// gamepad name; the default empty bindingName finds unnamed bindings only.
		/// </summary>
		public Optional<string> GetBindingDisplayNameOfAction(string actionName, string bindingName = "")
		{
			if (isReady == false) {
				Debug.LogWarning("VirtualGamepadHelper is not ready yet. (VirtualGamepadHelper.GetBindingDisplayNameOfAction)");
				return Optional<string>.Empty();
			}
			if (actionBindingDict == null) {
				Debug.LogWarning("actionBindingDict is null. (VirtualGamepadHelper.GetBindingDisplayNameOfAction)");
				return Optional<string>.Empty();
			}

			string groups = IsKeyboardMouseActive() ? keyboardMouseGroupsName : gamepadGroupsName;
			InputBinding binding;
			string dictKey = actionName + "@" + groups + "@" + bindingName;
			if (actionBindingDict.TryGetValue(dictKey, out binding)) {
				return Optional<string>.Create( ConvertBindingToDisplayName(binding) );
			}
			else {
				Debug.LogWarning(dictKey + " is missing in actionBindingDict (VirtualGamepadHelper.GetBindingDisplayNameOfAction)");
				return Optional<string>.Empty();
			}
		}


		/// <summary>
		/// Order of lookups: atlas name for the resolved control path, then for the raw path, then
		/// for the binding's display string, and last the display string wrapped in brackets. The
		/// override path replaces the original path whenever one is set.
		/// </summary>
		public static string ConvertBindingToDisplayName(InputBinding binding)
        {

			if (string.IsNullOrEmpty(binding.overridePath)) {
				var control = InputSystem.FindControl(binding.path);
				if (control != null) {
					string atlasDisplay = InputAtlasMapper.Instance.FindAtlasName(binding.groups, control.path);
					if (atlasDisplay != null) {
						return atlasDisplay;
					}
				}
				string displayPath = InputAtlasMapper.Instance.FindAtlasName(binding.groups, binding.path);
				if (displayPath != null) {
					return displayPath;
				}
			}
			else {
				var overrideControl = InputSystem.FindControl(binding.overridePath);
				if (overrideControl != null) {
					string atlasDisplay = InputAtlasMapper.Instance.FindAtlasName(binding.groups, overrideControl.path);
					if (atlasDisplay != null) {
						return atlasDisplay;
					}
				}
				string displayPath = InputAtlasMapper.Instance.FindAtlasName(binding.groups, binding.overridePath);
				if (displayPath != null) {
					return displayPath;
				}
			}

			// Reached only when no atlas entry was found for either path form.
			return GetConvertedDispName(binding);
		}

		private static string GetConvertedDispName(InputBinding binding)
        {
			string displayName = binding.ToDisplayString();
			string atlasDisplay = InputAtlasMapper.Instance.FindAtlasName(binding.groups, displayName);
			// With no atlas entry the display string comes back in brackets, so "Space" becomes
			// "[Space]".
			return atlasDisplay == null ? "[" + displayName + "]" : atlasDisplay;
		}
		
		/// <summary>
		/// Only actions in actionsForActiveDevice change the active device, and only while they are
		/// enabled.
		/// </summary>
		void SetActiveInputDetector()
        {
            if (didSetupActiveInputDetector) {
				return;
            }
			didSetupActiveInputDetector = true;

			foreach (var action in actionsForActiveDevice) {
				action.performed += (ctx) =>
				{
					if (ctx.action.enabled == false) {
						return;
					}
					// Throttle: after a switch at t=10.0 with the 0.5 interval, a press at 10.3 is
					// ignored and one at 10.6 is handled.
					if (Time.time - lastTimeActiveDeviceUpdated < intervalCheckingActiveDevice) {
						return;
					}

					// The timestamp and event are updated only on an actual change of device, so
					// repeated input from one device never restarts the throttle.
					var ___oldActiveDevice = activeInputDevice;
					activeInputDevice = ctx.control.device;
					if (___oldActiveDevice != activeInputDevice) {
						lastTimeActiveDeviceUpdated = Time.time;

						onActiveDeviceChanged?.Invoke(this.IsKeyboardMouseActive());
					}
				};
			}
		}

		/// <summary>
		/// A null active device counts as not keyboard or mouse, so display lookups fall back to
		/// gamepadGroupsName.
		/// </summary>
		public bool IsKeyboardMouseActive()
		{
			if (activeInputDevice == null) {
				return false;
			}
			return activeInputDevice == deviceMouse || activeInputDevice == deviceKeyboard;
		}
		public bool IsKeyboardActive()
        {
			return activeInputDevice == deviceKeyboard;
		}
		public bool IsMouseActive()
		{
			return activeInputDevice == deviceMouse;
		}


		bool isWaitingBind = false;
		public bool IsWaitingBind => isWaitingBind;

		public Action<bool> onBindingStatusChanged;

		/// <summary>
		/// Disables the managed actions while listening; each path out of the rebind enables them
		/// again.
		/// </summary>
		public void Rebind(InputAction action, InputBinding targetBinding, Action<InputBinding> onApply)
        {

			EnableActions(false);
			var rebind = action.PerformInteractiveRebinding().WithBindingGroup(targetBinding.groups);

			var control = InputSystem.FindControl(targetBinding.path);

			// The complete and cancel callbacks never run on this return, so the operation is
			// released and the actions are enabled again here.
			if (control == null) {
				Debug.LogWarning("Missing control! Is the device is not connected?");
				rebind.Dispose();
				EnableActions(true);
				return;
			}
			

			// The layout of the control currently bound limits which kind of control the rebind
			// accepts, so a stick slot is not rebound to a button or the reverse.
			if (control.layout == "Vector2" || control.layout == "Stick") {
				rebind.WithExpectedControlType(control.layout);
			}
			if (control.layout == "Key" || control.layout == "Button") {
				rebind.WithExpectedControlType("Key");
				rebind.WithExpectedControlType("Button");
			}
			if (control.layout == "Axis") {
				rebind.WithExpectedControlType("Axis");
			}

			rebind.WithCancelingThrough("<Keyboard>/escape");
			rebind.OnMatchWaitForAnother(waitingTimeForBinding);
			// Applies a copy of the target binding carrying the new overridePath and updates the
			// display dictionary at once, so names change without waiting for a reload.
			rebind.OnApplyBinding((op, path) =>
			{
				var newBinding = targetBinding;
				newBinding.overridePath = path;
				action.ApplyBindingOverride(newBinding);
				onApply?.Invoke(newBinding);
				bindingsAreModified = true;
				AddBindingToDict(action, newBinding);
			});

			// Complete and cancel share the same cleanup; listeners get false once the rebind has
			// ended.
			rebind.OnComplete((op) =>
			{
				op.Dispose();
				EnableActions(true);
				isWaitingBind = false;
				CallOnBindingStatusChanged();
			});

			rebind.OnCancel((op) =>
			{
				op.Dispose();
				EnableActions(true);
				isWaitingBind = false;
				CallOnBindingStatusChanged();
			});

			rebind.Start();
			isWaitingBind = true;
			CallOnBindingStatusChanged();
		}

		/// <summary>
		/// Passes the waiting flag, so listeners receive true when a rebind starts and false when
		/// it ends.
		/// </summary>
		void CallOnBindingStatusChanged()
        {
			onBindingStatusChanged?.Invoke(isWaitingBind);
		}
		void EnableActions(bool aEnabled)
        {
			foreach (var action in actions) {
				if (aEnabled) {
					action.Enable();
				}
				else {
					action.Disable();
				}
			}
		}


		[ContextMenu("Print Bindings")]
		public void PrintBindings()
		{
			foreach (var action in actions) {
				var text = action.name + " ===\n";
				text += action.GetBindingDisplayString() + "\n";
				foreach (var binding in action.bindings) {
					var control = InputSystem.FindControl(binding.path);

					text += "  - " + binding.ToDisplayString();
					text += "\n";
					text += "    groups= " + binding.groups;
					text += "\n";
					text += "    path= " + binding.path;
					text += "\n";
					if (control != null) {
						text += $"    control= {control}";
						text += "\n";
						text += "        .displayName= " + control.displayName;
						text += "\n";
						text += "        .shortDisplayName= " + control.shortDisplayName;
						text += "\n";
						text += "        .path= " + control.path;
						text += "\n";
						text += "        .layout= " + control.layout;
						text += "\n";
						text += "        .name= " + control.name;
						text += "\n";
						text += "        .device.name= " + control.device.name;
						text += "\n";
						text += "        .device.displayName= " + control.device.displayName;
						text += "\n";
						text += "        .device.shortDisplayName= " + control.device.shortDisplayName;
						text += "\n";
						var aliases = control.aliases;
						for (int i = 0; i < aliases.Count; i++) {
							text += $"        .aliases[{i}]= {aliases[i]}";
						}
					}
				}
				Debug.Log(text);
			}
		}

		[ContextMenu("Save Bindings")]
		public void SaveBindingsIfModified()
        {
			if (bindingsAreModified == false) {
				return;
			}

			
			
			string text = "";
			foreach (var action in actions) {
				foreach (var binding in action.bindings) {
					// Bindings without an override, or overridden back to their own path, are not
					// written; after RemoveAllBindingOverrides the file is written empty.
					if (binding.overridePath == null || binding.overridePath == binding.path) {
						continue;
					}
					string line = action.name + ":" + binding.name + ":" + binding.groups + ":" + binding.overridePath;
					text += line + "\n";
				}
			}
			IO.WriteText(kGameActionmapIdentifier, text);
		}

		[ContextMenu("Load Bindings")]
		public void LoadBindingsWithOverride(bool doesPrint)
        {

			bool exists = IO.Exists(kGameActionmapIdentifier);
			printIf($"LoadBindingsWithOverride {exists}", doesPrint);

			if (exists) {
				string text = IO.ReadText(kGameActionmapIdentifier);
				var lines = text.Split('\n');
				foreach (var line in lines) {
					if (line == "") {
						continue;
					}
					string[] columns = line.Split(':');
					if (columns.Length == 4) {
						string ___action = columns[0];
						string ___binding = columns[1];
						string ___groups = columns[2];
						string ___overridePath = columns[3];
						
						printIf(___action + " " + ___binding + " " + ___groups + " " + ___overridePath, doesPrint);

						foreach (var action in actions) {
							if (action.name != ___action) {
								continue;
							}
							printIf(action.name, doesPrint);
							action.Disable();

							foreach (var binding in action.bindings) {
								printIf(binding.groups + " =? " + ___groups, doesPrint);
								if (binding.groups != ___groups) {
									continue;
								}
								printIf(binding.name + " =? " + ___binding, doesPrint);

								// An empty binding column matches every binding of the action in
								// that group.
								if (string.IsNullOrEmpty(___binding) == false && binding.name != ___binding) {
									continue;
								}

								// Applies the saved path to bindings in this group that still have
								// this binding's original path.
								action.ApplyBindingOverride(___overridePath, binding.groups, binding.path);
							}

							action.Enable();
						}
					}
				}
			}


			// Rebuilt even when no file exists, so the display lookups are filled after setup
			// either way.
			ResetActionsBindingDict();
			EnableActions(true);
		}

        private void printIf(string text, bool doesPrint)
        {
			if (doesPrint) {
				print(text);
			}
        }

        /// <summary>
        /// Marks the bindings as modified so the next save replaces the file and the cleared state
        /// persists.
        /// </summary>
        public void RemoveAllBindingOverrides()
        {
			foreach (var action in actions) {
				action.RemoveAllBindingOverrides();
			}
			ResetActionsBindingDict();
			bindingsAreModified = true;
		}

		/// <summary>
		/// Group names are compared as whole strings, so a binding listed under several groups is
		/// not matched by one of them.
		/// </summary>
		public void RemoveBindingOverridesOf(string targetGroups)
        {
			
			foreach (var action in actions) {
				List<int> indices = new List<int>();
				for (int i = 0; i < action.bindings.Count(); i++) {
					var binding = action.bindings[i];
					if (binding.groups == targetGroups) {
						indices.Add(i);
					}
				}
				// remove in reverse order
				indices.Reverse();
				foreach (int index in indices) {
					action.RemoveBindingOverride(index);
				}
			}
			ResetActionsBindingDict();
			bindingsAreModified = true;
		}

		/// <summary>
		/// One line per action with its triggered flag, which is true only in the frame the action
		/// was performed.
		/// </summary>
		public string ShowInputState()
        {
			string text = "";
			for (int i = 0; i < actions.Count; i++) {
				var action = actions[i];
				text += $"{action.name}: {action.triggered}\n";
			}
			return text;
        }
	}
}
