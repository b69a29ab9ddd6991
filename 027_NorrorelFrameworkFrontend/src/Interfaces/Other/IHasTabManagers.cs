/*
 * Holds several tab managers in a settable, mutable list.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.Interfaces.Other;

public interface IHasTabManagers
{
    List<ITabManager> TabManagers { get; set; }
}
