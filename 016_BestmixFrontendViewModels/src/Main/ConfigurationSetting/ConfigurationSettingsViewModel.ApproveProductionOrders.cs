/*
 * Builds the form for the approve-production-orders settings as two checkbox-and-lookup pairs, one
 * for generating a report and one for exporting. Each lookup picks a configuration from a list
 * loaded through the API, filtered to readable, public entries of one composed type. The lookups'
 * read-only and required states are read through delegates from view-model properties, and the
 * read-only flags are seeded here from the entity's current checkbox values. GenerateReportChanged
 * and ExportChanged are handed to the checkboxes as change callbacks. The finished context is
 * bound to Entity and stored in ActionsSettingsFormContext.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel
{
    #region Approve production orders

    /// <summary>
    /// Fields are added in the order checkbox, its lookup, checkbox, its lookup, and each lookup is
    /// indented by 25.
    /// </summary>
    private async Task CreateAndSetApproveProductionOrdersSettingsGridContext()
    {
        var ctx = new NorrorelFormContext<Configuration>(this);

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_GenerateReport, x => x.Settings.ApprovePoGenerateReport,
            GenerateReportChanged);

        // The API call returns all list configurations; narrowing to production-order report
        // configurations is done only by the filter below.
        var productionOrderReportConfigurations = await ApiClient.GetListObjects<ListConfiguration>();

        var opIsGeneralReport = new NorrorelFilter<ListConfiguration>(NorrorelBooleanOperator.And, new INorrorelFilter[]
        {
            new NorrorelFilter<ListConfiguration>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true),
            new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.IsEqualTo, BestmixConfigurationComposedType.ItemReportProductionOrders.Name),
            new NorrorelFilter<ListConfiguration>(x => x.IsPublic, NorrorelFilterOperator.IsEqualTo, true)
        });

        // The settings id property is named by a string, so renaming it in the settings type is
        // not caught by the compiler; the dynamic read-only and required states take lambdas, so
        // they read the current property values rather than a value fixed now.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ReportConfiguration, x => x.Settings.ApprovePoItemReportConfiguration,
                productionOrderReportConfigurations, opIsGeneralReport, null,
                o => SetSettingsForeignKey(o, "ApprovePoItemReportConfigurationId"))
        .WithDynamicIsReadOnly(() => IsGeneralReportReadOnly)
        .WithDynamicIsRequired(() => IsGenerateReportChecked)
        .WithIndentation(25);

        // A null Settings or a null flag counts as unchecked, so an entity without settings gets a
        // read-only report lookup.
        IsGeneralReportReadOnly = !(Entity.Settings?.ApprovePoGenerateReport ?? false);

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_Export, x => x.Settings.ApprovePoExport, ExportChanged);

        // The same list is fetched a second time here, and opIsExport narrows it to export
        // configurations instead of report configurations.
        var productionOrderConfigurations = await ApiClient.GetListObjects<ListConfiguration>();

        var opIsExport = new NorrorelFilter<ListConfiguration>(NorrorelBooleanOperator.And, new INorrorelFilter[]
        {
            new NorrorelFilter<ListConfiguration>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true),
            new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.IsEqualTo, BestmixConfigurationComposedType.ExportProductionOrders.Name),
            new NorrorelFilter<ListConfiguration>(x => x.IsPublic, NorrorelFilterOperator.IsEqualTo, true)
        });

        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ExportConfiguration, x => x.Settings.ExportProductionOrdersConfiguration,
                productionOrderConfigurations, opIsExport, null,
                o => SetSettingsForeignKey(o, "ExportProductionOrdersConfigurationId"))
            .WithDynamicIsReadOnly(() => IsExportReadOnly)
            .WithDynamicIsRequired(() => IsExportChecked)
            .WithIndentation(25);

        // Seeded the same way as the report lookup: the export lookup is read-only unless
        // ApprovePoExport is true.
        IsExportReadOnly = !(Entity.Settings?.ApprovePoExport ?? false);

        // Entity is assigned only after every field has been added, and the context is published
        // last.
        ctx.Entity = Entity;
        ActionsSettingsFormContext = ctx;
    }

    #endregion
}
