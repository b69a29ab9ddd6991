/*
 * Appends one per-animal-type value row to the nutrient set for each requested nutrient id, all
 * tied to the single animal type passed in args.Int. Each new row draws its weight, volume and
 * absolute unit ids from the working data set's unit system display formatter for that nutrient.
 * If the formatter gives none, the application base unit for the nutrient's unit type is used
 * instead. Nutrient list objects are fetched once into a dictionary up front, so the per-nutrient
 * unit lookups share them.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientSets;

[ExecutesSharedFunction(nameof(SharedFunction.AddPerSelectedAnimalTypeValues))]
public class AddPerSelectedAnimalTypeValues : BestmixSharedFunctionExecutor<NutrientSet>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The animal type id is mandatory, while an empty nutrient id list simply adds nothing.
        RequireCondition(args.Int.HasValue, "Animal type id cannot be null");
        var animalTypeId = args.Int!.Value;
        var nutrientIds = args.IntListNonNullable;


        var workingDataSet = new WorkingDataSet(Context);
        var appSettings = new ApplicationSettings(Context);

        // The dictionary is only read when a unit-system lookup yields null, and an id missing
        // from it then throws KeyNotFoundException.
        var nutrientsDictionary = ListObjectCache.Get<ListNutrient>(nutrientIds).ToDictionary(x => x.Id);

        foreach (var nutrientId in nutrientIds)
        {
            // Recomputed on every pass because the previous row is already added. With existing
            // sequences 0 and 3, the first new row gets 4 and the next gets 5; an empty collection
            // starts at 0.
            var lastSequence = Entity.PerSelectedAnimalTypeValues.Any() ? Entity.PerSelectedAnimalTypeValues.Max(x => x.Sequence) + 1 : 0;

            var value = new PerSelectedAnimalTypeValue()
            {
                AnimalTypeId = animalTypeId,
                NutrientId = nutrientId,
                AnimalTypeNutrientInstance = Entity.PerSelectedAnimalTypeValues.GetNextAnimalTypeNutrientInstance(animalTypeId, nutrientId),
                MinDecimals = 2,
                MaxDecimals = 2,
                UnitId = GetOnWeightBaseUnitId(workingDataSet, appSettings, nutrientsDictionary, nutrientId),
                VolumeUnitId = GetOnVolumeUnitId(workingDataSet, appSettings, nutrientsDictionary, nutrientId),
                AbsoluteUnitId = GetAbsoluteUnitId(workingDataSet, appSettings, nutrientsDictionary, nutrientId),
                UnitSystemId = workingDataSet.UnitSystemId,
                Sequence = lastSequence,
                PrintValue = true,
                GuaranteedDeviationTypeName = Bestmix.Domain.NorrorelEnums.GuaranteedDeviationType.Absolute.Name,
            };
            // Adding inside the loop matters because both the next sequence and the next instance
            // number are read from this same collection.
            Entity.PerSelectedAnimalTypeValues.Add(value);
        }

        return FunctionResponse.OkTask();
    }

    /// <summary>
    /// Unit-system formatter first, application settings second; the fallback runs only when the
    /// formatter is absent or its WeightBaseUnitId is null.
    /// </summary>
    private int? GetOnWeightBaseUnitId(WorkingDataSet wds, ApplicationSettings appSettings, Dictionary<int, ListNutrient> nutrientsDictionary, int nutrientId)
    {
        var nutrientWeightBaseUnitIdFromUnitSystem = GetNutrientOnWeightBaseIdFromUnitSystem(wds, nutrientId);

        return nutrientWeightBaseUnitIdFromUnitSystem ?? GetNutrientOnWeightBaseIdFromAppSettings(appSettings, nutrientsDictionary[nutrientId]);
    }

    /// <summary>
    /// Every step is null-conditional, so a missing unit system, formatter list or matching
    /// formatter all give null rather than throwing.
    /// </summary>
    private int? GetNutrientOnWeightBaseIdFromUnitSystem(WorkingDataSet wds, int nutrientId)
    {
        var unitSystem = wds.UnitSystem;
        var displayFormatter = unitSystem?.NutrientDisplayFormatters?.FirstOrDefault(x => x.NutrientId == nutrientId);
        return displayFormatter?.WeightBaseUnitId;
    }

    /// <summary>
    /// Same two-step lookup as the weight unit, but it reads VolumeBaseUnitId and shares the
    /// unit-type-based fallback.
    /// </summary>
    private int? GetOnVolumeUnitId(WorkingDataSet wds, ApplicationSettings appSettings, Dictionary<int, ListNutrient> nutrientsDictionary, int nutrientId)
    {
        var unitVolumeIdFromUnitSystem = wds.UnitSystem?.NutrientDisplayFormatters?.FirstOrDefault(x => x.NutrientId == nutrientId)?.VolumeBaseUnitId;

        return unitVolumeIdFromUnitSystem ?? GetNutrientOnWeightBaseIdFromAppSettings(appSettings, nutrientsDictionary[nutrientId]);
    }
    
    /// <summary>
    /// Reads AbsoluteUnitId from the formatter and falls back to the same base unit chosen by unit
    /// type.
    /// </summary>
    private int? GetAbsoluteUnitId(WorkingDataSet wds, ApplicationSettings appSettings, Dictionary<int, ListNutrient> nutrientsDictionary, int nutrientId)
    {
        var absoluteUnitIdFromUnitSystem = wds.UnitSystem?.NutrientDisplayFormatters?.FirstOrDefault(x => x.NutrientId == nutrientId)?.AbsoluteUnitId;

        return absoluteUnitIdFromUnitSystem ?? GetNutrientOnWeightBaseIdFromAppSettings(appSettings, nutrientsDictionary[nutrientId]);
    }

    /// <summary>
    /// Maps the nutrient's unit type name to the matching base unit in application settings. Any
    /// other name gives null, because default of int? is null.
    /// </summary>
    private int? GetNutrientOnWeightBaseIdFromAppSettings(ApplicationSettings appSettings, ListNutrient nutrient)
    {
        return nutrient.UnitTypeName switch
        {
            "WeightUnit" => appSettings.BaseUnitWeightId,
            "OtherUnit" => appSettings.BaseUnitOtherId,
            "CurrencyUnit" => appSettings.BaseUnitCurrencyId,
            "VolumeUnit" => appSettings.BaseUnitVolumeId,
            _ => default
        };
    }
}
