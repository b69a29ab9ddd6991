/*
 * Translates equation script text between object IDs and codes, and decides whether a recipe's or
 * ration's requirements or financial equation runs automatically. Translation builds a keyword
 * parser for the target domain type and hands it an EquationIdCodeMapping that supplies the lookup
 * tables. The two run-automatically checks accept only Recipe or Ration. The requirements check
 * needs only a function permission, while the financial check also needs the matching user
 * setting.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Jaldatia.EquationKeywordParser.Enums;
using Jaldatia.EquationKeywordParser.KeywordParser;
using Newtonsoft.Json;

namespace Bestmix.Business.Equations;

public class EquationHelper
{
    private readonly Norrorel.Framework.SharedFunctions.ISharedBusinessServices _businessServices;

    public EquationHelper(Norrorel.Framework.SharedFunctions.ISharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }
    
    public async Task TranslateIdsCodes(Equation entity, CodeMappingDirection direction)
    {
        // Mutably setting these properties will lead to problems
        EquationScript equationScript = entity.EquationScript;
        // The translated text is written back into the entity's existing EquationScript instance,
        // so the caller's entity is changed in place.
        equationScript.EquationScriptText = await TranslateIdsCodes(entity.EquationScript.EquationScriptText, entity.EquationType, entity.ForDomainType, direction);
    }
    
    public async Task<string> TranslateIdsCodes(string equationScriptText, BestmixEquationType bestmixEquationType, NorrorelDomainType forDomainType, CodeMappingDirection direction)
    {
        var kp = new KeywordParser(forDomainType.Name, null, true);

        // No domain-type filter is passed, so the mapping builds ID and code tables for every
        // domain type the parser asks for.
        var eicm = new EquationIdCodeMapping(_businessServices);
        return await kp.GetTranslatedEquation(equationScriptText, direction, eicm);
    }
    
    public static bool RequirementsEquationShouldRunAutomatically(Formula target, PermissionSet permissionSet)
    {
        // Any other formula type returns false here, so the throwing switch arms below are not
        // reached from this method.
        if (!(target is Recipe or Ration)) return false;

        NorrorelFunctionPermission functionPermissionType = target switch
        {
            Recipe => BestmixFunctionPermission.RecipeFunction_ReqEquation,
            Ration => BestmixFunctionPermission.RationFunction_ReqEquation,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        return permissionSet.HasFunctionPermission(functionPermissionType);
    }
    
    public static bool FinancialEquationShouldRunAutomatically(Formula target, PermissionSet permissionSet, IUserSettingsService userSettingsService)
    {
        if (!(target is Recipe or Ration)) return false;
        
        NorrorelFunctionPermission functionPermissionType = target switch
        {
            Recipe => BestmixFunctionPermission.RecipeFunction_FinanEquation,
            Ration => BestmixFunctionPermission.RationFunction_FinanEquation,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        string key = target switch
        {
            Recipe => UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name,
            Ration => UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name,
            _ => throw new ArgumentOutOfRangeException()
        };
        var values = userSettingsService.Data.GetValueForKey(key);
        // A setting that deserializes to null counts as true, so automatic running stays on unless
        // the user has stored false.
        var runAutomatically = values.FromJson<bool?>() ?? true;

        // Both conditions must hold: a stored false disables the run even with permission, and a
        // missing permission disables it even when the setting is true.
        return runAutomatically && permissionSet.HasFunctionPermission(functionPermissionType);
    }
}
