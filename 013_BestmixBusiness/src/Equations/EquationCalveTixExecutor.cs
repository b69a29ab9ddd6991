using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Security;
using Bestmix.Business.Helpers.CalveTix;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Equations;

/// <summary>
/// Sends the formula's composition (ingredient relation codes with their amounts) and its
/// recipe/ration parameters to the CalveTix LCIA method named by the script, and writes the
/// returned values into the formula's result parameters. Built with the short constructor it has
/// no data source and only reports the missing configuration.
/// </summary>
public class EquationCalveTixExecutor : NorrorelScriptFunctionExecutor, IEquationCalveTixApiExecutor
{
    private readonly ApplicationSettings _applicationSettings;
    private readonly PermissionSet _permissions;
    private readonly string _tenantGuid;
    private readonly int _userId;
    private readonly ICalveTixHelper _calveTixHelper;
    private readonly bool _isLoggingEnabled;
    private readonly bool _runsInEditor;
    private readonly Func<CalveTixInputData> _getCalveTixInputData;
    private readonly Guid? _calveTixUserId;

    public EquationCalveTixExecutor(ApplicationSettings applicationSettings, PermissionSet permissions)
    {
        _applicationSettings = applicationSettings;
        _permissions = permissions;
    }

    public EquationCalveTixExecutor(ApplicationSettings applicationSettings, PermissionSet permissions, string tenantGuid, int userId, ICalveTixHelper calveTixHelper,
        bool isLoggingEnabled, bool runsInEditor, Func<CalveTixInputData> getCalveTixInputData, Guid? calveTixUserId)
        : this(applicationSettings, permissions)
    {
        _tenantGuid = tenantGuid;
        _userId = userId;
        _calveTixHelper = calveTixHelper;
        _isLoggingEnabled = isLoggingEnabled;
        _runsInEditor = runsInEditor;
        _getCalveTixInputData = getCalveTixInputData;
        _calveTixUserId = calveTixUserId;
    }

    public bool ExecuteOpteinicsAPI(string method)
    {
        if (!_permissions.HasFeature((NorrorelFeature)BestmixFeature.CalveTixEssential))
        {
            ThrowException(BestmixToken.ErrMsg_CalveTixInsufficientPermission);
        }

        if (_getCalveTixInputData == null)
        {
            ThrowException(BestmixToken.ErrMsg_CalveTixNotConfiguredProperly);
        }

        var inputData = _getCalveTixInputData();
        if (!_calveTixHelper.Authorize(inputData.CalveTixData))
        {
            ThrowException(BestmixToken.ErrMsg_CalveTixUrlNotConfiguredProperly);
        }

        var ingredientCodes = inputData.IngredientCrossReference.RelationMappings.Where(x => !string.IsNullOrWhiteSpace(x.RelationCode)).ToDictionary(x => x.EntityId, x => x.RelationCode);
        var parameterCodes = inputData.RecipeRationParameterCrossReference.RelationMappings.Where(x => !string.IsNullOrWhiteSpace(x.RelationCode)).ToDictionary(x => x.EntityId, x => x.RelationCode);
        var resultParameterIds = inputData.ResultParameterCrossReference.RelationMappings.Where(x => !string.IsNullOrWhiteSpace(x.RelationCode)).ToDictionary(x => x.RelationCode, x => x.EntityId, StringComparer.OrdinalIgnoreCase);

        var formula = inputData.Formulas.First();
        var body = new JObject
        {
            ["tenant"] = _tenantGuid,
            ["user"] = _calveTixUserId?.ToString() ?? _userId.ToString(),
            ["formula"] = formula.Code,
            // Ingredients without a relation code cannot be identified by CalveTix and are left out.
            ["ingredients"] = new JArray(formula.Composition.Where(x => x.IsIngredient && ingredientCodes.ContainsKey(x.Id))
                .Select(x => new JObject { ["code"] = ingredientCodes[x.Id], ["amount"] = x.AmountOnBase })),
            ["parameters"] = new JObject(formula.ParameterValues.Where(x => parameterCodes.ContainsKey(x.ParameterId))
                .Select(x => new JProperty(parameterCodes[x.ParameterId], x.Value)))
        }.ToString();
        SilentLog(body);

        var rawResult = _calveTixHelper.GetLcia(body, method);
        SilentLog(rawResult);

        // Only returned codes that map to a result parameter present in the formula are written.
        foreach (var property in JObject.Parse(rawResult).Properties())
        {
            if (resultParameterIds.TryGetValue(property.Name, out var parameterId)
                && formula.ParameterValues.FirstOrDefault(x => x.ParameterId == parameterId) is { } parameterValue
                && property.Value.Type is JTokenType.Float or JTokenType.Integer)
            {
                parameterValue.Value = property.Value.Value<double>();
            }
        }

        return true;
    }

    private void SilentLog(string msg)
    {
        if (_isLoggingEnabled)
        {
            AppendToOutputLog(msg);
        }
    }

    private static void ThrowException(NorrorelTranslateToken errorToken)
    {
        var message = errorToken.TokenTranslatedValue == "NO PROVIDER SET"
            ? errorToken.TokenDefaultValue
            : errorToken.TokenTranslatedValue;

        throw new NorrorelException(NorrorelExceptionCode.ScriptingCalveTixError, message);
    }
}
