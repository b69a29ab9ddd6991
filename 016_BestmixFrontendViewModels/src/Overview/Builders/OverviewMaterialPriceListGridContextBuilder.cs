/*
 * Sets up the overview grid for material price lists. It uses the shared default fields plus a
 * customer field and a currency column placed before the audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewMaterialPriceListGridContextBuilder : OverviewGridContextBuilderBase<OverviewMaterialPriceList>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultCustomerField();
        // The column is titled with the Field_Currency token, and its values come from
        // UnitDescriptionOrNoDescription.
        Context.AddFieldLabel(BestmixToken.Field_Currency,
            nameof(OverviewMaterialPriceList.UnitDescriptionOrNoDescription));
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
