// Stand-in for Unity's input system (UnityEngine.InputSystem): action maps, actions, their bindings
// and binding overrides. A keyboard binding ("<Keyboard>/f6") is pressed when UnityEngine.Input
// reports its key down this frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public struct InputBinding
    {
        public string path;
        public string overridePath;
        public string effectivePath { get { return overridePath ?? path; } }
    }

    public sealed class InputActionAsset : ScriptableObject
    {
        public readonly List<InputActionMap> actionMaps = new List<InputActionMap>();
        public void AddActionMap(InputActionMap map) { actionMaps.Add(map); }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> actions = new List<InputAction>();
        /// <summary>
        /// The name is ignored, unlike the input system's map, which keeps it as its name.
        /// </summary>
        public InputActionMap(string name) { }
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            InputAction action = new InputAction(name, type, binding) { actionMap = this };
            actions.Add(action); return action;
        }
        public void Enable() { foreach (InputAction action in actions) action.Enable(); }
        public void Disable() { foreach (InputAction action in actions) action.Disable(); }
    }

    public sealed class InputAction
    {
        private readonly List<InputBinding> bindings = new List<InputBinding>();
        public string name { get; private set; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            if (binding != null) AddBinding(new InputBinding { path = binding });
        }
        public void AddBinding(InputBinding binding) { bindings.Add(binding); }
        public void ApplyBindingOverride(int bindingIndex, string path) { InputBinding binding = bindings[bindingIndex]; binding.overridePath = path; bindings[bindingIndex] = binding; }
        /// <summary>The key's name, such as "F6"; "" for an empty binding.</summary>
        public string GetBindingDisplayString(int bindingIndex)
        {
            string path = bindings[bindingIndex].effectivePath;
            if (string.IsNullOrEmpty(path)) return "";
            KeyCode? key = Key(path);
            return key.HasValue ? key.Value.ToString() : path.Substring(path.LastIndexOf('/') + 1);
        }
        /// <summary>
        /// Only keyboard paths count, read from the legacy Input class; the real input system reads
        /// its own device state for any binding.
        /// </summary>
        public bool WasPressedThisFrame() { return enabled && bindings.Any(b => { KeyCode? key = Key(b.effectivePath); return key.HasValue && Input.GetKeyDown(key.Value); }); }
        public void Enable() { enabled = true; }
        public void Disable() { enabled = false; }
        private static KeyCode? Key(string path)
        {
            const string keyboard = "<Keyboard>/"; KeyCode key;
            return path != null && path.StartsWith(keyboard) && Enum.TryParse(path.Substring(keyboard.Length), true, out key) ? key : (KeyCode?)null;
        }
    }

    public sealed class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) { InputActionReference reference = CreateInstance<InputActionReference>(); reference.action = action; return reference; }
    }
}
