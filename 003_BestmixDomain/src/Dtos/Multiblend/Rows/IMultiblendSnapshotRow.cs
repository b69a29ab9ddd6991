/*
 * Snapshot table row for multiblend: description, top-row flag, custom colours, display sequence
 * and recipe snapshot values.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public interface IMultiblendSnapshotRow : IHasDisplaySequence
{
    string Description { get; set; }
    bool IsTopRow { get; set; }
    List<string> CustomColors { get; set; }
    List<RecipeMultiblendSnapshotValue> SnapshotValues { get; set; }
}
