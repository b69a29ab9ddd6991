/*
 * Sets up the overview grid for lot packagings using the shared default code, description, folder
 * and audit fields. It adds one extra label column for the unit, titled with the Field_Unit token
 * and bound to UnitDescriptionOrNoDescription.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewLotPackagingGridContextBuilder : OverviewGridContextBuilderBase<OverviewLotPackaging>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();

        Context.AddFieldLabel(BestmixToken.Field_Unit, nameof(OverviewLotPackaging.UnitDescriptionOrNoDescription));

        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
