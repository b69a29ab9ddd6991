namespace Norrorel.Framework.Frontend.Interfaces.Other;

/// <summary>
/// Simple way to set or get string data from the clipboard
/// </summary>
public interface IClipboardProvider
{
    /// <summary>
    /// Clipboard access as plain strings only.
    /// </summary>
    string GetData();
    void SetData(string s);
}
