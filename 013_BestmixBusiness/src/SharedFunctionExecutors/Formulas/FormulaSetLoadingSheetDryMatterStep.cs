/*
 * Sets the loading sheet dry matter step for one material. The step arrives in the user's unit
 * system and is converted to base units for the dry matter system nutrient taken from the
 * application settings. The result goes to the matching composition row when one exists, and to
 * the material info, which is created when missing.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetLoadingSheetDryMatterStep", false)]
public class FormulaSetLoadingSheetDryMatterStep : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var materialTypedId = args.TypedId;
        var isConcentrate = args.Bool ?? false;
        var dryMatterStep = args.Double;

        var applSettings = BusinessServices.ApplicationSettings;
        var dryMatterSystemNutrientId = applSettings.SystemNutrientDryMatterId;
        // The conversion needs this nutrient id, so the check has to run before it; the ! operator
        // below depends on it.
        base.RequireCondition(dryMatterSystemNutrientId.HasValue, "Dry matter system nutrient cannot be null!");

        var converter = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices);

        dryMatterStep = converter.ConvertValueFromUnitSystemWeightBaseToBase(dryMatterStep, dryMatterSystemNutrientId!.Value);

        // Rows whose key has either extra flag set are never matched, because both flags are false
        // in this lookup key.
        var composition = Entity.LoadingSheetComposition.GetByDomainKey(new LoadingSheetCompositionRow(materialTypedId, isConcentrate, false, false).DomainKey);
        if (composition != null)
        {
            composition.DryMatterStep = dryMatterStep;
        }

        // This step is stored on the material info whether or not a composition row was found, so
        // it is kept for that material and concentrate flag.
        var materialInfo = Entity.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(materialTypedId, isConcentrate).DomainKey);
        if (materialInfo != null)
        {
            materialInfo.LoadingSheetDryMatterStep = dryMatterStep;
        }
        else
        {
            Entity.FormulaMaterialInfos.Add(new MaterialInfo(materialTypedId, isConcentrate)
            {
                LoadingSheetDryMatterStep = dryMatterStep,
            });
        }

        await Task.FromResult(true);

        return FunctionResponse.Ok();
    }
}
