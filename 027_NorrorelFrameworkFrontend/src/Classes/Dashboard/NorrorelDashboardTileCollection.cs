using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Frontend.Classes.Dashboard;

/// <summary>
/// Deserialization builds this type through the parameterless constructor and fills it item by
/// item.
/// </summary>
[SuppressMessage("ReSharper", "EmptyConstructor")]
public class NorrorelDashboardTileCollection : NorrorelObservableCollection<NorrorelDashboardTile>
{
    /// <summary>
    ///     Default constructor. The Json-deserializer needs a default constructor to use.
    /// </summary>
    public NorrorelDashboardTileCollection()
    {
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    public NorrorelDashboardTileCollection(IEnumerable<NorrorelDashboardTile> items)
    {
        // A null sequence gives an empty collection instead of an exception.
        if (items is not null)
            AddRange(items);
    }
}
