/*
 * Sets the fields of the coefficient set overview grid on Context. It adds code, description,
 * extended description and folder, followed by who and when for modification and creation.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewCoefficientSetGridContextBuilder : OverviewGridContextBuilderBase<OverviewCoefficientSet>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewCoefficientSet>();
        Context.AddDefaultDescriptionField<OverviewCoefficientSet>();
        Context.AddDefaultExtendedDescriptionField<OverviewCoefficientSet>();
        Context.AddDefaultFolderField<OverviewCoefficientSet>();

        // No fields specific to OverviewCoefficientSet are registered; every call here is a
        // default helper typed to it.
        Context.AddDefaultModifiedByField<OverviewCoefficientSet>();
        Context.AddDefaultModifiedOnField<OverviewCoefficientSet>();
        Context.AddDefaultCreatedByField<OverviewCoefficientSet>();
        Context.AddDefaultCreatedOnField<OverviewCoefficientSet>();
    }
}
