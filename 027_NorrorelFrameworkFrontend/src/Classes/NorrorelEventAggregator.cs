using Norrorel.Framework.Notifications.Interfaces;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Classes;

/// <summary>
/// Adds no members; it exists so the Caliburn.Micro EventAggregator can be resolved through
/// INorrorelEventAggregator.
/// </summary>
public class NorrorelEventAggregator : EventAggregator, INorrorelEventAggregator
{
}
