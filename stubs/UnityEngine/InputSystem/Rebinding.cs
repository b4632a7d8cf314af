// Stands in for the Input System's binding overrides and its interactive rebinding operation, which takes the next control that the host presses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>Overrides every binding in the group (any if null) whose path is the given one (any if null).</summary>
        public static void ApplyBindingOverride(this InputAction action, string newPath, string group = null, string path = null)
        {
            for (int i = 0; i < action.bindingList.Length; i++)
            {
                var binding = action.bindingList[i];
                if (InGroup(binding, group) && (path == null || binding.path == path)) action.bindingList[i].overridePath = newPath;
            }
        }

        /// <summary>The name, path and groups of the override select the bindings; its overridePath is applied to them.</summary>
        public static void ApplyBindingOverride(this InputAction action, InputBinding bindingOverride)
        {
            for (int i = 0; i < action.bindingList.Length; i++)
            {
                if (Matches(bindingOverride, action.bindingList[i])) action.bindingList[i].overridePath = bindingOverride.overridePath;
            }
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => action.bindingList[bindingIndex].overridePath = null;

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.bindingList.Length; i++) action.bindingList[i].overridePath = null;
        }

        public static int GetBindingIndex(this InputAction action, InputBinding bindingMask) => Array.FindIndex(action.bindingList, b => Matches(bindingMask, b));

        /// <summary>"E | Button South"; a composite reads its parts joined by "/".</summary>
        public static string GetBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = 0, string group = null)
        {
            // The options are ignored in this stub. In Unity they change how the text is formed.
            var list = action.bindingList;
            var texts = new List<string>();
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].isPartOfComposite) continue;
                if (list[i].isComposite)
                {
                    var parts = list.Skip(i + 1).TakeWhile(b => b.isPartOfComposite).Where(b => InGroup(b, group)).Select(b => b.ToDisplayString()).ToList();
                    if (parts.Count > 0) texts.Add(string.Join("/", parts));
                }
                else if (InGroup(list[i], group))
                {
                    texts.Add(list[i].ToDisplayString());
                }
            }
            return string.Join(" | ", texts);
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) => new RebindingOperation(action, bindingIndex);

        static bool InGroup(InputBinding binding, string group) => string.IsNullOrEmpty(group) || (binding.groups ?? "").Split(';').Contains(group);

        static bool Matches(InputBinding mask, InputBinding binding) =>
            (string.IsNullOrEmpty(mask.path) || mask.path == binding.path)
            && (string.IsNullOrEmpty(mask.name) || mask.name == binding.name)
            && InGroup(binding, mask.groups);

        /// <summary>Once started, waits for the host to press a control of the expected type, then applies its path ("&lt;Keyboard&gt;/f").</summary>
        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction action;
            readonly int bindingIndex;
            string group;
            string expectedLayout;
            string cancelPath;
            float waitSeconds;
            Action<RebindingOperation, string> onApply;
            Action<RebindingOperation> onComplete;
            Action<RebindingOperation> onCancel;
            InputControl candidate;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            public RebindingOperation WithExpectedControlType(string layoutName)
            {
                expectedLayout = layoutName;
                return this;
            }

            public RebindingOperation WithBindingGroup(string group)
            {
                this.group = group;
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                cancelPath = binding;
                return this;
            }

            public RebindingOperation OnMatchWaitForAnother(float seconds)
            {
                waitSeconds = seconds;
                return this;
            }

            public RebindingOperation OnApplyBinding(Action<RebindingOperation, string> callback)
            {
                onApply = callback;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                candidate = null;
                // Unity refuses to start a rebinding while its action is enabled. This stub has no
                // such check and starts listening either way.
                if (!InputSystem.rebindings.Contains(this)) InputSystem.rebindings.Add(this);
                return this;
            }

            public void Dispose() => InputSystem.rebindings.Remove(this);

            /// <summary>A control the host has just actuated.</summary>
            internal void Offer(InputControl control)
            {
                if (candidate != null) return;
                if (cancelPath != null && InputSystem.FindControls(cancelPath).Contains(control))
                {
                    Dispose();
                    onCancel?.Invoke(this);
                    return;
                }
                if (expectedLayout != null && !InputSystem.IsLayout(control, expectedLayout)) return;
                candidate = control;
                if (waitSeconds <= 0f)
                {
                    Complete();
                    return;
                }
                float matched = Time.unscaledTime;
                Engine.AddUpdater(() =>
                {
                    if (!InputSystem.rebindings.Contains(this)) return false;
                    if (Time.unscaledTime - matched < waitSeconds) return true;
                    Complete();
                    return false;
                });
            }

            void Complete()
            {
                Dispose();
                string path = "<" + candidate.device.layout + ">/" + candidate.relativePath;
                if (onApply != null)
                {
                    onApply(this, path);
                }
                else
                {
                    int index = bindingIndex >= 0 ? bindingIndex : Array.FindIndex(action.bindingList, b => !b.isComposite && InGroup(b, group));
                    if (index >= 0) action.bindingList[index].overridePath = path;
                }
                onComplete?.Invoke(this);
            }
        }
    }
}
