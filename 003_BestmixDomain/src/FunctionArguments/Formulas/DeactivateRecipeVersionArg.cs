/*
 * Argument for switching which recipe version is active, with two constructor modes. One names the
 * formula master by guid and adds optional flags. The other names the recipe to deactivate and the
 * recipe to activate by id, leaving OldActiveRecipeId null in the first mode.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class DeactivateRecipeVersionArg : CustomFunctionArgument
{
    public int NewActiveVersionId { get; set; }
    public int? OldActiveRecipeId { get; set; }
    public Guid FormulaMasterGuid { get; set; }
    public bool SaveNewActiveVersion { get; set; }
    public bool SaveAuditFieldsAsIs { get; set; }

    public bool SetActiveIfOnlyOne { get; set; }

    public DeactivateRecipeVersionArg() { }

    public DeactivateRecipeVersionArg(
        int newActiveVersionId,
        Guid formulaMasterGuid,
        bool saveNewActiveVersion = false,
        bool saveAuditFieldsAsIs = false,
        bool setActiveIfOnlyOne = false
    )
    {
        NewActiveVersionId = newActiveVersionId;
        FormulaMasterGuid = formulaMasterGuid;
        SaveNewActiveVersion = saveNewActiveVersion;
        SaveAuditFieldsAsIs = saveAuditFieldsAsIs;
        SetActiveIfOnlyOne = setActiveIfOnlyOne;
    }

    /// <summary>
    /// This mode leaves FormulaMasterGuid as Guid.Empty and SetActiveIfOnlyOne false. It always
    /// sets SaveNewActiveVersion to true.
    /// </summary>
    public DeactivateRecipeVersionArg(int recipeIdToDeactivate, int recipeIdToActivate)
    {
        OldActiveRecipeId = recipeIdToDeactivate;
        NewActiveVersionId = recipeIdToActivate;
        SaveNewActiveVersion = true;
        SaveAuditFieldsAsIs = false;
    }
}
