/*
 * Carries no data; raising the event is the whole signal.
 */
using System;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class DimensionsInProjectChangedEventArgs : EventArgs
{
    public DimensionsInProjectChangedEventArgs()
    {
    }
}
