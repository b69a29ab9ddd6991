/*
 * Prepares analysis collections for display and editing. It adds an empty analysis value for each
 * known nutrient missing from a collection and stamps every known nutrient's value with the
 * working unit system. It also sorts analysis values and nutrient constraints by nutrient id. The
 * factory loads the nutrient list and the working data set's unit system from the list object
 * cache before building the helper.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Helpers;

public class AnalysisHelper
{
    private readonly IEnumerable<INutrient> _allNutrients;
    private readonly IUnitSystem _currentUnitSystem;

    public AnalysisHelper(IEnumerable<INutrient> allNutrients, IUnitSystem currentUnitSystem)
    {
        _allNutrients = allNutrients;
        _currentUnitSystem = currentUnitSystem;
    }

    /// <summary>
    /// Uses HashSet.Add both to test and to record an id, so a nutrient repeated in _allNutrients
    /// is added only once. Values whose nutrient is not in _allNutrients keep their current unit
    /// system id.
    /// </summary>
    public void FillMissingNutrients(AnalysisValueCollection? coll)
    {
        if (coll == null)
        {
            return;
        }

        HashSet<int> existingNutrientsIds = new HashSet<int>(coll.Select(x => x.NutrientId));

        foreach (INutrient nutrient in _allNutrients)
        {
            if (existingNutrientsIds.Add(nutrient.Id))
            {
                AnalysisValue newAnalysisValue = new AnalysisValue
                {
                    NutrientId = nutrient.Id,
                    UnitSystemId = _currentUnitSystem.Id
                };

                coll.Add(newAnalysisValue);
                // Skips the update below, because the new value already carries the current unit
                // system id.
                continue;
            }

            AnalysisValue analysisValue = coll.GetByNutrientId(nutrient.Id);
            analysisValue.UnitSystemId = _currentUnitSystem.Id;
        }
    }

    public void OrderByNutrient(AnalysisValueCollection? coll)
    {
        if (coll == null)
        {
            return;
        }

        // ToList materializes the sort before Clear; OrderBy is deferred, so clearing first would
        // leave nothing to sort. The sort is stable, so equal ids keep their previous order.
        List<AnalysisValue> sorted = coll.OrderBy(x => x.NutrientId).ToList();
        coll.Clear();
        coll.AddRange(sorted);
    }

    public void OrderByNutrient(NutrientConstraintCollection? coll)
    {
        if (coll == null)
        {
            return;
        }

        // Within one nutrient, constraints are ranked Absolute 0, OnProduct 1, OnDM 2, and every
        // other type 3. Those with rank 3 keep their existing relative order.
        List<NutrientConstraint> sorted = coll.OrderBy(x => x.NutrientId)
            .ThenBy(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ? 0 :
                x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name ? 1 :
                x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name ? 2 : 3).ToList();
        coll.Clear();
        coll.AddRange(sorted);
    }
}

public class AnalysisHelperFactory
{
    /// <summary>
    /// The nutrient cache is awaited before Get reads it. A working data set with no unit system id
    /// loads and uses the unit system with id 0.
    /// </summary>
    public static async Task<AnalysisHelper> Create(IBestmixSharedBusinessServices businessServices)
    {
        await businessServices.ListObjectCache.CacheListObjects<ListNutrient>();
        var allNutrients = businessServices.ListObjectCache.Get<ListNutrient>();
        var wds = businessServices.WorkingDataSet;
        await businessServices.ListObjectCache.CacheListObjects<ListUnitSystem>(new List<int> { wds.UnitSystemId.GetValueOrDefault() });
        ListUnitSystem currentUnitSystem = businessServices.ListObjectCache.Get<ListUnitSystem>(wds.UnitSystemId.GetValueOrDefault());
        return new AnalysisHelper(allNutrients, currentUnitSystem);
    }
}
