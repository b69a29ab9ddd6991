/*
 * Holds one label composition, a tree of ingredients and categories whose text fields are arrays
 * with one entry per language, and builds a single-language copy of it.
 * GetLayoutComponentDataForLanguageIndex looks up the array position for a language and copies the
 * scalar settings. It then rebuilds each top-level ingredient and category through
 * GetIngredientDataRecursive and GetCategoryData, which call each other to walk nested children.
 * Each per-language array in the copy is cut down to the one entry at that position, so the copy's
 * Description properties read index 0. Ingredient and Category both implement
 * IDeclarationInformation, which exposes their identity, value and indentation members.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Labeling;

public class LayoutComponentCompositionData : ILayoutComponentData
{
    public List<string> SequencedParameterCodes { get; set; } = new ();

    public int LayoutComponentId { get; set; }

    /// <summary>
    /// Computed type tag, excluded from JSON, so it is neither read from nor written to the payload
    /// and always reports the composition type.
    /// </summary>
    [JsonIgnore] public BestmixLayoutComponentType LayoutComponentType => BestmixLayoutComponentType.LayoutComponentComposition;

    public int ProductId { get; set; }

    public LabelPrintSettings PrintSettings { get; set; }

    public List<Ingredient> Ingredients { get; set; } = new ();

    public LabelDeclaration ForDeclarationIds { get; set; }

    public List<Category> Categories { get; set; } = new ();

    public string DeclareAs { get; set; }

    public bool SplitCategory { get; set; }

    public bool RecalculateToHundred { get; set; }

    /// <summary>
    /// The component counts as having data when either top-level list has entries; nested children
    /// are not inspected here.
    /// </summary>
    public bool HasData => !Ingredients.IsNullOrEmpty() || !Categories.IsNullOrEmpty();

    public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings)
    {
        // index is the position of this language inside every per-language array of the tree; e.g.
        // if the map gives language 7 the index 1, Descriptions {"a","b","c"} later becomes {"b"}.
        var index = indexByLanguageId.GetValueForKey(languageId);

        var layoutComponentComposition = new LayoutComponentCompositionData();

        layoutComponentComposition.LayoutComponentId = LayoutComponentId;
        layoutComponentComposition.ProductId = ProductId;
        layoutComponentComposition.ForDeclarationIds = ForDeclarationIds.Clone();
        layoutComponentComposition.DeclareAs = DeclareAs;
        layoutComponentComposition.SplitCategory = SplitCategory;
        layoutComponentComposition.RecalculateToHundred = RecalculateToHundred;

        var layoutCompositionIngredients = new List<Ingredient>();

        // Each ingredient is rebuilt rather than reused, so the result holds new Ingredient and
        // Category instances and never the ones of this tree.
        foreach (var ingredient in Ingredients)
        {
            var newIngredient = GetIngredientDataRecursive(index, ingredient);
            layoutCompositionIngredients.Add(newIngredient);
        }

        layoutComponentComposition.Ingredients = layoutCompositionIngredients;

        var layoutComponentCategories = new List<Category>();

        foreach (var category in Categories)
        {
            var newCategory = GetCategoryData(index, category);
            layoutComponentCategories.Add(newCategory);
        }

        layoutComponentComposition.Categories = layoutComponentCategories;
        // Print settings come from the caller instead of this instance, so each language copy can
        // carry its own settings.
        layoutComponentComposition.PrintSettings = newPrintSettings;

        return layoutComponentComposition;
    }

    /// <summary>
    /// Every per-language array read here goes through ElementAt(index), which throws
    /// ArgumentOutOfRangeException when an array has fewer than index+1 entries. So descriptions,
    /// addenda, allergen, origin and parameter values must all hold the same language order and
    /// length throughout the nested tree.
    /// </summary>
    private static Ingredient GetIngredientDataRecursive(int index, Ingredient ingredient)
    {
        var Ingredient = new Ingredient
                         {
                                 Id              = ingredient.Id,
                                 Code            = ingredient.Code,
                                 MaterialTypeName = ingredient.MaterialTypeName,
                                 Parent          = ingredient.Parent,
                                 VisualMaterialId = ingredient.VisualMaterialId,
                                 Value           = ingredient.Value,
                                 VisualValue     = ingredient.VisualValue,
                                 Descriptions    = new[] { ingredient.Descriptions.ElementAt(index) },
                                 Enumber         = ingredient.Enumber,
                                 CategoryId      = ingredient.CategoryId,
                                 RehydratedValue = ingredient.RehydratedValue,
                                 RehydratedVisualValue = ingredient.RehydratedVisualValue,
                                 ProcessingAid     = ingredient.ProcessingAid,
                                 DeclaredAsProduct = ingredient.DeclaredAsProduct,
                                 Split             = ingredient.Split,
                                 PrintValue        = ingredient.PrintValue
                         };

        // Addenda keep their library keys; only the Addenda array inside each entry is narrowed,
        // and keys cannot collide because they come from a dictionary.
        var addendaInfoByLibrary = new Dictionary<int, Ingredient.AddendaInfo>();

        foreach (var addenda in ingredient.AddendaInfoByLibrary)
        {
            var newAddendaInfo = new Ingredient.AddendaInfo
                                 {
                                         AddendaCode = addenda.Value.AddendaCode,
                                         AddendaDisplayOptionName = addenda.Value.AddendaDisplayOptionName,
                                         Addenda = new[] { addenda.Value.Addenda.ElementAt(index) }
                                 };

            addendaInfoByLibrary.Add(addenda.Key, newAddendaInfo);
        }

        Ingredient.AddendaInfoByLibrary = addendaInfoByLibrary;

        var allergenInfos = new List<Ingredient.AllergenInfo>();

        foreach (var allergenInfo in ingredient.AllergenInfos)
        {
            // Allergen and origin entries keep their code and narrow the display values to a
            // one-element array.
            var newAllergenInfo = new Ingredient.AllergenInfo
                                  {
                                          AllergenCode          = allergenInfo.AllergenCode,
                                          AllergenDisplayValues = new[] { allergenInfo.AllergenDisplayValues.ElementAt(index) }
                                  };
            allergenInfos.Add(newAllergenInfo);
        }

        Ingredient.AllergenInfos = allergenInfos;

        var originInfos = new List<Ingredient.OriginInfo>();

        foreach (var originInfo in ingredient.OriginInfos)
        {
            var newOriginInfo = new Ingredient.OriginInfo
                                {
                                        OriginCode = originInfo.OriginCode, OriginDisplayValues = new[] { originInfo.OriginDisplayValues.ElementAt(index) }
                                };
            originInfos.Add(newOriginInfo);
        }

        Ingredient.OriginInfos = originInfos;

        var parameterInfoByLanguageKeys = new List<Ingredient.ParameterInfo>();

        foreach (var parameterInfo in ingredient.ParameterInfos)
        {
            // The new ParameterInfo starts with an empty tuple list from its initializer, which
            // the inner loop fills.
            var newParameterInfo = new Ingredient.ParameterInfo { ParameterCode = parameterInfo.ParameterCode };

            foreach (var parameterFieldListValue in parameterInfo.ParameterFieldListValues)
            {
                // Each tuple keeps its first item and narrows its value list to one element, e.g.
                // ("x", ["a","b"]) with index 1 becomes ("x", ["b"]).
                newParameterInfo.ParameterFieldListValues.Add(Tuple.Create(parameterFieldListValue.Item1,
                                                                           new List<string>
                                                                           {
                                                                                   parameterFieldListValue.Item2
                                                                                                          .ElementAt(index)
                                                                           }));
            }

            parameterInfoByLanguageKeys.Add(newParameterInfo);
        }

        Ingredient.ParameterInfos = parameterInfoByLanguageKeys;

        var ingredients = new List<Ingredient>();

        // Child ingredients recurse back into this method, so recursion depth equals the nesting
        // depth of the tree.
        foreach (var ingredientIngredient in ingredient.Ingredients)
        {
            var newIngredientIngredient = GetIngredientDataRecursive(index, ingredientIngredient);
            ingredients.Add(newIngredientIngredient);
        }

        Ingredient.Ingredients = ingredients;

        var categories = new List<Category>();

        foreach (var categoryCategory in ingredient.Categories)
        {
            var newCategoryCategory = GetCategoryData(index, categoryCategory);
            categories.Add(newCategoryCategory);
        }

        Ingredient.Categories = categories;

        return Ingredient;
    }

    /// <summary>
    /// Copies a category with both Descriptions and PluralDescriptions narrowed to index, so both
    /// arrays must contain that position even though ActualDescriptions shows only one of them. Its
    /// children are ingredients only, each rebuilt by GetIngredientDataRecursive.
    /// </summary>
    private static Category GetCategoryData(int index, Category category)
    {
        var Category = new Category
                       {
                               Id               = category.Id,
                               Parent            = category.Parent,
                               VisualMaterialId  = category.VisualMaterialId,
                               Code              = category.Code,
                               Value             = category.Value,
                               VisualValue       = category.VisualValue,
                               Descriptions      = new[] { category.Descriptions.ElementAt(index) },
                               PluralDescriptions = new[] { category.PluralDescriptions.ElementAt(index) },
                               ShowPluralDescription = category.ShowPluralDescription,
                               PrintValue        = category.PrintValue,
                               Split             = category.Split
                       };

        var ingredients = new List<Ingredient>();

        foreach (var categoryIngredient in category.Ingredients)
        {
            var newCategoryIngredient = GetIngredientDataRecursive(index, categoryIngredient);
            ingredients.Add(newCategoryIngredient);
        }

        Category.Ingredients = ingredients;

        return Category;
    }

    public class Ingredient : IDeclarationInformation
    {
        /// <summary>
        /// The key is built from Id, MaterialTypeName and VisualMaterialId, with the parent's
        /// HierarchicalId passed as an extra part when the ingredient is nested.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => Parent != null
                                           ? OverwritableObject.CreateDomainKey(Id, MaterialTypeName, VisualMaterialId, Parent.HierarchicalId)
                                           : OverwritableObject.CreateDomainKey(Id, MaterialTypeName, VisualMaterialId);

        public int Id { get; set; }

        public string MaterialTypeName { get; set; }

        public HierarchicalCompositionItem Parent { get; set; }

        public int? VisualMaterialId { get; set; }

        public string Code { get; set; }

        public double Value { get; set; }

        /// <summary>
        /// Runtime-only value, not serialized.
        /// </summary>
        [JsonIgnore]
        public double OriginalValue { get; set; }

        public string VisualValue { get; set; }

        public string[] Descriptions { get; set; }

        public string Enumber { get; set; }


        public bool ProcessingAid { get; set; }

        public int? CategoryId { get; set; }

        public double? RehydratedValue { get; set; }

        public string RehydratedVisualValue { get; set; }

        public bool DeclaredAsProduct { get; set; }

        [JsonIgnore]
        public bool Recalculate { get; set; }

        /// <summary>
        /// Reads the first entry; after a language projection that is the chosen language's only
        /// entry, and on an empty array it throws IndexOutOfRangeException.
        /// </summary>
        [JsonIgnore]
        public string Description => Descriptions[0];

        public Dictionary<int, AddendaInfo> AddendaInfoByLibrary { get; set; } = new ();

        public List<AllergenInfo> AllergenInfos { get; set; } = new ();

        public List<OriginInfo> OriginInfos { get; set; } = new ();

        public List<ParameterInfo> ParameterInfos { get; set; } = new ();

        public bool PrintValue { get; set; }

        public bool Split { get; set; }

        /// <summary>
        /// True for every material type except the declaration-ingredient type.
        /// </summary>
        [JsonIgnore]
        public bool IsCompositionRow => MaterialTypeName != BestmixDomainType.DeclarationIngredient.Name;

        public int IndentationLevel { get; set; }

        public List<Ingredient> Ingredients { get; set; } = new ();

        public List<Category> Categories { get; set; } = new ();

        public class AddendaInfo
        {
            public string AddendaCode { get; set; }

            public string AddendaDisplayOptionName { get; set; }

            public string[] Addenda { get; set; }

            /// <summary>
            /// True only for the Parentheses and NoParentheses display options; any other option
            /// name, or null, gives false.
            /// </summary>
            [JsonIgnore]
            public bool InLineAddenda =>
                    AddendaDisplayOptionName == AddendaDisplayOption.Parentheses.Name
                 || AddendaDisplayOptionName == AddendaDisplayOption.NoParentheses.Name;
        }

        public class AllergenInfo
        {
            public AllergenInfo()
            {
            }

            /// <summary>
            /// Takes the code and the display-value array from the given info object.
            /// </summary>
            public AllergenInfo(DisplayValueInfo entityInfoClass)
            {
                AllergenCode          = entityInfoClass.Code;
                AllergenDisplayValues = entityInfoClass.DisplayValues;
            }

            public string AllergenCode { get; set; }

            public string[] AllergenDisplayValues { get; set; }
        }

        public class OriginInfo
        {
            public OriginInfo()
            {
            }

            public OriginInfo(DisplayValueInfo entityInfoClass)
            {
                OriginCode          = entityInfoClass.Code;
                OriginDisplayValues = entityInfoClass.DisplayValues;
            }

            public string OriginCode { get; set; }

            public string[] OriginDisplayValues { get; set; }
        }

        public class ParameterInfo
        {
            /// <summary>
            /// Each tuple pairs a first string with a list of values ordered by language, which the
            /// projection narrows by index.
            /// </summary>
            public List<Tuple<string, List<string>>> ParameterFieldListValues { get; set; } = new ();

            public ParameterInfo()
            {
            }

            public ParameterInfo(string parameterCode, List<Tuple<string, List<string>>> multiLanguageParameterFieldListValues, bool isActualMultiLanguage)
            {
                ParameterCode = parameterCode;
                ParameterFieldListValues = multiLanguageParameterFieldListValues;
                IsActualMultiLanguage = isActualMultiLanguage;
            }

            public string ParameterCode { get; set; }

            public bool IsActualMultiLanguage { get; set; }
        }
    }

    /// <summary>
    /// Common view of ingredients and categories; Value, OriginalValue and IndentationLevel are
    /// writable through it, the rest read-only.
    /// </summary>
    public interface IDeclarationInformation
    {
        int Id { get; }

        string MaterialTypeName { get; }

        int? VisualMaterialId { get; }

        HierarchicalCompositionItem Parent { get; }

        double Value { get; set; }

        double OriginalValue { get; set; }

        bool DeclaredAsProduct { get; }

        bool Recalculate { get; }

        int IndentationLevel { get;  set; }
    }

    public class Category : IDeclarationInformation
    {
        /// <summary>
        /// Unlike Ingredient, the category key uses only Id and, when nested, the parent's
        /// HierarchicalId.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => Parent != null
                                           ? OverwritableObject.CreateDomainKey(Id, Parent.HierarchicalId)
                                           : OverwritableObject.CreateDomainKey(Id);

        public int Id { get; set; }

        /// <summary>
        /// Fixed to the declaration-category type name and excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public string MaterialTypeName => BestmixDomainType.DeclarationCategory.Name;

        public HierarchicalCompositionItem Parent { get; set; }

        [JsonIgnore]
        public int? VisualMaterialId { get; set; }

        public string Code { get; set; }

        public double Value { get; set; }

        [JsonIgnore]
        public double OriginalValue { get; set; }

        public string VisualValue { get; set; }

        public string[] Descriptions { get; set; }

        public string[] PluralDescriptions { get; set; }

        [JsonIgnore]
        public string[] ActualDescriptions
        {
            get
            {
                // Singular text is used only with at most one ingredient and no plural flag; e.g.
                // 2 ingredients, or the flag set, selects PluralDescriptions.
                if (Ingredients.Count <= 1 && !ShowPluralDescription)
                {
                    return Descriptions;
                }

                return PluralDescriptions;
            }
        }

        public bool ShowPluralDescription { get; set; }

        /// <summary>
        /// First entry of whichever array ActualDescriptions picks.
        /// </summary>
        [JsonIgnore]
        public string Description => ActualDescriptions[0];

        public bool PrintValue { get; set; }

        public bool Split { get; set; }

        [JsonIgnore]
        public bool DeclaredAsProduct { get; set; }

        [JsonIgnore]
        public bool Recalculate { get; set; }

        public List<Ingredient> Ingredients { get; set; } = new ();

        public int IndentationLevel { get; set; }
    }
}
