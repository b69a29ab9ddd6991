/*
 * Copies a formula's main material constraints into snapshots stored on recipes, and later
 * rebuilds main constraints from those snapshots; one flag fixed at construction switches all of
 * it on or off. Saving refills each recipe's snapshot with copies of the main constraints whose
 * FormulaTypedId matches that recipe's typed id. Resurrecting first collects the included recipes
 * by walking recipe-typed material constraints, then turns the snapshots that qualify back into
 * main constraints on the formula, replacing those owned by the same recipes. The formula is
 * marked dirty only when the id-sorted values of its main constraints differ afterwards.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaUsedMainMaterialConstraintsHelper
{
    /// <summary>
    /// When false, both save overloads and both resurrect methods return at once and change
    /// nothing.
    /// </summary>
    public bool SaveMainConstraintsWithSubrecipe { get; }
    
    public FormulaUsedMainMaterialConstraintsHelper(bool saveMainConstraintsWithSubRecipe)
    {
        SaveMainConstraintsWithSubrecipe = saveMainConstraintsWithSubRecipe;
    }

    /// <summary>
    /// Takes the flag from the application settings, so every instance built here follows that
    /// setting.
    /// </summary>
    public static FormulaUsedMainMaterialConstraintsHelper CreateInstance(ApplicationSettings applicationSettings)
    {
        return new FormulaUsedMainMaterialConstraintsHelper(applicationSettings.SaveMainConstraintsWithSubrecipe);
    }

    public void SaveUsedMainMaterialConstraints(MainMaterialConstraintCollection mainMaterialConstraints, List<Recipe> recipes)
    {
        // Only recipes with CloneFromId 0 get a snapshot; clones are passed over and keep whatever
        // snapshot they already hold.
        SaveUsedMainMaterialConstraints(mainMaterialConstraints, recipes.Where(x => x.CloneFromId == 0).Select(x => (x.GetTypedId(), x.UsedMainMaterialConstraints)));
    }

    public void SaveUsedMainMaterialConstraints(MainMaterialConstraintCollection mainMaterialConstraints, IEnumerable<(NorrorelTypedId FormulaTypedId, UsedMainMaterialConstraintCollection UsedMainMaterialConstraintCollection)> formulaTypedIdsWithUsedMainMaterialConstraintCollection)
    {
        if (!SaveMainConstraintsWithSubrecipe)
        {
            return;
        }

        foreach ((NorrorelTypedId FormulaTypedId, UsedMainMaterialConstraintCollection UsedMainMaterialConstraintCollection) in formulaTypedIdsWithUsedMainMaterialConstraintCollection)
        {
            // Clearing first makes the snapshot mirror the current main constraints exactly, so a
            // recipe that owns no main constraints ends up with an empty snapshot.
            UsedMainMaterialConstraintCollection.Clear();

            foreach (MainMaterialConstraint mainMaterialConstraint in mainMaterialConstraints.Where(x => x.FormulaTypedId == FormulaTypedId))
            {
                UsedMainMaterialConstraint usedMainMaterialConstraint = new UsedMainMaterialConstraint(
                    mainMaterialConstraint.MaterialTypeName,
                    mainMaterialConstraint.Id,
                    mainMaterialConstraint.IsConcentrate)
                {
                    Minimum = mainMaterialConstraint.Minimum,
                    Maximum = mainMaterialConstraint.Maximum,
                    LowerLimit = mainMaterialConstraint.LowerLimit,
                    UpperLimit = mainMaterialConstraint.UpperLimit,
                    RootMinimum = mainMaterialConstraint.RootMinimum,
                    RootMaximum = mainMaterialConstraint.RootMaximum,
                    ConstraintTypeName = mainMaterialConstraint.ConstraintTypeName,
                };
                UsedMainMaterialConstraintCollection.Add(usedMainMaterialConstraint);
            }
        }
    }

    public void ResurrectUsedMainMaterialConstraintsRecursive(Formula? mainFormula, Recipe? includedRecipe)
    {
        if (!SaveMainConstraintsWithSubrecipe || mainFormula is null)
        {
            return;
        }

        // The set records visited recipes, so a recipe reached twice, or a cycle of recipes
        // including each other, is handled once.
        HashSet<Recipe> includedRecipes = new HashSet<Recipe>();
        GetIncludedRecipes(mainFormula, includedRecipe, includedRecipes);
        ResurrectUsedMainMaterialConstraints(mainFormula, includedRecipes);
    }

    private static void GetIncludedRecipes(Formula? mainFormula, Recipe? includedRecipe, HashSet<Recipe> includedRecipes)
    {
        // Add returns false for a recipe already in the set, which ends that branch; a sub formula
        // that is not a Recipe arrives here as null and ends it too.
        if (includedRecipe is null || !includedRecipes.Add(includedRecipe))
        {
            return;
        }

        foreach (MaterialConstraint materialConstraint in includedRecipe.MaterialConstraints.Where(x => x.IsRecipe))
        {
            // Only called after the public entry point has returned on a null main formula, so the
            // null-forgiving operator holds.
            Recipe? subFormula = mainFormula!.GetSubFormula(materialConstraint.MaterialTypedId) as Recipe;

            GetIncludedRecipes(mainFormula, subFormula, includedRecipes);
        }
    }

    public void ResurrectUsedMainMaterialConstraints(Formula mainFormula, IEnumerable<Recipe> includedRecipes)
    {
        if (!SaveMainConstraintsWithSubrecipe)
        {
            return;
        }

        List<MainMaterialConstraint> mainMaterialConstraintsToResurrect = new List<MainMaterialConstraint>();

        foreach (Recipe recipe in includedRecipes.Where(x => x.UsedMainMaterialConstraints.IsNotNullOrEmpty()))
        {
            NorrorelTypedId recipeTypedId = recipe.GetTypedId();

            foreach (UsedMainMaterialConstraint usedMainMaterialConstraint in recipe.UsedMainMaterialConstraints)
            {
                // AbsoluteRef and AmountRef snapshots are skipped when the main formula lacks a
                // valid reference nutrient and value; every other type passes this test.
                if (!((usedMainMaterialConstraint.ConstraintTypeName != BestmixFormulaMaterialConstraintType.AbsoluteRef.Name
                          && usedMainMaterialConstraint.ConstraintTypeName != BestmixFormulaMaterialConstraintType.AmountRef.Name)
                        || mainFormula.HasValidReferenceNutrientAndValue))
                {
                    continue;
                }

                // An AmountRefRecipe snapshot also needs the recipe's own reference, and any
                // snapshot is kept only if the recipe still has a constraint for that material
                // with the same concentrate flag.
                if ((usedMainMaterialConstraint.ConstraintTypeName != BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name
                        || recipe.HasValidReferenceNutrientAndValue)
                    && recipe.MaterialConstraints.Find(usedMainMaterialConstraint.MaterialTypedId, usedMainMaterialConstraint.IsConcentrate) != null)
                {
                    // The rebuilt constraint is owned by the recipe, taking its domain type name
                    // and id from the recipe's typed id.
                    MainMaterialConstraint mainMaterialConstraintToResurrect = new MainMaterialConstraint(
                        usedMainMaterialConstraint.MaterialTypeName,
                        usedMainMaterialConstraint.Id,
                        usedMainMaterialConstraint.IsConcentrate,
                        recipeTypedId.DomainTypeName,
                        recipeTypedId.Id)
                    {
                        ConstraintTypeName = usedMainMaterialConstraint.ConstraintTypeName,
                        Minimum = usedMainMaterialConstraint.Minimum,
                        Maximum = usedMainMaterialConstraint.Maximum,
                        LowerLimit = usedMainMaterialConstraint.LowerLimit,
                        UpperLimit = usedMainMaterialConstraint.UpperLimit,
                        RootMinimum = usedMainMaterialConstraint.RootMinimum,
                        RootMaximum = usedMainMaterialConstraint.RootMaximum,
                    };
                    mainMaterialConstraintsToResurrect.Add(mainMaterialConstraintToResurrect);
                }
            }
        }

        // Values before the change, sorted by Id, kept only for the comparison below.
        var mainMaterialConstraints = mainFormula.MainMaterialConstraints
            .Select(x => new MainMaterialConstraintEntry(x.Id, x.Minimum, x.Maximum, x.LowerLimit, x.UpperLimit, x.RootMinimum, x.RootMaximum, x.ConstraintTypeName))
            .OrderBy(i => i.Id).ToList();

        var includedFormulasWithMainConstraintsToResurrect = mainMaterialConstraintsToResurrect.Select(x => x.FormulaTypedId).ToHashSet();

        // Only recipes with at least one rebuilt constraint lose their existing main constraints;
        // a recipe whose snapshots were all filtered out keeps its current ones.
        mainFormula.MainMaterialConstraints.RemoveAll(x => includedFormulasWithMainConstraintsToResurrect.Contains(x.FormulaTypedId));
        mainFormula.MainMaterialConstraints.AddRange(mainMaterialConstraintsToResurrect);

        var mainMaterialConstraintsAfter = mainFormula.MainMaterialConstraints
            .Select(x => new MainMaterialConstraintEntry(x.Id, x.Minimum, x.Maximum, x.LowerLimit, x.UpperLimit, x.RootMinimum, x.RootMaximum, x.ConstraintTypeName))
            .OrderBy(i => i.Id).ToList();

        if (!CheckMainMaterialConstraintsAreEqual(mainMaterialConstraints, mainMaterialConstraintsAfter))
        {
            mainFormula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Data);
        }
    }

    /// <summary>
    /// Record equality compares just these fields, so a change only in owner or material name does
    /// not count as a difference.
    /// </summary>
    private record MainMaterialConstraintEntry(int Id, double? Minimum, double? Maximum, double? LowerLimit, double? UpperLimit, double? RootMinimum, double? RootMaximum, string ConstraintTypeName);

    private static bool CheckMainMaterialConstraintsAreEqual(List<MainMaterialConstraintEntry> mainMaterialConstraints, List<MainMaterialConstraintEntry> mainMaterialConstraintsAfter)
    {
        // Except works as a set operation: before [A, A, B] and after [A, B, B] both have count 3
        // and nothing left over, so they compare as equal.
        return mainMaterialConstraints.Count == mainMaterialConstraintsAfter.Count
               && !mainMaterialConstraints.Except(mainMaterialConstraintsAfter).Any();
    }
}
