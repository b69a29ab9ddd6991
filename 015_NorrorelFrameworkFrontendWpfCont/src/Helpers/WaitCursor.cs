/*
 * Shows a wait cursor and can disable the main window, keeping nested cursors on one static stack
 * shared by all instances. The stack starts holding null; each construction pushes its cursor and
 * sets Mouse.OverrideCursor, and Dispose pops and restores the entry below, so nested waits must
 * be disposed in reverse order. All cursor changes run synchronously on the dispatcher at Send
 * priority under SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.Frontend.Interfaces.Other;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public sealed class WaitCursor : IWaitCursor
{
    private static readonly object SyncRoot = new();
    private static readonly Stack<Cursor> PreviousOverrideCursor;

    private bool _lockApplication;

    static WaitCursor()
    {
        lock (SyncRoot)
        {
            PreviousOverrideCursor = [];
            PreviousOverrideCursor.Push(null);
        }
    }

    /// <summary>
    /// Sets no cursor; CreateWaitCursor builds the instances that do.
    /// </summary>
    public WaitCursor()
    {
    }

    internal WaitCursor(Cursor cursor, bool lockApplication = false)
    {
        _lockApplication = lockApplication;

        if (_lockApplication && Application.Current.MainWindow != null)
        {
            Application.Current.MainWindow.IsEnabled = false;
        }

        SetCursor(cursor);
    }

    public IWaitCursor CreateWaitCursor(bool lockApplication = false)
    {
        return new WaitCursor(Cursors.Wait, lockApplication);
    }

    public void ResetToNormalCursor()
    {
        Application.Current?.Dispatcher?.Invoke(
            new Action(() =>
            {
                lock (SyncRoot)
                {
                    Mouse.OverrideCursor = null;
                    // Clears the seed null as well; later waits then end by finding the stack
                    // empty, which GetPreviousCursor treats as null.
                    PreviousOverrideCursor.Clear();
                }
            }),
            System.Windows.Threading.DispatcherPriority.Send);
    }

    private static void SetCursor(Cursor overrideCursor)
    {
        Application.Current?.Dispatcher?.Invoke(
            new Action(() =>
            {
                lock (SyncRoot)
                {
                    Mouse.OverrideCursor = overrideCursor;
                    PreviousOverrideCursor.Push(overrideCursor);
                }
            }),
            System.Windows.Threading.DispatcherPriority.Send);
    }

    public void Dispose()
    {
        if (_lockApplication && Application.Current.MainWindow != null)
        {
            Application.Current.MainWindow.IsEnabled = true;
        }

        Application.Current?.Dispatcher?.Invoke(
            new Func<Cursor>(() =>
            {
                var previousCursor = GetPreviousCursor();
                Mouse.OverrideCursor = previousCursor;
                return previousCursor;
            }),
            System.Windows.Threading.DispatcherPriority.Send);
    }

    /// <summary>
    /// Trace: with the stack at [null, Wait, Wait], popping leaves [null, Wait], so Wait stays on.
    /// Popping again leaves [null] and returns null, the normal cursor. An empty stack returns
    /// null.
    /// </summary>
    private static Cursor GetPreviousCursor()
    {
        lock (SyncRoot)
        {
            if (PreviousOverrideCursor.Count == 0)
            {
                return null;
            }

            PreviousOverrideCursor.Pop();

            if (PreviousOverrideCursor.Count == 0)
            {
                return null;
            }

            return PreviousOverrideCursor.Peek();
        }
    }
}
