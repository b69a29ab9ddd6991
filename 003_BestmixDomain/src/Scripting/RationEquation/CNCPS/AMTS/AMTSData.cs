/*
 * Turns a ration into the JSON request body for the AMTS evaluation service, then writes the
 * service's results back into the ration's parameter values. The constructor reads three
 * code-to-id maps (nutrients, input parameters, result parameters) from the equation model
 * settings. It pairs each code with the matching analysis or parameter value of the ration and
 * builds one ingredient entry per composition line. GenerateRequestBody serialises the inputs and
 * ingredients, and UpdateParameterValues later applies the parsed response. Both methods read
 * lists filled during construction, so the request and the response must go through the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json.Linq;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS;

public class AMTSData
{
    private readonly Bestmix.Domain.DomainObjects.Formulas.Ration _source;
    private readonly EquationModel _equationModel;
    private readonly IAnalysisValueScriptConverter _analysisConverter;
    /// <summary>
    /// Maps each AMTS field code to a Bestmix id; a code whose id is null stays in the map but is
    /// dropped during initialization.
    /// </summary>
    private readonly Dictionary<string, int?> _nutrientIdByAMTSCode;
    private readonly Dictionary<string, int?> _inputParameterIdByAMTSCode;
    private readonly Dictionary<string, int?> _resultParameterIdByAMTSCode;
    /// <summary>
    /// These lists are assigned only in InitializeData, which the constructor calls, and the public
    /// methods only read them.
    /// </summary>
    private List<AMTSAnalysisValue> _amtsAnalysisValues;
    private List<AMTSParameterValue> _amtsInputParameterValueMapping;
    private List<AMTSParameterValue> _amtsResultParameterValueMapping;
    private List<AMTSIngredient> _amtsIngredients;

    public AMTSData(Bestmix.Domain.DomainObjects.Formulas.Ration source, EquationModel equationModel, IAnalysisValueScriptConverter analysisConverter)
    {
        _source = source;
        _equationModel = equationModel;
        _analysisConverter = analysisConverter;

        _nutrientIdByAMTSCode = CreateMapper(BestmixEquationModelSettingsKey.Nutrients.Name);
        _inputParameterIdByAMTSCode = CreateMapper(BestmixEquationModelSettingsKey.InputParameters.Name);
        _resultParameterIdByAMTSCode = CreateMapper(BestmixEquationModelSettingsKey.ResultParameters.Name);

        // Must run last in the constructor because it reads _source and the three maps assigned
        // above.
        InitializeData(_nutrientIdByAMTSCode, _inputParameterIdByAMTSCode, _resultParameterIdByAMTSCode);
    }

    public string GenerateRequestBody(IParameterValueScriptConverter parameterConverter, Action<string> logger)
    {
        // Keys are unique because they come from a dictionary's keys, and AMTSMappings.Get is
        // handed to each value as the mapping lookup.
        var inputParameters = _amtsInputParameterValueMapping.ToDictionary(
            x => x.AMTSCode, 
            x => x.GetValue(parameterConverter, logger, AMTSMappings.Get)
        );

        // TryAdd never overwrites, so a mapped input parameter whose code is AnimalType or Name
        // wins over these defaults.
        var animalType = AMTSMappings.Get("AnimalType", _source.ModelAnimalGroup.Name);
        inputParameters.TryAdd("AnimalType", animalType);
        inputParameters.TryAdd("Name", "default");

        // Null values are left out of the JSON rather than sent as null, both at the top level and
        // inside each ingredient. IngredAmts is a separate array in the same order as Ingredients;
        // an ingredient whose AmountDM is null contributes 0 there.
        return new JObject(
            inputParameters.Where(parameter => parameter.Value is not null)
                .Select(parameter => new JProperty(parameter.Key, parameter.Value))
                .Concat([
                    new JProperty("Ingredients", new JArray(_amtsIngredients.Select(ingredient =>
                        new JObject(ingredient
                            .Where(parameter => parameter.Value is not null)
                            .Select(prop => new JProperty(prop.AMTSCode, prop.Value))
                        ))
                    )),
                    new JProperty("IngredAmts", new JArray(_amtsIngredients.Select(ingredient => ingredient.OldValue)))
                ])
        ).ToString();
    }

    public void UpdateParameterValues(JObject response, IParameterValueScriptConverter parameterConverter, bool isLoggingEnabled, Action<string> logger)
    {
        // Only result parameters mapped during construction are updated. A code missing from the
        // response gives a null token from the indexer, and that null is passed to Update.
        foreach (var parameter in _amtsResultParameterValueMapping)
        {
            parameter.Update(response[parameter.AMTSCode], parameterConverter, isLoggingEnabled, logger);
        }
    }

    private Dictionary<string, int?> CreateMapper(string name)
    {
        // A missing settings key gives an empty map, so that category contributes nothing. Each
        // setting value is cast to EquationModelBlobValueReference, and a value of any other type
        // makes the cast throw.
        return _equationModel.EquationModelSettings.TryGetValue(name, out var setting)
            ? setting.Select(x => (x.Key, Value: (EquationModelBlobValueReference)x.Value)).ToDictionary(x => x.Key, x => x.Value.ReferenceId)
            : new Dictionary<string, int?>();
    }
    
    private void InitializeData(Dictionary<string, int?> nutrientIdByAMTSCode, Dictionary<string, int?> inputParameterIdByAMTSCode, Dictionary<string, int?> resultParameterIdByAMTSCode)
    {
        // The id sets filter the ration's values down to those referenced by some AMTS code; null
        // ids sit in the sets but match no entity.
        var analysisValues = new HashSet<int?>(nutrientIdByAMTSCode.Values);
        var inputParameterValues = new HashSet<int?>(inputParameterIdByAMTSCode.Values);
        var resultParameterValues = new HashSet<int?>(resultParameterIdByAMTSCode.Values);
        
        // ToDictionary throws if the filtered values contain two entries for the same nutrient id,
        // or two for the same parameter id.
        var analysisValueByNutrientId = _source.Analysis.Where(analysisValue => analysisValues.Contains(analysisValue.NutrientId)).ToDictionary(analysisValue => analysisValue.NutrientId);
        var parameterValueByInputParameterId = _source.ParameterValues.Where(parameterValue => inputParameterValues.Contains(parameterValue.ParameterId)).ToDictionary(parameterValue => parameterValue.ParameterId);
        var parameterValueByResultParameterId = _source.ParameterValues.Where(parameterValue => resultParameterValues.Contains(parameterValue.ParameterId)).ToDictionary(parameterValue => parameterValue.ParameterId);

        var analysisValueByAMTSCode = GetBestmixEntityCodeByAMTSCode(nutrientIdByAMTSCode, analysisValueByNutrientId);
        var inputParameterValueByAMTSCode = GetBestmixEntityCodeByAMTSCode(inputParameterIdByAMTSCode, parameterValueByInputParameterId);
        var resultParameterValueByAMTSCode = GetBestmixEntityCodeByAMTSCode(resultParameterIdByAMTSCode, parameterValueByResultParameterId);
        
        _amtsAnalysisValues = analysisValueByAMTSCode.Select(kvp => new AMTSAnalysisValue(kvp.Key, kvp.Value)).ToList();
        _amtsInputParameterValueMapping = inputParameterValueByAMTSCode.Select(kvp => new AMTSParameterValue(kvp.Key, kvp.Value)).ToList();
        _amtsResultParameterValueMapping = resultParameterValueByAMTSCode.Select(kvp => new AMTSResultParameterValue(kvp.Key, kvp.Value)).Cast<AMTSParameterValue>().ToList();
        // Must follow the assignment of _amtsAnalysisValues, because each ingredient iterates that
        // list.
        _amtsIngredients = InstantiateAMTSIngredients();
    }
    
    /// <summary>
    /// Joins code-to-id with id-to-entity and skips codes whose id is null or absent from the
    /// ration. For example, {CP:12, NDF:null, Fat:99} checked against a ration holding only
    /// nutrient 12 yields {CP: nutrient 12's value}.
    /// </summary>
    private Dictionary<string, TEntity> GetBestmixEntityCodeByAMTSCode<TEntity>(Dictionary<string, int?> bestmixEntityIdByAMTSCode, Dictionary<int, TEntity> entityCodeByEntityId)
    {
        var result = new Dictionary<string, TEntity>();
        foreach (var code in bestmixEntityIdByAMTSCode.Keys)
        {
            var computedValue = bestmixEntityIdByAMTSCode[code];
            if (computedValue.HasValue && entityCodeByEntityId.TryGetValue(computedValue.Value, out var entity))
            {
                result.Add(code, entity);
            }
        }

        return result;
    }

    private List<AMTSIngredient> InstantiateAMTSIngredients()
    {
        var result = new List<AMTSIngredient>();
        
        // Each composition line becomes one ingredient holding one overlay per mapped nutrient,
        // then ID, then FeedType, in that order.
        foreach (var compositionValue in _source.ScriptComposition)
        {
            var ingredientOverlays = compositionValue.Analysis;
            var ingredientCode = compositionValue.IngredientCode;
            
            //DM is processed in a special mannter
            var amtsIngredient = new AMTSIngredient(ingredientCode, compositionValue.AmountDM ?? 0);

            foreach (var analysisValue in _amtsAnalysisValues)
            {
                var amtsCode = analysisValue.AMTSCode;
                var nutrientId = analysisValue.NutrientId;

                var ingredientOverlay = ingredientOverlays.GetByNutrientId(nutrientId);

                // The overlay's value on dry matter passes through the analysis converter's getter
                // before it is sent.
                var overlayValue = _analysisConverter.ConvertGet(null, "ValueOnDryMatter", ingredientOverlay.ValueOnDryMatter, null);
                var amtsObject = new AMTSIngredientOverlay(amtsCode, overlayValue, nutrientId, ingredientOverlay);
                
                amtsIngredient.Add(amtsObject);
            }

            //add ingredient ID
            var IDParameter = new AMTSObject("ID", ingredientCode);
            amtsIngredient.Add(IDParameter);

            //add feed type
            var feedTypeParameter = new AMTSObject("FeedType", GetFeedType(compositionValue));
            amtsIngredient.Add(feedTypeParameter);

            result.Add(amtsIngredient);
        }

        return result;
    }

    private static string GetFeedType(ScriptFormulaCompositionValue compositionValue)
    {
        // Every ingredient must carry an IngredientCategory parameter; the first one lacking it
        // aborts the whole request.
        if (compositionValue.ParameterValues.All(x => x.ParameterCode != "IngredientCategory"))
        {
            var token = BestmixToken.MsgBox_Equation_CNCPSMappingError;
            var messageOrTokenValue = token.WithParams("IngredientCategory").TokenTranslatedValue;
            // When the translation comes back as the NO PROVIDER SET marker, the token's default
            // text is formatted with the parameter name instead.
            var message = messageOrTokenValue == "NO PROVIDER SET" ? string.Format(token.TokenDefaultValue, "IngredientCategory") : messageOrTokenValue;

            throw new NorrorelException(
                NorrorelExceptionCode.CNCPSRequestError,
                message
            );
        }
        
        // The first IngredientCategory entry is used, and its list code is translated to the AMTS
        // feed type through AMTSMappings.
        var value = (compositionValue.ParameterValues.First(x => x.ParameterCode == "IngredientCategory").Value as ParameterListValue).Code;
        return AMTSMappings.Get("IngredientCategory", value);
    }
}
