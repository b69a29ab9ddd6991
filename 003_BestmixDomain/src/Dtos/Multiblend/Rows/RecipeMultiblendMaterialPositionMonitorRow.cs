/*
 * Holds one display row for a multiblend material position monitor. Each row is keyed by material
 * id, material type, site, stock type and an optional dimension. The second constructor builds a
 * row from a formula project material. Its private helpers copy material identity and flags, then
 * create the three price decoration objects for market, stock and contract stock. After that,
 * callers fill in consumption, stock, price and contract figures through the chainable Set
 * methods, each of which returns the row. Every public setter ignores unchanged values and raises
 * change notifications for any derived properties that read it, such as the domain key, the image
 * and the automation id.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using IMaterial = Bestmix.Domain.DomainObjectInterfaces.IMaterial;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

/// <summary>
/// Derives from OverwritableObjectWithListObjects and supplies both a composite domain key and an
/// automation id, so rows can be told apart by key and located by automation tools.
/// </summary>
public class RecipeMultiblendMaterialPositionMonitorRow : OverwritableObjectWithListObjects,
    IHasDomainKey, IHasAutomationId
{
    private int id;
    private string materialTypeName;
    private int siteId;
    private string stockTypeName;
    private int? dimensionId;
    private bool hasFormulasForSiteFilter;
    private double? visualAveragePrice;
    private double? visualConsumption;
    private double? visualMarketPurchased;
    private MultiblendMaterialPriceDecorationData marketPriceData;
    private double? visualStockConsumption;
    private double? visualStock;
    private MultiblendMaterialPriceDecorationData stockPriceData;
    private double? visualContractStockConsumption;
    private double? visualContractStock;
    private MultiblendMaterialPriceDecorationData contractStockPriceData;
    private double? visualContractAgreementConsumption;
    private double? visualContractAgreementQuantity;
    private MultiblendMaterialPriceDecorationData contractAgreementPriceData;
    private double? visualContractOptionConsumption;
    private double? visualContractOptionQuantity;
    private MultiblendMaterialPriceDecorationData contractOptionPriceData;
    private string code;
    private string description;
    private string extendedDescription;
    private string materialSite;
    private string materialCustomer;
    private int? materialVersion;
    private string materialStatus;
    private bool isIngredient;
    private bool isRecipe;
    private bool isProduct;
    private bool activeVersion;
    private bool isFixedRecipe;
    private bool isManualRecipe;
    private string enzymeTypeName;
    private string materialDomainKey;

    /// <summary>
    /// Used by JSON deserialization and leaves every field at its default, so the three price
    /// decoration objects stay null unless the payload provides them.
    /// </summary>
    [JsonConstructor]
    public RecipeMultiblendMaterialPositionMonitorRow()
    {
    }

    /// <summary>
    /// Sets the four key fields first, then copies the material details, so the row already has its
    /// full domain key before any flag- or image-related notifications fire. The dimension is
    /// stored as given and may be null.
    /// </summary>
    public RecipeMultiblendMaterialPositionMonitorRow(FormulaProjectMaterial projectMaterial, 
        BestmixStockSubType stockType, int? dimensionId, int siteId)
    {
        Id = projectMaterial.Id;
        MaterialTypeName = projectMaterial.MaterialTypeName;
        StockTypeName = stockType.Name;
        DimensionId = dimensionId;
        SiteId = siteId;
        SetFormulaProjectMaterial(projectMaterial);
    }

    /// <summary>
    /// The key has five parts when a dimension is present and four when it is absent, so rows
    /// without a dimension keep a shorter key rather than carrying an empty fifth part.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => DimensionId.HasValue
        ? CreateDomainKey(Id, MaterialTypeName, SiteId, StockTypeName, DimensionId)
        : CreateDomainKey(Id, MaterialTypeName, SiteId, StockTypeName);

    /// <summary>
    /// First domain key part; it is also half of MaterialTypedId, so changing it notifies both
    /// derived values.
    /// </summary>
    [DomainKeyField(1)]
    [ProtectedField]
    public int Id
    {
        get => id;
        set
        {
            // Returns early on an unchanged value so that no notifications fire, both here and in
            // the other setters.
            if (id == value) return;
            id = value;

            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => MaterialTypedId);

            // Dependent properties are notified before the property itself, the same order the
            // other setters use.
            NotifyOfPropertyChange(() => Id);
        }
    }

    [RequiredField]
    [DomainKeyField(2)]
    [ProtectedField]
    public string MaterialTypeName
    {
        get => materialTypeName;
        set
        {
            // Compares ordinally, so names that differ only in case count as a change.
            if (string.Equals(materialTypeName, value, StringComparison.Ordinal)) return;
            materialTypeName = value;

            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => MaterialType);

            // The image falls back to the material type's image and the automation id embeds this
            // name, so both must refresh when it changes.
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => MaterialTypedId);
            NotifyOfPropertyChange(() => AutomationId);

            NotifyOfPropertyChange(() => MaterialTypeName);
        }
    }

    /// <summary>
    /// Looked up by name on every read; nothing is cached, so it always follows the current
    /// MaterialTypeName.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    [RequiredField]
    [DomainKeyField(3)]
    [ProtectedField]
    public int SiteId
    {
        get => siteId;
        set
        {
            if (siteId == value) return;
            siteId = value;

            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => SiteId);
        }
    }

    /// <summary>
    /// Fourth key part. Unlike the other key fields it carries no ProtectedField attribute, and it
    /// is filled from the stock subtype's Name in the constructor.
    /// </summary>
    [DomainKeyField(4)]
    public string StockTypeName
    {
        get => stockTypeName;
        set
        {
            if (string.Equals(stockTypeName, value, StringComparison.Ordinal)) return;
            stockTypeName = value;

            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => StockTypeName);
        }
    }

    /// <summary>
    /// Serialized under the short JSON name "Dim". Being null or not decides which DomainKey
    /// overload is used, so a change always refreshes the key.
    /// </summary>
    [DomainKeyField(5)]
    [ProtectedField]
    [JsonProperty("Dim")]
    public int? DimensionId
    {
        get => dimensionId;
        set
        {
            if (Nullable.Equals(dimensionId, value)) return;
            dimensionId = value;

            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => DimensionId);
        }
    }

    public bool HasFormulasForSiteFilter
    {
        get => hasFormulasForSiteFilter;
        set
        {
            if (hasFormulasForSiteFilter == value) return;

            hasFormulasForSiteFilter = value;
            NotifyOfPropertyChange(() => HasFormulasForSiteFilter);
        }
    }

    /// <summary>
    /// The Set methods return the row so calls can be chained. A null constraint leaves the current
    /// value untouched rather than clearing it.
    /// </summary>
    public RecipeMultiblendMaterialPositionMonitorRow SetVisualConsumption(FormulaProjectMaterialConstraint materialConstraint)
    {
        if (materialConstraint != null)
        {
            VisualConsumption = materialConstraint.VisualConsumption;
        }

        return this;
    }

    /// <summary>
    /// Reads the market constraint's VisualConsumption, so the market purchase figure is that
    /// constraint's consumption.
    /// </summary>
    public RecipeMultiblendMaterialPositionMonitorRow SetVisualMarketPurchased(FormulaProjectMaterialMarketConstraint materialConstraint)
    {
        if (materialConstraint != null)
        {
            VisualMarketPurchased = materialConstraint.VisualConsumption;
        }

        return this;
    }

    /// <summary>
    /// The stock and contract stock variants accept the same constraint type and differ only in
    /// which row property receives the value.
    /// </summary>
    public RecipeMultiblendMaterialPositionMonitorRow SetVisualStockConsumption(FormulaProjectMaterialStockConstraint materialConstraint)
    {
        if (materialConstraint != null)
        {
            VisualStockConsumption = materialConstraint.VisualConsumption;
        }

        return this;
    }

    public RecipeMultiblendMaterialPositionMonitorRow SetVisualContractStockConsumption(FormulaProjectMaterialStockConstraint materialConstraint)
    {
        if (materialConstraint != null)
        {
            VisualContractStockConsumption = materialConstraint.VisualConsumption;
        }

        return this;
    }

    /// <summary>
    /// Unlike the constraint-based setters, this assigns directly, so passing null clears the
    /// stored stock.
    /// </summary>
    public RecipeMultiblendMaterialPositionMonitorRow SetVisualStock(double? visualStock)
    {
        VisualStock = visualStock;

        return this;
    }

    public RecipeMultiblendMaterialPositionMonitorRow SetVisualContractStock(double? visualStock)
    {
        VisualContractStock = visualStock;

        return this;
    }

    /// <summary>
    /// Requires MarketPriceData to exist already; it is created in SetMaterial. After the JSON
    /// constructor alone it is null unless the payload supplied it. The existing instance is
    /// updated in place, so the MarketPriceData setter and its notification are not involved.
    /// </summary>
    public RecipeMultiblendMaterialPositionMonitorRow SetMarketPriceData(FormulaProjectMaterial projectMaterial)
    {
        SetPriceData(MarketPriceData, projectMaterial);

        return this;
    }

    public RecipeMultiblendMaterialPositionMonitorRow SetStockPriceData(FormulaProjectMaterial projectMaterial)
    {
        SetPriceData(StockPriceData, projectMaterial);

        return this;
    }

    public RecipeMultiblendMaterialPositionMonitorRow SetContractStockPriceData(FormulaProjectMaterial projectMaterial)
    {
        SetPriceData(ContractStockPriceData, projectMaterial);

        return this;
    }

    /// <summary>
    /// Replaces ContractAgreementPriceData with a new instance instead of mutating it, so the
    /// setter's notification fires. A null aggregatedContractData is dereferenced immediately.
    /// </summary>
    public RecipeMultiblendMaterialPositionMonitorRow SetVisualContractAgreementData(AggregatedContractData aggregatedContractData)
    {
        VisualContractAgreementQuantity = aggregatedContractData.TotalQuantity;
        VisualContractAgreementConsumption = aggregatedContractData.TotalConsumption;

        // Built with the flags (true, false, false), the same first, second and third constructor
        // arguments SetMaterial passes as IsIngredient, IsProduct and isProductOrRecipe. Only the
        // average price is copied in.
        ContractAgreementPriceData = new MultiblendMaterialPriceDecorationData(true, false, false)
        {
            VisualPrice = aggregatedContractData.AveragePrice
        };

        return this;
    }

    public RecipeMultiblendMaterialPositionMonitorRow SetVisualContractOptionData(AggregatedContractData aggregatedContractData)
    {
        VisualContractOptionQuantity = aggregatedContractData.TotalQuantity;
        VisualContractOptionConsumption = aggregatedContractData.TotalConsumption;

        ContractOptionPriceData = new MultiblendMaterialPriceDecorationData(true, false, false)
        {
            VisualPrice = aggregatedContractData.AveragePrice
        };

        return this;
    }

    /// <summary>
    /// Copies the project material's price, its overlay and default flags, and its price site and
    /// customer onto the given decoration object. The caller picks which of the three decoration
    /// objects receives them.
    /// </summary>
    private void SetPriceData(MultiblendMaterialPriceDecorationData priceData, FormulaProjectMaterial projectMaterial)
    {
        priceData.VisualPrice = projectMaterial.VisualPrice;
        priceData.IsPriceOverlay = projectMaterial.IsPriceOverlay;
        priceData.IsPriceDefault = projectMaterial.IsPriceDefault;

        priceData.IngredientPriceSiteId = projectMaterial.IngredientPriceSiteId;
        priceData.IngredientPriceCustomerId = projectMaterial.IngredientPriceCustomerId;

        // The null-conditional leaves the text null when no price site or customer is set, while
        // the matching id is still copied as-is.
        priceData.IngredientPriceSite = projectMaterial.IngredientPriceSite?.DescriptionOrNoDescription;
        priceData.IngredientPriceCustomer = projectMaterial.IngredientPriceCustomer?.DescriptionOrNoDescription;
    }

    /// <summary>
    /// Clears only the average price and the market, stock and contract stock prices. The contract
    /// agreement and option prices are left as they are, and the three decoration objects must not
    /// be null.
    /// </summary>
    public void ClearVisualPrices()
    {
        VisualAveragePrice = null;

        MarketPriceData.VisualPrice = null;
        StockPriceData.VisualPrice = null;
        ContractStockPriceData.VisualPrice = null;
    }

    public double? VisualAveragePrice
    {
        get => visualAveragePrice;
        set
        {
            if (Nullable.Equals(visualAveragePrice, value)) return;
            visualAveragePrice = value;

            NotifyOfPropertyChange(() => VisualAveragePrice);
        }
    }

    public double? VisualConsumption
    {
        get => visualConsumption;
        set
        {
            if (Nullable.Equals(visualConsumption, value)) return;
            visualConsumption = value;

            NotifyOfPropertyChange(() => VisualConsumption);
        }
    }

    public double? VisualMarketPurchased
    {
        get => visualMarketPurchased;
        set
        {
            if (Nullable.Equals(visualMarketPurchased, value)) return;
            visualMarketPurchased = value;

            NotifyOfPropertyChange(() => VisualMarketPurchased);
        }
    }

    public MultiblendMaterialPriceDecorationData MarketPriceData
    {
        get => marketPriceData;
        set
        {
            // Uses object.Equals, so assigning an object that the decoration type considers equal
            // raises no notification.
            if (object.Equals(marketPriceData, value)) return;
            marketPriceData = value;

            NotifyOfPropertyChange(() => MarketPriceData);
        }
    }

    public double? VisualStockConsumption
    {
        get => visualStockConsumption;
        set
        {
            if (Nullable.Equals(visualStockConsumption, value)) return;
            visualStockConsumption = value;

            NotifyOfPropertyChange(() => VisualStockConsumption);
        }
    }

    public double? VisualStock
    {
        get => visualStock;
        set
        {
            if (Nullable.Equals(visualStock, value)) return;
            visualStock = value;

            NotifyOfPropertyChange(() => VisualStock);
        }
    }

    public MultiblendMaterialPriceDecorationData StockPriceData
    {
        get => stockPriceData;
        set
        {
            if (object.Equals(stockPriceData, value)) return;
            stockPriceData = value;

            NotifyOfPropertyChange(() => StockPriceData);
        }
    }

    public double? VisualContractStockConsumption
    {
        get => visualContractStockConsumption;
        set
        {
            if (Nullable.Equals(visualContractStockConsumption, value)) return;
            visualContractStockConsumption = value;

            NotifyOfPropertyChange(() => VisualContractStockConsumption);
        }
    }

    public double? VisualContractStock
    {
        get => visualContractStock;
        set
        {
            if (Nullable.Equals(visualContractStock, value)) return;
            visualContractStock = value;

            NotifyOfPropertyChange(() => VisualContractStock);
        }
    }

    public MultiblendMaterialPriceDecorationData ContractStockPriceData
    {
        get => contractStockPriceData;
        set
        {
            if (object.Equals(contractStockPriceData, value)) return;
            contractStockPriceData = value;

            NotifyOfPropertyChange(() => ContractStockPriceData);
        }
    }

    public double? VisualContractAgreementConsumption
    {
        get => visualContractAgreementConsumption;
        set
        {
            if (Nullable.Equals(visualContractAgreementConsumption, value)) return;
            visualContractAgreementConsumption = value;

            NotifyOfPropertyChange(() => VisualContractAgreementConsumption);
        }
    }

    public double? VisualContractAgreementQuantity
    {
        get => visualContractAgreementQuantity;
        set
        {
            if (Nullable.Equals(visualContractAgreementQuantity, value)) return;
            visualContractAgreementQuantity = value;

            NotifyOfPropertyChange(() => VisualContractAgreementQuantity);
        }
    }

    public MultiblendMaterialPriceDecorationData ContractAgreementPriceData
    {
        get => contractAgreementPriceData;
        set
        {
            if (object.Equals(contractAgreementPriceData, value)) return;
            contractAgreementPriceData = value;

            NotifyOfPropertyChange(() => ContractAgreementPriceData);
        }
    }

    public double? VisualContractOptionConsumption
    {
        get => visualContractOptionConsumption;
        set
        {
            if (Nullable.Equals(visualContractOptionConsumption, value)) return;
            visualContractOptionConsumption = value;

            NotifyOfPropertyChange(() => VisualContractOptionConsumption);
        }
    }

    public double? VisualContractOptionQuantity
    {
        get => visualContractOptionQuantity;
        set
        {
            if (Nullable.Equals(visualContractOptionQuantity, value)) return;
            visualContractOptionQuantity = value;

            NotifyOfPropertyChange(() => VisualContractOptionQuantity);
        }
    }

    public MultiblendMaterialPriceDecorationData ContractOptionPriceData
    {
        get => contractOptionPriceData;
        set
        {
            if (object.Equals(contractOptionPriceData, value)) return;
            contractOptionPriceData = value;

            NotifyOfPropertyChange(() => ContractOptionPriceData);
        }
    }

    /// <summary>
    /// Must run after the key fields are set. SetMaterial runs first and writes Description from
    /// the material, and then the project material's description overwrites it, so the project text
    /// wins.
    /// </summary>
    private void SetFormulaProjectMaterial(FormulaProjectMaterial projectMaterial)
    {
        SetMaterial(projectMaterial.Material);

        Description = projectMaterial.MaterialDescription;

        // IsRecipe is set inside SetMaterial, and the && short-circuit means the cast to
        // ListRecipe only happens for recipes. For example, an ingredient leaves both recipe flags
        // false without any cast.
        IsFixedRecipe = IsRecipe && ((ListRecipe) projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
        IsManualRecipe = IsRecipe && ((ListRecipe) projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;

        // EnzymeType is dereferenced without a null check; its Name feeds EnzymeTypeName, which
        // drives IsEnzyme and the image.
        EnzymeTypeName = projectMaterial.EnzymeType.Name;
    }

    /// <summary>
    /// Each optional detail comes from an "as" cast, so a material that doesn't implement the
    /// interface, or whose site, customer or status is null, leaves that field null.
    /// </summary>
    private void SetMaterial(IMaterial material)
    {
        Code = material.Code;

        Description = material.DescriptionText;
        ExtendedDescription = material.ExtendedDescriptionText;

        MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
        MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        MaterialVersion = (material as IHasVersion)?.DisplayVersion;

        MaterialStatus = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;

        // The type checks all go by MaterialTypeName through DomainTypeHelper, not by the
        // material's runtime type.
        IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);

        var isProductOrRecipe = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);

        IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
        IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
        // The cast to ListProduct is reached only when IsProduct is true, so non-products always
        // get ActiveVersion false.
        ActiveVersion = IsProduct && ((ListProduct) material).ActiveVersion;

        // Three separate instances are created so that filling one price set through SetPriceData
        // never changes another.
        MarketPriceData = new MultiblendMaterialPriceDecorationData(IsIngredient, IsProduct, isProductOrRecipe);
        StockPriceData = new MultiblendMaterialPriceDecorationData(IsIngredient, IsProduct, isProductOrRecipe);
        ContractStockPriceData = new MultiblendMaterialPriceDecorationData(IsIngredient, IsProduct, isProductOrRecipe);

        // Null when the material has no domain key; in that case AutomationId receives a null key.
        MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;
    }

    public string Code
    {
        get => code;
        set
        {
            if (string.Equals(code, value, StringComparison.Ordinal)) return;
            code = value;

            NotifyOfPropertyChange(() => Code);
        }
    }

    public string Description
    {
        get => description;
        set
        {
            if (string.Equals(description, value, StringComparison.Ordinal)) return;
            description = value;

            NotifyOfPropertyChange(() => Description);
        }
    }

    public string ExtendedDescription
    {
        get => extendedDescription;
        set
        {
            if (string.Equals(extendedDescription, value, StringComparison.Ordinal)) return;
            extendedDescription = value;

            NotifyOfPropertyChange(() => ExtendedDescription);
        }
    }

    public string MaterialSite
    {
        get => materialSite;
        set
        {
            if (string.Equals(materialSite, value, StringComparison.Ordinal)) return;
            materialSite = value;

            NotifyOfPropertyChange(() => MaterialSite);
        }
    }

    public string MaterialCustomer
    {
        get => materialCustomer;
        set
        {
            if (string.Equals(materialCustomer, value, StringComparison.Ordinal)) return;
            materialCustomer = value;

            NotifyOfPropertyChange(() => MaterialCustomer);
        }
    }

    public int? MaterialVersion
    {
        get => materialVersion;
        set
        {
            if (Nullable.Equals(materialVersion, value)) return;
            materialVersion = value;

            NotifyOfPropertyChange(() => MaterialVersion);
        }
    }

    public string MaterialStatus
    {
        get => materialStatus;
        set
        {
            if (string.Equals(materialStatus, value, StringComparison.Ordinal)) return;
            materialStatus = value;

            NotifyOfPropertyChange(() => MaterialStatus);
        }
    }

    public bool IsIngredient
    {
        get => isIngredient;
        set
        {
            if (isIngredient == value) return;
            isIngredient = value;

            NotifyOfPropertyChange(() => IsIngredient);
        }
    }

    public bool IsRecipe
    {
        get => isRecipe;
        set
        {
            if (isRecipe == value) return;
            isRecipe = value;

            NotifyOfPropertyChange(() => IsRecipe);
        }
    }

    public bool IsProduct
    {
        get => isProduct;
        set
        {
            if (isProduct == value) return;
            isProduct = value;

            // The image checks IsProduct, ActiveVersion, IsFixedRecipe and IsManualRecipe, so each
            // of those setters also notifies Image.
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => IsProduct);
        }
    }

    public bool ActiveVersion
    {
        get => activeVersion;
        set
        {
            if (activeVersion == value) return;
            activeVersion = value;

            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => ActiveVersion);
        }
    }

    public bool IsFixedRecipe
    {
        get => isFixedRecipe;
        set
        {
            if (isFixedRecipe == value) return;
            isFixedRecipe = value;

            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => IsFixedRecipe);
        }
    }

    public bool IsManualRecipe
    {
        get => isManualRecipe;
        set
        {
            if (isManualRecipe == value) return;
            isManualRecipe = value;

            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => IsManualRecipe);
        }
    }

    public string EnzymeTypeName
    {
        // A null field reads as "Unknown", but the setter compares against the raw field. For
        // example, with the field null, setting "Unknown" stores it and raises notifications even
        // though the getter returns the same text before and after.
        get => enzymeTypeName ?? "Unknown";
        set
        {
            if (string.Equals(enzymeTypeName, value, StringComparison.Ordinal)) return;
            enzymeTypeName = value;

            // EnzymeType, IsEnzyme and Image are all derived from this name, and Image checks
            // IsEnzyme first, so each of them is refreshed.
            NotifyOfPropertyChange(() => EnzymeType);
            NotifyOfPropertyChange(() => IsEnzyme);
            NotifyOfPropertyChange(() => Image);

            NotifyOfPropertyChange(() => EnzymeTypeName);
        }
    }

    /// <summary>
    /// Resolved by name on each read, using the "Unknown" fallback when no enzyme type was set.
    /// </summary>
    [JsonIgnore]
    public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);

    [JsonIgnore]
    public bool IsEnzyme => EnzymeType.IsEnzyme(EnzymeType);

    /// <summary>
    /// Feeds AutomationId together with MaterialTypeName, which is why its setter notifies
    /// AutomationId.
    /// </summary>
    public string MaterialDomainKey
    {
        get => materialDomainKey;
        set
        {
            if (string.Equals(materialDomainKey, value, StringComparison.Ordinal)) return;
            materialDomainKey = value;

            NotifyOfPropertyChange(() => AutomationId);
            NotifyOfPropertyChange(() => MaterialDomainKey);
        }
    }

    /// <summary>
    /// The checks run in a fixed order and the first match wins. For example, a product that is an
    /// enzyme and has its active version set gets the enzyme image. A recipe that is neither fixed
    /// nor manual falls through to its material type's image.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image
    {
        get
        {
            if (IsEnzyme)
                return BestmixImage.Enzyme;

            if (ActiveVersion)
                return BestmixImage.ActiveProduct;

            if (IsProduct)
                return BestmixImage.Product;

            if (IsFixedRecipe)
                return BestmixImage.FixedRecipe;

            if (IsManualRecipe)
                return BestmixImage.RecipeManual;

            return MaterialType.Image;
        }
    }

    /// <summary>
    /// Formats the row as the typed id followed by the material code, for example "&lt;typed id&gt;
    /// - &lt;code&gt;".
    /// </summary>
    public override string ToString() => $"{MaterialTypedId} - {Code}";

    /// <summary>
    /// Built from the type name and the material's domain key rather than the row's own DomainKey,
    /// so rows for the same material at different sites or stock types share one automation id.
    /// </summary>
    public string AutomationId =>
        Norrorel.Framework.Helpers.AutomationIdHelper.GetAutomationIdForDataRow(MaterialTypeName, MaterialDomainKey);
}
