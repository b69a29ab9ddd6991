/*
 * Switches a configuration to the composed type named in the argument and rebuilds its settings.
 * It sets the types and defaults, optionally overrides customer, product master and pricelist from
 * the integer list, and clears four settings members. It then fills in missing report parameters
 * and action settings, and adds custom values when a custom type name is set.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Configurations;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

// ReSharper disable InvertIf

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("SetConfigurationComposedType")]
public class SetConfigurationComposedType : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var composedType = BestmixConfigurationComposedType.GetByName(args.EnumName);

        ConfigurationHelper configurationHelper = new(BusinessServices);

        configurationHelper.SetConfigurationTypes(Entity, composedType);

        configurationHelper.SetSettingsDefaults(Entity);

        if (args.IntList != null)
        {
            // When an integer list is given it must hold at least three items: customer, product
            // master, then pricelist; a shorter list throws on indexing.
            var reportCustomerId = args.IntList[0];
            var reportProductMasterId = args.IntList[1];
            var addedProductsPricelistId = args.IntList[2];

            configurationHelper.OverrideDefaults(Entity, reportCustomerId, reportProductMasterId,
                addedProductsPricelistId);
        }
        
        // This reset runs after SetSettingsDefaults and OverrideDefaults, so any values those
        // calls put in these four members are cleared before the Fill calls below run.
        if (Entity.Settings is not null)
        {
            Entity.Settings.ReportParameters = null!;
            Entity.Settings.PostProcessingActions = [];
            Entity.Settings.ReportDefinitionFilePathCollection = [];
            Entity.Settings.MaterialEvaluationIngredientCollection = [];
        }
        
        await configurationHelper.FillMissingReportParameters(Entity);
        configurationHelper.FillMissingActionsSettings(Entity);

        // The argument's Bool is passed on only when the configuration has a custom type name.
        if (Entity.CustomTypeName != null) configurationHelper.AddMissingConfigurationCustomValues(Entity, args.Bool);

        return FunctionResponse.Ok();
    }
}
