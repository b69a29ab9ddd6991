/*
 * Registers the unit overview grid's fields on the inherited Context in this sequence: code,
 * descriptions and folder, a unit-type label, a factor label, a base-unit checkbox, then the
 * modified and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewUnitGridContextBuilder : OverviewGridContextBuilderBase<OverviewUnit>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        // The field binds to DomainSubType but is given a separate name through WithName. That
        // name is a literal string, so the compiler does not check it.
        Context
            .AddFieldLabel(BestmixToken.Field_UnitType, nameof(OverviewUnit.DomainSubType))
            .WithName("DomainSubTypeTranslateTokenTokenTranslatedValue");
        // The Factor label is right-aligned, which suits numeric values in the column.
        Context
            .AddFieldLabel(NorrorelTranslateToken.Field_Factor, nameof(OverviewUnit.Factor))
            .WithAlignment(NorrorelGridFieldAlignment.Right);
        // The base-unit flag binds to IsBaseUnit through nameof.
        Context.AddDefaultOverviewCheckBox(BestmixToken.Field_BaseUnit, nameof(OverviewUnit.IsBaseUnit), true);
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
