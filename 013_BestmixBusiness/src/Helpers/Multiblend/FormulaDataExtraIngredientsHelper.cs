/*
 * Adds extra ingredients to a FormulaData using a named action, which selects one of the
 * base-class adjustment routines. The base class calls GetIngredientAnalysis to get nutrient
 * values for the composition. That method briefly adds any missing extra ingredients to the
 * formula's composition and gets the analysis from FormulaDataHelper. It then removes those same
 * entries, so the caller's composition ends up unchanged.
 */
extern alias Reporting;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Reporting.Common;
using Newtonsoft.Json;
using IngredientAnalysisValues = Bestmix.Domain.Dtos.Formulas.IngredientAnalysisValues;
using MaterialConstraint = Bestmix.Domain.Blobs.MaterialConstraint;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.Multiblend;

public class FormulaDataExtraIngredientsHelper : ExtraIngredientsHelperBase<FormulaData>
{
    /// <summary>
    /// Lookup of formulas by typed id, passed unchanged to the analysis call with the nutrient map
    /// and formula cache.
    /// </summary>
    private readonly IDictionary<NorrorelTypedId, FormulaData> _formulasByTypedId;
    private readonly Dictionary<int, INutrient> _nutrientsById;
    private readonly FormulaCache _formulaCache;
    /// <summary>
    /// Site used for the analysis; it may be null and is passed on as is.
    /// </summary>
    private readonly int? _analysisSiteId;

    public FormulaDataExtraIngredientsHelper(IBestmixSharedBusinessServices businessServices,
        string defaultConstraintTypeName, FormulaData formula,
        ExtraIngredientValueCollection extraIngredientValueCollection, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        Dictionary<int, INutrient> nutrientsById, FormulaCache formulaCache, int? analysisSiteId)
        : base(businessServices, defaultConstraintTypeName, formula, extraIngredientValueCollection)
    {
        _formulasByTypedId = formulasByTypedId;
        _nutrientsById = nutrientsById;
        _formulaCache = formulaCache;
        _analysisSiteId = analysisSiteId;
    }

    /// <summary>
    /// If the value collection is null or empty, this returns false before the action name is
    /// checked. So an unknown name with no values gives false, not NotImplementedException.
    /// </summary>
    public async Task<bool> AddExtraIngredients(string extraIngredientActionName)
    {
        if (_extraIngredientValueCollection != null &&
            _extraIngredientValueCollection.Any())
        {
            switch (extraIngredientActionName)
            {
                case "AddOnTopBatchWeightIsAdjusted":
                    return await AddOnTopBatchWeightIsAdjusted();
                case "AddAsPartHighestAmountMaterialIsAdjusted":
                    return await AddAsPartHighestAmountMaterialIsAdjusted();
                case "AddAsPartMaterialsAreProportionallyAdjusted":
                    return await AddAsPartMaterialsAreProportionallyAdjusted();
                case "AddAsPartFloaterMaterialIsAdjusted":
                    // The floater routine returns a tuple, and only its first item, the success
                    // flag, is returned here.
                    return (await AddAsPartFloaterMaterialIsAdjusted()).Item1;
                case "AddAsPartSelectedIngredientIsAdjusted":
                    return await AddAsPartSelectedIngredientIsAdjusted();
                case "AddAsPartViaNutrientValueFloaterOrHighestAmountMaterialIsAdjusted":
                    return await AddAsPartViaNutrientValueFloaterOrHighestAmountMaterialIsAdjusted();
                case "AddOnTopViaNutrientValueBatchWeightIsAdjusted":
                    return await AddOnTopViaNutrientValueBatchWeightIsAdjusted();
                default:
                    throw new NotImplementedException("ExtraIngredientAction " + extraIngredientActionName +
                                                      " hasn't been implemented yet.");
            }
        }

        return false;
    }

    protected override async Task<List<IngredientAnalysisValues>> GetIngredientAnalysis()
    {
        // Makes one non-concentrate ingredient entry per extra value and keeps only those the
        // composition lacks. For example, with extras A and B where A is already present, only B
        // is added.
        var addComposition = _extraIngredientValueCollection
            .Select(x =>
                new CompositionValue(BestmixDomainType.Ingredient.Name, x.Id, false))
            .Where(x => _formula.Composition.Find(x.MaterialTypedId, x.IsConcentrate) == null).ToList();

        if (addComposition.Any())
        {
            _formula.Composition.AddRange(addComposition);
        }
        
        FormulaDataHelper formulaDataHelper = new FormulaDataHelper(_businessServices);
        
        // The analysis runs while the composition holds the temporary entries, so the extra
        // ingredients are part of the result.
        var result = await formulaDataHelper.GetIngredientAnalysisAfterAddingExtraIngredients(
            _analysisSiteId, _formula, _formulaCache, _formulasByTypedId, _nutrientsById, true, false);

        // Only the entries added above are removed, so ingredients already in the formula stay. If
        // the analysis call throws, this step does not run and the added entries remain.
        if (addComposition.Any())
        {
            _formula.Composition.RemoveRange(addComposition);
        }

        return result;
    }

    protected override void AddMaterials(List<MaterialConstraint> addedMaterialConstraints)
    {
        
    }
}
