/*
 * Lets a view model report its busy state through a single BusyStatus value.
 */
using Norrorel.Framework.Frontend.Classes;

namespace Norrorel.Framework.Frontend.Interfaces.Other
{
    public interface ICanBeBusy
    {
        BusyStatus BusyStatus { get; }
    }
}
