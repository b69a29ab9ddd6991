/*
 * Extends the per-recipe row with a readable label for the recipe. The label is built from the
 * recipe's code, its description, an optional version text, its site and an optional customer. The
 * constructor passes all of its arguments except useRecipeVersions on to the base class. That flag
 * is kept here and decides whether the version text is part of the label.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;
using static Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;

/// <summary>
/// Dto object to show the detail data of a recipe and material in the batch processing algorithms: compare composition and change composition.
/// </summary>
public class BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow : BatchProcessingRecipeChangeCompositionPerRecipeRow
{
    private readonly bool _useRecipeVersions;

    /// <summary>
    /// useRecipeVersions is fixed at construction because the field is readonly, so whether the
    /// label includes the version cannot change afterwards.
    /// </summary>
    public BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow(int formulaId, bool isQuantityCheckedInTemplate, NorrorelTypedId materialTypedId, MaterialConstraint materialConstraint, CompositionValue compositionValue, string translatedEnumKey, string changeCompositionResultName, string possibleConstraintTypesFilterValue, List<BestmixFormulaMaterialConstraintType> constraintTypes, bool isReadOnlyComposition, bool useRecipeVersions, bool isTargetNotValid)
        : base(formulaId, isQuantityCheckedInTemplate, materialTypedId, materialConstraint, compositionValue, translatedEnumKey, changeCompositionResultName, possibleConstraintTypesFilterValue, constraintTypes, isReadOnlyComposition, isTargetNotValid)
    {
        this._useRecipeVersions = useRecipeVersions;
    }

    /// <summary>
    /// Rebuilt on each read from Recipe. For example, code "A1", description "Mix", versions on
    /// with display value "3", and site "North" give "A1 - Mix 3 -  " followed by the site token, "
    /// North", and no customer part when CustomerId is -1.
    /// </summary>
    [JsonIgnore]
    public string RecipeDomainKey => this.Recipe.Code + " - " + this.Recipe.DescriptionOrNoDescription +
                                     (this._useRecipeVersions ? " " + this.RecipeVersionDisplayValue : "") + " -  " +
                                     Field_Site.TokenTranslatedValue + " " +
                                     this.Recipe.Site.DescriptionOrNoDescription +
                                     (this.Recipe.CustomerId == -1 ? "" : " - " + Field_Customer.TokenTranslatedValue + " " + this.Recipe.Customer.DescriptionOrNoDescription);

    private string recipeVersionDisplayValue;

    /// <summary>
    /// Part of RecipeDomainKey when versions are used, so the setter notifies that label too.
    /// </summary>
    public string RecipeVersionDisplayValue
    {
        get
        {
            return this.recipeVersionDisplayValue;
        }

        set
        {
            if (string.Equals(this.recipeVersionDisplayValue, value, StringComparison.Ordinal))
                return;
            this.recipeVersionDisplayValue = value;
            this.NotifyOfPropertyChange("RecipeDomainKey");
            this.NotifyOfPropertyChange("RecipeVersionDisplayValue");
        }
    }
}
