/*
 * Sets up the contract overview grid with identity fields, ingredient, template and quantity
 * columns, an optional status field, then audit fields. Whether the status field appears depends
 * on application settings read each time AddFields runs.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewContractGridContextBuilder : OverviewGridContextBuilderBase<OverviewContract>
{
    public override void AddFields()
    {
        // When ViewModelBase.ApplicationServices is null, settingsHelper stays null and the status
        // field is skipped rather than dereferencing null. Otherwise the settings are built from
        // the client context.
        var settingsHelper = ViewModelBase.ApplicationServices is not null ? new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext) : null;

        Context.AddDefaultCodeField<OverviewContract>();
        Context.AddDefaultDescriptionField<OverviewContract>();
        Context.AddDefaultExtendedDescriptionField<OverviewContract>();
        Context.AddDefaultFolderField<OverviewContract>();

        Context.AddFieldLabel(BestmixToken.UiLabel_Materials, "Ingredient");
        Context.AddFieldLabel(BestmixToken.Field_Template, "ContractTemplateDescriptionOrNoDescription");
        // Quantity is a numeric field on VisualQuantity, aligned to the end of the cell.
        Context.AddFieldNumeric(BestmixToken.Field_Quantity, "VisualQuantity", false, 2)
                    .WithAlignment(NorrorelGridFieldAlignment.End);

        // Status velden
        if (settingsHelper is not null && settingsHelper.UseStatuses) Context.AddDefaultStatusField<OverviewContract>();

        Context.AddDefaultModifiedByField<OverviewContract>();
        Context.AddDefaultModifiedOnField<OverviewContract>();
        Context.AddDefaultCreatedByField<OverviewContract>();
        Context.AddDefaultCreatedOnField<OverviewContract>();
    }
}
