// Stand-in for Unity's Input System package (UnityEngine.InputSystem): button actions bound to one
// control path, and a key press by that path in place of a keyboard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public class InputAction
    {
        private static readonly List<InputAction> Enabled = new();

        /// <summary>Only the binding matters here: every action is performed by a press of its control.</summary>
        public InputAction(string name, InputActionType type, string binding)
        {
            this.binding = binding;
        }

        public string binding { get; }

        public event Action<CallbackContext>? performed;

        public void Enable()
        {
            if (!Enabled.Contains(this))
                Enabled.Add(this);
        }

        /// <summary>Presses and releases the control at the path, such as "&lt;Keyboard&gt;/r": each enabled action bound to it is performed.</summary>
        public static void Press(string controlPath)
        {
            foreach (var action in Enabled.Where(a => string.Equals(a.binding, controlPath, StringComparison.OrdinalIgnoreCase)).ToList())
                action.performed?.Invoke(default);
        }

        public readonly struct CallbackContext
        {
        }
    }
}
