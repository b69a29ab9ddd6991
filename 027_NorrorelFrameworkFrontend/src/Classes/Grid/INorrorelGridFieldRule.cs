/*
 * A rule made of an id, an object predicate, and two lists of property names: those it decorates
 * and those that trigger it.
 */
using System;
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.Classes.Grid;

public interface INorrorelGridFieldRule
{
    string RuleId { get; }

    Func<object, bool> Predicate { get; }

    IList<string> DecoratedProperties { get; }

    IList<string> TriggeringProperties { get; }
}
