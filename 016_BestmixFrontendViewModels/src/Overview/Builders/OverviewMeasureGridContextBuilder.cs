/*
 * Sets up the overview grid for measures: the shared default fields plus a single unit label
 * column.
 */
using System;
using System.Linq.Expressions;

using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewMeasureGridContextBuilder : OverviewGridContextBuilderBase<OverviewMeasure>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        // The unit column binds through a lambda cast to Expression<Func<OverviewMeasure,
        // IComparable?>> rather than a property name string. The cast selects the expression
        // overload of AddFieldLabel, and it is why System and System.Linq.Expressions are
        // imported.
        Context.AddFieldLabel(BestmixToken.Field_Unit,
            (Expression<Func<OverviewMeasure, IComparable?>>)(x =>
                x.UnitDescriptionOrNoDescription));
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
