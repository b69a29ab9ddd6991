/*
 * Maps the recipe-level columns of a formula row onto a RecipeBase domain object, and defines a
 * small immutable holder for post-processing options. RecipeBaseRowModel extends FormulaRowModel.
 * HydrateDomainObject first lets the base class fill the formula-level members. It then assigns
 * its own scalar columns directly and parses each JSON column with FromJson, using a newly
 * constructed default object when the column is null. The caller supplies the RecipeBase instance,
 * which is filled in place rather than returned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.Blobs.Labels;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Abstract, so only derived row models are created; the protected constructor marks each of
    /// them as a base row.
    /// </summary>
    public abstract class RecipeBaseRowModel : FormulaRowModel
    {
        #region Properties

        public string ConcentrateRatioConstraintsJson { get; set; }
        public int? SaveAsIngredientId { get; set; }
        public string DosingPlacesJson { get; set; }
        public string GhsPhysicalStateName { get; set; }
        public string GhsClassificationJson { get; set; }
        public string GhsClassificationsPerIngredientJson { get; set; }
        public string ListIngredientsSettingsJson { get; set; }
        public string RecipeDeclarationSettingsJson { get; set; }
        public int? ArticleId { get; set; }
        public bool IsRowBase { get; set; }
        public bool IsRowConcentrate { get; set; }
        public bool HasPushPullData { get; set; }
        public string AllergenValuesJson { get; set; }
        public string ClaimValuesJson { get; set; }
        public double FormulaEvaporationFactor { get; set; }
        public string ServingsJson { get; set; }
        public bool AllowManualAnalysis { get; set; }
        public string MeasureValuesJson { get; set; }
        public bool ApplyProductionParameters { get; set; }
        public int? AllergenPortionId { get; set; }
        public double? Scrap { get; set; }
        public string MaterialScrapValuesJson { get; set; }
        public bool IgnoreIngredientRehydrationFactor { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Kept out of JSON, so a serialized row carries servings only through ServingsJson.
        /// HydrateDomainObject sets recipeBase.Servings from ServingsJson, not from this property.
        /// </summary>
        [JsonIgnore]
        public ServingsValue Servings { get; set; }
       
        protected RecipeBaseRowModel()
            : base()
        {
            // Every derived row starts with IsRowBase set to true, and a derived constructor or a
            // later assignment must set it explicitly to change it.
            this.IsRowBase = true;
        }

        public void HydrateDomainObject(RecipeBase recipeBase)
        {
            // Runs before the recipe-level assignments. For any member set both by the base and
            // below, the value assigned here is the one left on recipeBase.
            base.HydrateDomainObject(recipeBase);
            recipeBase.FormulaConcentrateRatioConstraints = ConcentrateRatioConstraintsJson != null ? ConcentrateRatioConstraintsJson.FromJson<ConcentrateRatioConstraintCollection>() : new ConcentrateRatioConstraintCollection();
            recipeBase.SaveAsIngredientId = SaveAsIngredientId;
            recipeBase.DosingPlaces = DosingPlacesJson != null ? DosingPlacesJson.FromJson<IngredientDosingPlaceValueCollection>() : new IngredientDosingPlaceValueCollection();
            recipeBase.GhsPhysicalStateName = GhsPhysicalStateName;
            recipeBase.GhsClassifications = GhsClassificationJson != null ? GhsClassificationJson.FromJson<EntityIdBlobCollection>() : new EntityIdBlobCollection();
            recipeBase.GhsClassificationsPerIngredient = GhsClassificationsPerIngredientJson != null ? GhsClassificationsPerIngredientJson.FromJson<GhsClassificationCollection>() : new GhsClassificationCollection();
            recipeBase.ListIngredientsSettings = ListIngredientsSettingsJson != null ? ListIngredientsSettingsJson.FromJson<ListIngredientsSettings>() : new ListIngredientsSettings();
            recipeBase.RecipeDeclarationSettings = RecipeDeclarationSettingsJson != null ? RecipeDeclarationSettingsJson.FromJson<RecipeDeclarationSettings>() : new RecipeDeclarationSettings();
            recipeBase.ArticleId = ArticleId;
            recipeBase.HasPushPullData = HasPushPullData;
            recipeBase.AllergenValues = AllergenValuesJson != null ? AllergenValuesJson.FromJson<AllergensCollection>() : new AllergensCollection();
            recipeBase.ClaimValues = ClaimValuesJson != null ? ClaimValuesJson.FromJson<ClaimsCollection>() : new ClaimsCollection();
            // For example, a null ServingsJson leaves recipeBase.Servings as a new ServingsValue
            // rather than null.
            recipeBase.Servings = ServingsJson != null ? ServingsJson.FromJson<ServingsValue>() : new ServingsValue();
            recipeBase.FormulaEvaporationFactor = FormulaEvaporationFactor;
            recipeBase.AllowManualAnalysis = AllowManualAnalysis;
            recipeBase.MeasureValues = MeasureValuesJson != null ? MeasureValuesJson.FromJson<MeasuresCollection>() : new MeasuresCollection();
            recipeBase.ApplyProductionParameters = ApplyProductionParameters;
            recipeBase.AllergenPortionId = AllergenPortionId;
            recipeBase.Scrap = Scrap;
            recipeBase.MaterialScrapValues = MaterialScrapValuesJson != null ? MaterialScrapValuesJson.FromJson<MaterialScrapValueCollection>() : new MaterialScrapValueCollection();
        }

        #endregion
    }

    public class RecipeBasePostProcessingSettings
    {
        /// <summary>
        /// Stores the arguments as given. The list is kept by reference, and GenerateProductArgs is
        /// null when the argument is omitted.
        /// </summary>
        public RecipeBasePostProcessingSettings(bool addExtraIngredients, bool createdBySubstitution, List<GenerateProductArg> generateProductArgs = null)
        {
            this.AddExtraIngredients = addExtraIngredients;
            this.CreatedBySubstitution = createdBySubstitution;
            this.GenerateProductArgs = generateProductArgs;
        }

        #region Properties

        /// <summary>
        /// Getter-only, so these values are fixed once the constructor has run.
        /// </summary>
        public bool AddExtraIngredients { get; }
        public bool CreatedBySubstitution { get; }
        public List<GenerateProductArg> GenerateProductArgs { get; }

        #endregion
    }
}
