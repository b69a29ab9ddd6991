/*
 * Defines the data carriers and lookup keys used when a formula such as a recipe or ration is
 * opened, evaluated or saved. OpenRecipeResult and OpenRationResult gather the row models, prices
 * and nested production-property maps for one main formula. Their id constructor creates most
 * collections empty, while the parameterless JSON constructor leaves every member to
 * deserialization. MaterialWithDimensionKey, MaterialTypedIdWithIsConcentrate and
 * NutrientWithValueType override equality so they can act as dictionary or set keys.
 * OwnMaterialsDictionary replaces key matching with a scan that compares typed ids by Id and
 * DomainTypeName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

/// <summary>
/// Result of opening a recipe, built around the recipe whose id is stored in MainRecipeId.
/// </summary>
public class OpenRecipeResult : IOpenFormulaContextualData
{
    public int MainRecipeId { get; set; }
    public int LinkedActiveProductId { get; set; }
    public List<RecipeRowModel> RecipeRowModels { get; set; }
    public List<RecipeDimensionRowModel> RecipeDimensionRowModels { get; set; }
    public List<ProductRowModel> ProductRowModels { get; set; }
    public List<IngredientRowModel> IngredientRowModels { get; set; }
    public List<PriceData> Prices { get; set; }
    public HashSet<NorrorelTypedId> SubRecipesToSave { get; set; }
    public FormulaCacheRowModel FormulaCacheRowModel { get; set; }
    public List<int> RecipeVersionIds { get; set; }
    public Dimension Dimension { get; set; }
    /// <summary>
    /// Backing field for the property below; reading and writing go straight through with no
    /// checks, so a null assignment is kept as is.
    /// </summary>
    Dictionary<string, Dictionary<int, ProductionProperties>> _ingredientProductionPropertiesPerIngIdPerFormula;

    public Dictionary<string, Dictionary<int, ProductionProperties>> IngredientProductionPropertiesPerIngIdPerFormula
    {
        get => _ingredientProductionPropertiesPerIngIdPerFormula;
        set => _ingredientProductionPropertiesPerIngIdPerFormula = value;
    }

    Dictionary<int, Dictionary<int, ProductionProperties>> _recipeProductionPropertiesPerRecipePerSite;
    public Dictionary<int, Dictionary<int, ProductionProperties>> RecipeProductionPropertiesPerRecipePerSite
    {
        get => _recipeProductionPropertiesPerRecipePerSite;
        set => _recipeProductionPropertiesPerRecipePerSite = value;
    }

    Dictionary<string, Dictionary<string, ProductionProperties>> _customerProductionPropertiesPerDomainKeyPerRecipe;

    public Dictionary<string, Dictionary<string, ProductionProperties>> CustomerProductionPropertiesPerDomainKeyPerRecipe
    {
        get => _customerProductionPropertiesPerDomainKeyPerRecipe;
        set => _customerProductionPropertiesPerDomainKeyPerRecipe = value;
    }
    Dictionary<int, string> _customerOverlayDescriptions;
    public Dictionary<int, string> CustomerOverlayDescriptions
    {
        get => _customerOverlayDescriptions;
        set => _customerOverlayDescriptions = value;
    }
    public Dictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; set; }

    public List<int> IngredientIdsAssignedToSite { get; set;}

    /// <summary>
    /// Used by Newtonsoft.Json; it runs no initialization, so any collection missing from the JSON
    /// stays null.
    /// </summary>
    [JsonConstructor]
    public OpenRecipeResult() { }

    /// <summary>
    /// Sets the main recipe id, then creates the empty collections that InitializeCollections
    /// covers.
    /// </summary>
    public OpenRecipeResult(int recipeId)
    {
        MainRecipeId = recipeId;
        InitializeCollections();
    }
    /// <summary>
    /// RecipeRowModels, ProductRowModels, IngredientRowModels, RecipeVersionIds,
    /// IngredientIdsAssignedToSite, FormulaCacheRowModel and Dimension are not created here and
    /// stay null until a caller assigns them.
    /// </summary>
    void InitializeCollections()
    {
        RecipeDimensionRowModels = new();
        Prices = new();
        SubRecipesToSave = new();
        IngredientProductionPropertiesPerIngIdPerFormula = new();
        RecipeProductionPropertiesPerRecipePerSite = new();
        CustomerProductionPropertiesPerDomainKeyPerRecipe = new();
        CustomerOverlayDescriptions = new();
        ActiveProductTypedIdByProductMasterId = new();
    }
}

/// <summary>
/// Ration counterpart of OpenRecipeResult, with the same production-property maps plus the ration's
/// own row, dimension row and main customer.
/// </summary>
public class OpenRationResult : IOpenFormulaContextualData
{
    public int MainRationId { get; set; }
    public int LinkedActiveProductId { get; set; }
    public RationRowModel RationRowModel { get; set; }
    public List<RecipeRowModel> RecipeRowModels { get; set; }
    public RationDimensionRowModel RationDimensionRowModel { get; set; }
    public List<RecipeDimensionRowModel> RecipeDimensionRowModels { get; set; }
    public List<ProductRowModel> ProductRowModels { get; set; }
    public List<IngredientRowModel> IngredientRowModels { get; set; }
    public List<PriceData> Prices { get; set; }
    public HashSet<NorrorelTypedId> SubRecipesToSave { get; set; }
    public FormulaCacheRowModel FormulaCacheRowModel { get; set; }
    public Customer MainCustomer { get; set; }
    public Dimension Dimension { get; set; }
    Dictionary<string, Dictionary<int, ProductionProperties>> _ingredientProductionPropertiesPerIngIdPerFormula;

    public Dictionary<string, Dictionary<int, ProductionProperties>> IngredientProductionPropertiesPerIngIdPerFormula
    {
        get => _ingredientProductionPropertiesPerIngIdPerFormula;
        set => _ingredientProductionPropertiesPerIngIdPerFormula = value;
    }

    Dictionary<int, Dictionary<int, ProductionProperties>> _recipeProductionPropertiesPerRecipePerSite;
    public Dictionary<int, Dictionary<int, ProductionProperties>> RecipeProductionPropertiesPerRecipePerSite
    {
        get => _recipeProductionPropertiesPerRecipePerSite;
        set => _recipeProductionPropertiesPerRecipePerSite = value;
    }

    Dictionary<string, Dictionary<string, ProductionProperties>> _customerProductionPropertiesPerDomainKeyPerRecipe;

    public Dictionary<string, Dictionary<string, ProductionProperties>> CustomerProductionPropertiesPerDomainKeyPerRecipe
    {
        get => _customerProductionPropertiesPerDomainKeyPerRecipe;
        set => _customerProductionPropertiesPerDomainKeyPerRecipe = value;
    }
    Dictionary<int, string> _customerOverlayDescriptions;
    public Dictionary<int, string> CustomerOverlayDescriptions
    {
        get => _customerOverlayDescriptions;
        set => _customerOverlayDescriptions = value;
    }
    public Dictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; set; }
    public List<int> IngredientIdsAssignedToSite { get; set;}

    /// <summary>
    /// As with the recipe result, deserialization alone decides which members are filled; nothing
    /// is created up front.
    /// </summary>
    [JsonConstructor]
    public OpenRationResult() { }

    /// <summary>
    /// Stores the ration id and creates the shared empty collections; the ration-specific members
    /// are left for the caller.
    /// </summary>
    public OpenRationResult(int rationId)
    {
        MainRationId = rationId;
        InitializeCollections();
    }
    /// <summary>
    /// RationRowModel, RationDimensionRowModel, MainCustomer, RecipeRowModels, ProductRowModels,
    /// IngredientRowModels and IngredientIdsAssignedToSite are not set here and stay null.
    /// </summary>
    void InitializeCollections()
    {
        RecipeDimensionRowModels = new();
        Prices = new();
        SubRecipesToSave = new();
        IngredientProductionPropertiesPerIngIdPerFormula = new();
        RecipeProductionPropertiesPerRecipePerSite = new();
        CustomerProductionPropertiesPerDomainKeyPerRecipe = new();
        CustomerOverlayDescriptions = new();
        ActiveProductTypedIdByProductMasterId = new();
    }
}

/// <summary>
/// Holds the analysis values of one material for a given customer and site.
/// </summary>
public class MaterialAnalysisValues : IMaterialAnalysisValues
{
    public NorrorelTypedId MaterialTypedId { get; set; }
    public int CustomerId { get; set; }
    public int SiteId { get; set; }
    public AnalysisValueCollection Analysis { get; set; }
}


/// <summary>
/// Pairs an overall result token with the per-ingredient evaluation rows.
/// </summary>
public class MaterialEvaluationResults
{
    public TokenWithParameters GlobalResult { get; set; }
    public List<IngredientEvaluationResultRow> EvaluationResults { get; set; }
}


/// <summary>
/// Holds a Ration, Recipe and Product side by side together with the data prepared for the client.
/// </summary>
public class OpenFormulaResult
{
    public Ration Ration { get; set; }
    public Recipe Recipe { get; set; }
    public Product Product { get; set; }
    public FormulaDataForClientResult FormulaDataForClientResult { get; set; }
}

/// <summary>
/// Immutable key combining a material's typed id with a dimension id.
/// </summary>
public class MaterialWithDimensionKey
{
    public NorrorelTypedId MaterialTypedId { get; }
    public int DimensionId { get; }

    [JsonConstructor]
    public MaterialWithDimensionKey(NorrorelTypedId materialTypedId, int dimensionId)
    {
        MaterialTypedId = materialTypedId;
        DimensionId = dimensionId;
    }

    /// <summary>
    /// A null dimension becomes 0 through GetValueOrDefault, so a key made with null equals a key
    /// made with dimension 0.
    /// </summary>
    public MaterialWithDimensionKey(NorrorelTypedId materialTypedId, int? dimensionId) :
        this(materialTypedId, dimensionId.GetValueOrDefault())
    {
    }

    /// <summary>
    /// Builds the typed id from a type name and numeric id, then applies the same null-to-0 rule
    /// for the dimension.
    /// </summary>
    public MaterialWithDimensionKey(string materialTypeName, int materialId, int? dimensionId) : 
        this(NorrorelTypedId.Create(materialTypeName, materialId), dimensionId.GetValueOrDefault())
    {
    }

    /// <summary>
    /// Two keys match when both the typed id and the dimension id compare equal under the ==
    /// operators.
    /// </summary>
    protected bool Equals(MaterialWithDimensionKey other)
    {
        return MaterialTypedId == other.MaterialTypedId && DimensionId == other.DimensionId;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // Requires the exact same runtime type, so an instance of a derived class never equals a
        // base instance, even with the same values.
        if (obj.GetType() != GetType())
            return false;

        return Equals((MaterialWithDimensionKey) obj);
    }
    /// <summary>
    /// Uses null-conditional access so either side may be null without throwing; two null operands
    /// compare equal.
    /// </summary>
    public static bool operator ==(MaterialWithDimensionKey a, MaterialWithDimensionKey b)
    {
        return (a?.MaterialTypedId == b?.MaterialTypedId && a?.DimensionId == b?.DimensionId);
    }
    public static bool operator !=(MaterialWithDimensionKey a, MaterialWithDimensionKey b)
    {
        return !(a == b);
    }
    /// <summary>
    /// Addition binds tighter than XOR, so the value is (typed id hash + DimensionId) XOR 11; for a
    /// hash of 100 and dimension 4 that gives 104 ^ 11 = 99.
    /// </summary>
    public override int GetHashCode()
    {
        return MaterialTypedId.GetHashCode() + DimensionId ^ 11;
    }

    public override string ToString()
    {
        return $"{MaterialTypedId} DimensionId:{DimensionId}";
    }
}

/// <summary>
/// Immutable pairing of a material's typed id with three flags.
/// </summary>
public class MaterialTypedIdWithIsConcentrate
{
    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public bool IsEnzyme { get; }
    public bool IsActiveProduct { get; }

    public MaterialTypedIdWithIsConcentrate(NorrorelTypedId materialTypedId, bool isConcentrate,
        bool isEnzyme, bool isActiveProduct)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        IsEnzyme = isEnzyme;
        IsActiveProduct = isActiveProduct;
    }

    public override int GetHashCode()
    {
        return 0;
    }

    /// <summary>
    /// Matches on MaterialTypedId and IsConcentrate only; IsEnzyme and IsActiveProduct do not take
    /// part. A non-matching type makes the cast yield null, so the comparisons run against null.
    /// </summary>
    public override bool Equals(object obj)
    {
        return Equals((obj as MaterialTypedIdWithIsConcentrate)?.MaterialTypedId, MaterialTypedId) &&
               Equals((obj as MaterialTypedIdWithIsConcentrate)?.IsConcentrate, IsConcentrate);
    }
}

/// <summary>
/// Used to retrieve materials owned by one customer.
/// The tricky thing is that for formula1, you want subproducts/recipes owned by the customer and for formula2 ownership indicate you also want 
/// which are owned by all his subcustomers.
/// </summary>
public sealed class OwnMaterialsDictionary : Dictionary<(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId), (bool material1IsOwnedByFormula1Owner, bool material2IsOwnedByACustomer)>
{
    /// <summary>
    /// Scans every key instead of hashing, so a lookup costs time linear in the count. Both typed
    /// ids must match on Id and DomainTypeName.
    /// </summary>
    public new bool ContainsKey((NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) key)
    {
        ValidateKey(key);
        return Keys.Any(keyFromDictionary =>
            keyFromDictionary.materialTypedId.Id == key.materialTypedId.Id &&
            keyFromDictionary.materialTypedId.DomainTypeName == key.materialTypedId.DomainTypeName &&
            keyFromDictionary.parentFormulaTypedId.Id == key.parentFormulaTypedId.Id &&
            keyFromDictionary.parentFormulaTypedId.DomainTypeName == key.parentFormulaTypedId.DomainTypeName);
    }

    /// <summary>
    /// A key counts as a duplicate under the Id and DomainTypeName match, and a duplicate throws a
    /// NorrorelException. The base Add is reached only for a new key. A null part in either key
    /// fails validation before anything is stored.
    /// </summary>
    public new void Add((NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) key,
        (bool material1IsOwnedByFormula1Owner, bool material2IsOwnedByACustomer) value)
    {
        ValidateKey(key);
        if (ContainsKey(key))
            throw new NorrorelException(NorrorelExceptionCode.Internal,
                $"key ({key.materialTypedId}, {key.parentFormulaTypedId}) already present in the Dictionary.");
        base.Add(key, value);
    }

    /// <summary>
    /// The argument may be a different instance from the stored key, so the stored key is found
    /// first and then handed to the base Remove.
    /// </summary>
    public new bool Remove((NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) key)
    {
        ValidateKey(key);
        return TryGetKey(key, out var foundKey) && base.Remove(foundKey);
    }

    /// <summary>
    /// Same match rule as ContainsKey, but returns the stored key so the base dictionary can locate
    /// it by its own equality.
    /// </summary>
    bool TryGetKey((NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) key,
        out (NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) foundKey)
    {
        ValidateKey(key);
        foundKey = Keys.FirstOrDefault(keyFromDictionary =>
            keyFromDictionary.materialTypedId.Id == key.materialTypedId.Id &&
            keyFromDictionary.materialTypedId.DomainTypeName == key.materialTypedId.DomainTypeName &&
            keyFromDictionary.parentFormulaTypedId.Id == key.parentFormulaTypedId.Id &&
            keyFromDictionary.parentFormulaTypedId.DomainTypeName == key.parentFormulaTypedId.DomainTypeName);
        // When nothing matches, FirstOrDefault yields the default tuple with both parts null,
        // which makes this false. Stored keys passed ValidateKey, so a real match has non-null
        // parts.
        return foundKey.materialTypedId is not null || foundKey.parentFormulaTypedId is not null;
    }

    /// <summary>
    /// Both parts of the tuple must be non-null; every public member here validates its key before
    /// doing anything else.
    /// </summary>
    void ValidateKey((NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) key)
    {
        Ensure.NotNull(key.materialTypedId, "MaterialTypedId cannot be null");
        Ensure.NotNull(key.parentFormulaTypedId, "ParentFormulaTypedId cannot be null");
    }
}

/// <summary>
/// Blob-backed collection of loading-sheet composition rows; the parameterless constructor gives an
/// empty collection.
/// </summary>
public class LoadingSheetCompositionRowCollection : BlobValueCollection<LoadingSheetCompositionRow>
{
    public LoadingSheetCompositionRowCollection() { }
}

/// <summary>
/// Immutable key pairing a nutrient id with a value-type name, serialized with the short JSON names
/// "Id" and "NVT".
/// </summary>
public class NutrientWithValueType : IEquatable<NutrientWithValueType>
{
    [JsonProperty("Id")]
    public int NutrientId { get; }
    [JsonProperty("NVT")]
    public string NutrientValueTypeName { get; }
    /// <summary>
    /// Looked up from the stored name on each access and excluded from JSON, so only the name is
    /// persisted.
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName);

    [JsonConstructor]
    public NutrientWithValueType(int nutrientId, string nutrientValueTypeName)
    {
        NutrientId = nutrientId;
        // Rejecting a null name guarantees GetHashCode and Equals can use the name without a null
        // check.
        NutrientValueTypeName = nutrientValueTypeName ?? throw new ArgumentNullException(nameof(nutrientValueTypeName));
    }

    public override int GetHashCode()
    {
        // For nutrient 5 the id contributes 5 * 13 = 65, added to the name hash times 211; in the
        // default unchecked context an overflow wraps rather than throws.
        return NutrientId * 13 + NutrientValueTypeName.GetHashCode() * 211;
    }

    public override bool Equals(object obj)
    {
        return obj is NutrientWithValueType value &&
               Equals(value);
    }

    /// <summary>
    /// Equal when both the id and the name match exactly, using ordinal string equality; the typed
    /// NutrientValueType is not consulted.
    /// </summary>
    public bool Equals(NutrientWithValueType other)
    {
        return other is not null
               && NutrientId == other.NutrientId
               && NutrientValueTypeName == other.NutrientValueTypeName;
    }
}

/// <summary>
/// Describes one material under a root recipe, where the nullable ids mark which kind of material
/// the row refers to.
/// </summary>
public class ParentWithMaterials
{
    public int RootRecipeId { get; set; }
    public string MaterialName { get; set; }
    public int? ProductMasterId { get; set; }
    public int? SubProductId { get; set; }
    public int? SubRecipeId { get; set; }

    public ParentWithMaterials()
    { }

    /// <summary>
    /// The materialType argument is stored in MaterialName.
    /// </summary>
    public ParentWithMaterials(int rootRecipeId, string materialType, int? productMasterId, int? subProductId, int? subRecipeId)
    {
        RootRecipeId = rootRecipeId;
        MaterialName = materialType;
        ProductMasterId = productMasterId;
        SubProductId = subProductId;
        SubRecipeId = subRecipeId;
    }
}

/// <summary>
/// Links a material id to the id of the recipe that contains it.
/// </summary>
public class MaterialWithParent
{
    public int MaterialId { get; set; }
    public int RecipeId { get; set; }

    public MaterialWithParent()
    { }

    public MaterialWithParent(int materialId, int recipeId)
    {
        MaterialId = materialId;
        RecipeId = recipeId;
    }
}
