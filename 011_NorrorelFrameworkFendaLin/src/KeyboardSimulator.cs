using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Norrorel.Framework.FendaLin;

/// <summary>
/// Simulates keyboard input to the application.
/// </summary>
public static class KeyboardSimulator
{
    private const int InputKeyboard = 1;
    private const int KeyEventExtendedKey = 0x0001;
    private const int KeyEventKeyUp = 0x0002;
    private const int KeyEventScanCode = 0x0008;
    private const int MapVirtualKeyToScanCode = 0;

    /// <summary>
    /// Keys that get the extended-key flag when sent.
    /// </summary>
    private static readonly Key[] ExtendedKeys = {
        Key.RightAlt,
        Key.RightCtrl,
        Key.NumLock,
        Key.Insert,
        Key.Delete,
        Key.Home,
        Key.End,
        Key.Prior,
        Key.Next,
        Key.Up,
        Key.Down,
        Key.Left,
        Key.Right,
        Key.Apps,
        Key.RWin,
        Key.LWin
    };

    /// <summary>
    /// Press a key.
    /// </summary>
    public static void Press(Key key)
    {
        SendKeyboardInput(key, true);
    }

    /// <summary>
    /// Releases a key.
    /// </summary>
    public static void Release(Key key)
    {
        SendKeyboardInput(key, false);
    }

    /// <summary>
    /// Releases all keys that are currently pressed.
    /// </summary>
    public static void Reset()
    {
        foreach (Key key in Enum.GetValues(typeof(Key)))
        {
            // Skips Key.None, which has no key state to query.
            if (key != Key.None && (Keyboard.GetKeyStates(key) & KeyStates.Down) > 0)
            {
                Release(key);
            }
        }
    }

    /// <summary>
    /// Performs a key-press and key-release for a single key.
    /// </summary>
    public static void Type(Key key)
    {
        Press(key);
        Release(key);
    }

    /// <summary>
    /// Simulates typing the specified text by taking the given string and
    /// generating simulated key presses, taking in to account whether a
    /// specified character (an upper case one for example), requires a
    /// modifier key.
    /// </summary>
    public static void Type(string text)
    {
        foreach (var textChar in text)
        {
            short virtualKey = NativeMethods.VkKeyScan(textChar);
            // Bit 0x100 of the high byte means Shift is needed; the low byte is the virtual key,
            // e.g. 0x141 for 'A' is Shift plus 0x41.
            bool hasShiftModifier = (virtualKey & 0x100) == 0x100;

            Key key = KeyInterop.KeyFromVirtualKey(virtualKey & 0xFF);
            if (hasShiftModifier)
            {
                Type(key, [Key.LeftShift]);
            }
            else
            {
                Type(key);
            }
        }
    }

    private static void Type(Key key, Key[] modifierKeys)
    {
        foreach (Key modifierKey in modifierKeys)
        {
            Press(modifierKey);
        }

        Type(key);

        // Modifiers are released in reverse order of pressing.
        foreach (Key modifierKey in modifierKeys.ToList().Reverse<Key>())
        {
            Release(modifierKey);
        }
    }

    private static void SendKeyboardInput(Key key, bool press)
    {
        var keyboardInput = new NativeMethods.INPUT
        {
            type = InputKeyboard
        };

        keyboardInput.union.keyboardInput.wVk = (short)KeyInterop.VirtualKeyFromKey(key);
        keyboardInput.union.keyboardInput.wScan = (short)NativeMethods.MapVirtualKey(keyboardInput.union.keyboardInput.wVk,
            MapVirtualKeyToScanCode);

        int dwFlags = 0;
        // Sends by scan code when one exists, otherwise by virtual key only.
        if (keyboardInput.union.keyboardInput.wScan > 0)
        {
            dwFlags |= KeyEventScanCode;
        }

        if (!press)
        {
            dwFlags |= KeyEventKeyUp;
        }

        keyboardInput.union.keyboardInput.dwFlags = dwFlags;

        if (ExtendedKeys.Contains(key))
        {
            keyboardInput.union.keyboardInput.dwFlags |= KeyEventExtendedKey;
        }

        keyboardInput.union.keyboardInput.time = 0;
        keyboardInput.union.keyboardInput.dwExtraInfo = new IntPtr(0);

        uint result = NativeMethods.SendInput(
            1, ref keyboardInput, Marshal.SizeOf(keyboardInput));

        // Zero means no input was inserted; the last Win32 error gives the reason.
        if (result == 0)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
