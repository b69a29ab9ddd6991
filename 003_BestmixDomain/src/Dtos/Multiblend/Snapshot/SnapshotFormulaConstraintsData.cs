/*
 * Captures a formula's constraint and settings collections as JSON strings at construction time,
 * so later edits to the formula do not change the snapshot data. Material constraints are
 * serialized for every formula. Every other collection is serialized only for a main formula and
 * stays null otherwise. All properties are get-only, so the captured strings cannot be replaced
 * after construction.
 */
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Multiblend.Snapshot;

public sealed class SnapshotFormulaConstraintsData
{
    public SnapshotFormulaConstraintsData(FormulaData formula)
    {
        // This is the only collection captured whether or not the formula is a main formula.
        MaterialConstraintsJson = formula.MaterialConstraints.ToJson();
        // For a non-main formula, this and the nine properties that follow are null, marking
        // collections that were not captured.
        MainMaterialConstraintsJson =
            formula.IsMainFormula ? formula.MainMaterialConstraints.ToJson() : null;
        ConsolidatedMaterialConstraintsJson =
            formula.IsMainFormula ? formula.ConsolidatedMaterialConstraints.ToJson() : null;
        NutrientConstraintsJson =
            formula.IsMainFormula ? formula.NutrientConstraints.ToJson() : null;
        ExternalMaterialConstraintsJson =
            formula.IsMainFormula ? formula.ExternalMaterialConstraints.ToJson() : null;
        InternalMaterialConstraintsJson =
            formula.IsMainFormula ? formula.InternalMaterialConstraints.ToJson() : null;
        MaterialCostConstraintsJson =
            formula.IsMainFormula ? formula.MaterialCostConstraints.ToJson() : null;
        NutrientCostConstraintsJson = 
            formula.IsMainFormula ? formula.NutrientCostConstraints.ToJson() : null;
        MaterialInfosJson =
            formula.IsMainFormula ? formula.MaterialInfos.ToJson() : null;
        ListIngredientsSettingsJson =
            formula.IsMainFormula ? formula.ListIngredientsSettings.ToJson() : null;
        RecipeDeclarationSettingsJson =
            formula.IsMainFormula ? formula.RecipeDeclarationSettings.ToJson() : null;
    }
    public string MaterialConstraintsJson { get; }
    public string MainMaterialConstraintsJson { get; }
    public string ConsolidatedMaterialConstraintsJson { get; }
    public string NutrientConstraintsJson { get; }
    public string ExternalMaterialConstraintsJson { get; }
    public string InternalMaterialConstraintsJson { get; }
    public string MaterialCostConstraintsJson { get; }
    public string NutrientCostConstraintsJson { get; }
    public string MaterialInfosJson { get; }
    public string ListIngredientsSettingsJson { get; }
    public string RecipeDeclarationSettingsJson { get; }
}
