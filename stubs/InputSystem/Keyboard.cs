// Stand-in for Unity's Input System keyboard: the host presses a key for the next frame, and the
// frame loop ends the frame's presses.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>Every key a player may write into the config: letters, digits, F keys and the named keys.</summary>
    public enum Key
    {
        None,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta,
        ContextMenu, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
        PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public sealed class Keyboard
    {
        private readonly HashSet<Key> _pressed = new HashSet<Key>();

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => new KeyControl(_pressed.Contains(key));

        /// <summary>Host: the key counts as pressed during the next frame.</summary>
        public void Press(Key key)
        {
            _pressed.Add(key);
        }

        internal void EndFrame()
        {
            _pressed.Clear();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl
    {
        internal KeyControl(bool pressed)
        {
            wasPressedThisFrame = pressed;
        }

        public bool wasPressedThisFrame { get; }
    }
}
