/*
 * Declares the user32 calls and the INPUT layout that SendInput needs to receive synthesized
 * keyboard input.
 */
using System;
using System.Runtime.InteropServices;

namespace Norrorel.Framework.FendaLin;

/// <summary>
/// user32 keyboard input calls used by <see cref="KeyboardSimulator"/>.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// The low byte of the result is the virtual-key code and the high byte the shift state; both
    /// bytes are -1 when no key produces the character.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern short VkKeyScan(char ch);

    /// <summary>
    /// With uMapType 0 this translates a virtual-key code into a scan code.
    /// </summary>
    [DllImport("user32.dll")]
    internal static extern int MapVirtualKey(int uCode, int uMapType);

    /// <summary>
    /// Only one INPUT is passed by ref, so nInputs must be 1 and cbSize the marshalled size of
    /// INPUT.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern uint SendInput(uint nInputs, ref INPUT pInputs, int cbSize);

    [StructLayout(LayoutKind.Sequential)]
    internal struct INPUT
    {
        /// <summary>
        /// Selects the union member: 0 for mouse, 1 for keyboard.
        /// </summary>
        public int type;
        public InputUnion union;
    }

    /// <summary>
    /// Sized for the largest member of the Win32 union (the mouse input), so SendInput accepts cbSize.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct InputUnion
    {
        [FieldOffset(0)]
        public KEYBDINPUT keyboardInput;

        [FieldOffset(0)]
        public MOUSEINPUT mouseInput;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct KEYBDINPUT
    {
        public short wVk;
        public short wScan;
        public int dwFlags;
        public int time;
        public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MOUSEINPUT
    {
        public int dx;
        public int dy;
        public int mouseData;
        public int dwFlags;
        public int time;
        public IntPtr dwExtraInfo;
    }
}
