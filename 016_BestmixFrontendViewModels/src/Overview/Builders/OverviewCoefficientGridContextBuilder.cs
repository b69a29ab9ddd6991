/*
 * Configures the coefficient overview grid. After the standard identity fields it adds a unit
 * label and a sequence column, then the audit fields.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewCoefficientGridContextBuilder : OverviewGridContextBuilderBase<OverviewCoefficient>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewCoefficient>();
        Context.AddDefaultDescriptionField<OverviewCoefficient>();
        Context.AddDefaultExtendedDescriptionField<OverviewCoefficient>();
        Context.AddDefaultFolderField<OverviewCoefficient>();
        // The unit column is bound by the string UnitDescriptionOrNoDescription rather than a
        // lambda, so a typo there is not reported by the compiler.
        Context.AddFieldLabel(BestmixToken.Field_Unit, "UnitDescriptionOrNoDescription");
        // The chain sets the name to SequenceValue and ends by assigning End to
        // HorizontalAlignment on the returned field.
        Context.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, "Sequence")
                    .WithName("SequenceValue")
                    .HorizontalAlignment = NorrorelGridFieldAlignment.End;

        Context.AddDefaultModifiedByField<OverviewCoefficient>();
        Context.AddDefaultModifiedOnField<OverviewCoefficient>();
        Context.AddDefaultCreatedByField<OverviewCoefficient>();
        Context.AddDefaultCreatedOnField<OverviewCoefficient>();
    }
}
