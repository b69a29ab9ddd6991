using System;

namespace Norrorel.Framework.Frontend.Interfaces.Other;

/// <summary>
/// Simple Interface to be used with and without interface or DI when showing a wait cursor
/// </summary>
public interface IWaitCursor : IDisposable
{
    /// <summary>
    /// Returns a new disposable cursor; lockApplication can also block the whole application.
    /// </summary>
    IWaitCursor CreateWaitCursor(bool lockApplication = false); //Creator is injected by some DI
    void ResetToNormalCursor();
}
