/*
 * Holds one material's row of data for one recipe in the compare and change composition screens,
 * together with the constraint, limit, amount and quantity values shown for it. Three plain values
 * identify the row: MaterialId, MaterialTypeName and FormulaId. Recipe, MaterialType,
 * MaterialTypedId, Material, Image and DomainKey are worked out from them on every read, through
 * the list-object lookups of the base class. Each setter returns early when the value is
 * unchanged, then stores it and calls NotifyOfPropertyChange for its own name and for every
 * computed property that reads it. Material and Image only resolve as expected once both
 * MaterialTypeName and MaterialId are set, because the type name picks the lookup and the id picks
 * the entry.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;

/// <summary>
/// Dto object to show the detail data of a recipe and material in the batch processing algorithms: compare composition and change composition.
/// </summary>
public class BatchProcessingRecipeChangeCompositionPerMaterialRow : OverwritableObjectWithListObjects, IRecipeChangeCompositionRow, IFormulaChangeCompositionRow, IHasConstraintTypes, IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>, IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>, IHasImage, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit, IHasPushPullFrameworkValue
{
    private int materialId;

    /// <summary>
    /// One of the three parts of DomainKey; with MaterialTypeName it also forms MaterialTypedId and
    /// selects Material and, through Material, Image, which is why the setter notifies all of them.
    /// </summary>
    [DomainKeyField(1)]
    public int MaterialId
    {
        get
        {
            return this.materialId;
        }

        set
        {
            // Setting the same id again returns here, so no notifications are raised for it.
            if (this.materialId == value)
                return;
            this.materialId = value;
            this.NotifyOfPropertyChange("DomainKey");
            this.NotifyOfPropertyChange("MaterialTypedId");
            this.NotifyOfPropertyChange("Material");
            this.NotifyOfPropertyChange("Image");
            this.NotifyOfPropertyChange("MaterialId");
        }
    }

    private string materialTypeName;

    /// <summary>
    /// Resolved by name into MaterialType, which chooses the list that Material is looked up in; it
    /// is also part of DomainKey and MaterialTypedId.
    /// </summary>
    public string MaterialTypeName
    {
        get
        {
            return this.materialTypeName;
        }

        set
        {
            // Ordinal comparison, so a name that differs only in letter case counts as a change
            // and raises every notification below.
            if (string.Equals(this.materialTypeName, value, StringComparison.Ordinal))
                return;
            this.materialTypeName = value;
            this.NotifyOfPropertyChange("DomainKey");
            this.NotifyOfPropertyChange("MaterialType");
            this.NotifyOfPropertyChange("Material");
            this.NotifyOfPropertyChange("Image");
            this.NotifyOfPropertyChange("MaterialTypedId");
            this.NotifyOfPropertyChange("MaterialTypeName");
        }
    }

    private int formulaId;

    /// <summary>
    /// Selects Recipe and is the third part of DomainKey.
    /// </summary>
    public int FormulaId
    {
        get
        {
            return this.formulaId;
        }

        set
        {
            if (this.formulaId == value)
                return;
            this.formulaId = value;
            this.NotifyOfPropertyChange("DomainKey");
            this.NotifyOfPropertyChange("Recipe");
            this.NotifyOfPropertyChange("FormulaId");
        }
    }

    /// <summary>
    /// Rebuilt on every read and never stored, so it can only stay current if each of its three
    /// parts notifies "DomainKey" when it changes, as their setters do.
    /// </summary>
    public string DomainKey => OverwritableObject.CreateDomainKey(this.MaterialId, this.MaterialTypeName, this.FormulaId);

    /// <summary>
    /// JsonIgnore keeps the resolved object out of serialized output; only FormulaId is written,
    /// and the recipe is looked up again from it after loading.
    /// </summary>
    [JsonIgnore]
    public ListRecipe Recipe => this.GetListObject<ListRecipe>(new int?(this.FormulaId), true);

    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(this.MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(this.MaterialTypeName, new int?(this.MaterialId));

    /// <summary>
    /// The `as` cast gives null rather than throwing when the object found for this type and id
    /// does not implement IMaterial.
    /// </summary>
    [JsonIgnore]
    public IMaterial Material => this.GetListObject(this.MaterialType, new int?(this.MaterialId)) as IMaterial;

    private string alternateChangeCompositionResultName;

    [JsonIgnore]
    public string AlternateChangeCompositionResultName
    {
        get
        {
            return this.alternateChangeCompositionResultName;
        }

        set
        {
            if (string.Equals(this.alternateChangeCompositionResultName, value, StringComparison.Ordinal))
                return;
            this.alternateChangeCompositionResultName = value;
            this.NotifyOfPropertyChange("AlternateChangeCompositionResultName");
        }
    }

    private string changeCompositionResultName;

    [JsonIgnore]
    public string ChangeCompositionResultName
    {
        get
        {
            return this.changeCompositionResultName;
        }

        set
        {
            if (string.Equals(this.changeCompositionResultName, value, StringComparison.Ordinal))
                return;
            this.changeCompositionResultName = value;
            this.NotifyOfPropertyChange("ChangeCompositionResult");
            this.NotifyOfPropertyChange("ChangeCompositionResultName");
        }
    }

    /// <summary>
    /// Parsed from ChangeCompositionResultName on each read, so only that setter notifies this
    /// property.
    /// </summary>
    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeCompositionResult => NorrorelEnum.GetByName<BestmixChangeCompositionResult>(this.ChangeCompositionResultName);

    /// <summary>
    /// Depends only on Material, so it is refreshed through the MaterialId and MaterialTypeName
    /// setters.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image => FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(this.Material);

    private string possibleConstraintTypesFilterValue;

    public string PossibleConstraintTypesFilterValue
    {
        get
        {
            return this.possibleConstraintTypesFilterValue;
        }

        set
        {
            if (string.Equals(this.possibleConstraintTypesFilterValue, value, StringComparison.Ordinal))
                return;
            this.possibleConstraintTypesFilterValue = value;
            this.NotifyOfPropertyChange("PossibleConstraintTypesFilterValue");
        }
    }

    private string translatedEnumKey;

    /// <summary>
    /// Selects the translation set that both translated constraint getters use, so changing it
    /// notifies both of them.
    /// </summary>
    public string TranslatedEnumKey
    {
        get
        {
            return this.translatedEnumKey;
        }

        set
        {
            if (string.Equals(this.translatedEnumKey, value, StringComparison.Ordinal))
                return;
            this.translatedEnumKey = value;
            this.NotifyOfPropertyChange("TranslatedConstraintType");
            this.NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
            this.NotifyOfPropertyChange("TranslatedEnumKey");
        }
    }

    /// <summary>
    /// The getter resolves ConstraintTypeName through the tracker under TranslatedEnumKey. The
    /// setter keeps only the Name of the value it is given, so a null value clears
    /// ConstraintTypeName. Afterwards the getter returns whatever the tracker resolves for that
    /// name, not the instance that was passed in.
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaMaterialConstraintType TranslatedConstraintType
    {
        get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(this.TranslatedEnumKey, this.ConstraintTypeName);
        set
        {
            // Compares against the currently resolved value, so assigning an equal constraint type
            // leaves the stored name alone.
            if (object.Equals(this.TranslatedConstraintType, value))
                return;
            this.ConstraintTypeName = value?.Name;
            this.NotifyOfPropertyChange("TranslatedConstraintType");
        }
    }

    /// <summary>
    /// Works like TranslatedConstraintType, but is backed by ConsolidatedConstraintTypeName.
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaConsolidatedMaterialConstraintType TranslatedConsolidatedConstraintType
    {
        get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(this.TranslatedEnumKey, this.ConsolidatedConstraintTypeName);
        set
        {
            if (object.Equals(this.TranslatedConsolidatedConstraintType, value))
                return;
            this.ConsolidatedConstraintTypeName = value?.Name;
            this.NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
        }
    }

    private List<BestmixFormulaMaterialConstraintType> constraintTypes;

    /// <summary>
    /// The equality check relies on object.Equals, which for List&lt;T&gt; compares references.
    /// Adding items to the current list raises no notification; assign a new list to get one.
    /// </summary>
    [JsonIgnore]
    public List<BestmixFormulaMaterialConstraintType> ConstraintTypes
    {
        get
        {
            return this.constraintTypes;
        }

        set
        {
            if (object.Equals(this.constraintTypes, value))
                return;
            this.constraintTypes = value;
            this.NotifyOfPropertyChange("ConstraintTypes");
        }
    }

    private List<BestmixFormulaConsolidatedMaterialConstraintType> consolidatedConstraintTypes;

    [JsonIgnore]
    public List<BestmixFormulaConsolidatedMaterialConstraintType> ConsolidatedConstraintTypes
    {
        get
        {
            return this.consolidatedConstraintTypes;
        }

        set
        {
            if (object.Equals(this.consolidatedConstraintTypes, value))
                return;
            this.consolidatedConstraintTypes = value;
            this.NotifyOfPropertyChange("ConsolidatedConstraintTypes");
        }
    }

    [JsonIgnore]
    public bool HasChanges
    {
        get;
    }

    private bool isReadOnlyComposition;

    /// <summary>
    /// Feeds IsReadOnlyQuantity, so that property is notified as well.
    /// </summary>
    public bool IsReadOnlyComposition
    {
        get
        {
            return this.isReadOnlyComposition;
        }

        set
        {
            if (this.isReadOnlyComposition == value)
                return;
            this.isReadOnlyComposition = value;
            this.NotifyOfPropertyChange("IsReadOnlyQuantity");
            this.NotifyOfPropertyChange("IsReadOnlyComposition");
        }
    }

    private bool isQuantityCheckedInTemplate;

    /// <summary>
    /// Also feeds IsReadOnlyQuantity and notifies it along with its own name.
    /// </summary>
    public bool IsQuantityCheckedInTemplate
    {
        get
        {
            return this.isQuantityCheckedInTemplate;
        }

        set
        {
            if (this.isQuantityCheckedInTemplate == value)
                return;
            this.isQuantityCheckedInTemplate = value;
            this.NotifyOfPropertyChange("IsReadOnlyQuantity");
            this.NotifyOfPropertyChange("IsQuantityCheckedInTemplate");
        }
    }

    private string constraintTypeName;

    /// <summary>
    /// Holds the raw name behind TranslatedConstraintType, and is written by that property's
    /// setter.
    /// </summary>
    public string ConstraintTypeName
    {
        get
        {
            return this.constraintTypeName;
        }

        set
        {
            if (string.Equals(this.constraintTypeName, value, StringComparison.Ordinal))
                return;
            this.constraintTypeName = value;
            this.NotifyOfPropertyChange("TranslatedConstraintType");
            this.NotifyOfPropertyChange("ConstraintTypeName");
        }
    }

    private string consolidatedConstraintTypeName;

    /// <summary>
    /// Holds the raw name behind TranslatedConsolidatedConstraintType, and is written by that
    /// property's setter.
    /// </summary>
    public string ConsolidatedConstraintTypeName
    {
        get
        {
            return this.consolidatedConstraintTypeName;
        }

        set
        {
            if (string.Equals(this.consolidatedConstraintTypeName, value, StringComparison.Ordinal))
                return;
            this.consolidatedConstraintTypeName = value;
            this.NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
            this.NotifyOfPropertyChange("ConsolidatedConstraintTypeName");
        }
    }

    private bool use;

    public bool Use
    {
        get
        {
            return this.use;
        }

        set
        {
            if (this.use == value)
                return;
            this.use = value;
            this.NotifyOfPropertyChange("Use");
        }
    }

    private double? visualMinimum;

    /// <summary>
    /// Nullable&lt;double&gt;.Equals treats null as equal only to null, and treats NaN as equal to
    /// NaN, so assigning NaN twice notifies only once. The visual limit, root and amount setters
    /// below follow the same rule.
    /// </summary>
    public double? VisualMinimum
    {
        get
        {
            return this.visualMinimum;
        }

        set
        {
            if (this.visualMinimum.Equals(value))
                return;
            this.visualMinimum = value;
            this.NotifyOfPropertyChange("VisualMinimum");
        }
    }

    private double? visualMaximum;

    public double? VisualMaximum
    {
        get
        {
            return this.visualMaximum;
        }

        set
        {
            if (this.visualMaximum.Equals(value))
                return;
            this.visualMaximum = value;
            this.NotifyOfPropertyChange("VisualMaximum");
        }
    }

    private double? visualLowerLimit;

    public double? VisualLowerLimit
    {
        get
        {
            return this.visualLowerLimit;
        }

        set
        {
            if (this.visualLowerLimit.Equals(value))
                return;
            this.visualLowerLimit = value;
            this.NotifyOfPropertyChange("VisualLowerLimit");
        }
    }

    private double? visualUpperLimit;

    public double? VisualUpperLimit
    {
        get
        {
            return this.visualUpperLimit;
        }

        set
        {
            if (this.visualUpperLimit.Equals(value))
                return;
            this.visualUpperLimit = value;
            this.NotifyOfPropertyChange("VisualUpperLimit");
        }
    }

    private int? minMaxCommandId;

    /// <summary>
    /// Stored and notified only under its own name; no computed property in this class reads it.
    /// </summary>
    public int? MinMaxCommandId
    {
        get
        {
            return this.minMaxCommandId;
        }

        set
        {
            if (this.minMaxCommandId.Equals(value))
                return;
            this.minMaxCommandId = value;
            this.NotifyOfPropertyChange("MinMaxCommandId");
        }
    }

    private int? limitsCommandId;

    public int? LimitsCommandId
    {
        get
        {
            return this.limitsCommandId;
        }

        set
        {
            if (this.limitsCommandId.Equals(value))
                return;
            this.limitsCommandId = value;
            this.NotifyOfPropertyChange("LimitsCommandId");
        }
    }

    private bool isMinMaxFrameworkValueOverwritten;

    /// <summary>
    /// A flag with no derived properties; it notifies only its own name, as does the limits flag
    /// below.
    /// </summary>
    public bool IsMinMaxFrameworkValueOverwritten
    {
        get
        {
            return this.isMinMaxFrameworkValueOverwritten;
        }

        set
        {
            if (this.isMinMaxFrameworkValueOverwritten == value)
                return;
            this.isMinMaxFrameworkValueOverwritten = value;
            this.NotifyOfPropertyChange("IsMinMaxFrameworkValueOverwritten");
        }
    }

    private bool isLimitsFrameworkValueOverwritten;

    public bool IsLimitsFrameworkValueOverwritten
    {
        get
        {
            return this.isLimitsFrameworkValueOverwritten;
        }

        set
        {
            if (this.isLimitsFrameworkValueOverwritten == value)
                return;
            this.isLimitsFrameworkValueOverwritten = value;
            this.NotifyOfPropertyChange("IsLimitsFrameworkValueOverwritten");
        }
    }

    private double? visualRootMinimum;

    public double? VisualRootMinimum
    {
        get
        {
            return this.visualRootMinimum;
        }

        set
        {
            if (this.visualRootMinimum.Equals(value))
                return;
            this.visualRootMinimum = value;
            this.NotifyOfPropertyChange("VisualRootMinimum");
        }
    }

    private double? visualRootMaximum;

    public double? VisualRootMaximum
    {
        get
        {
            return this.visualRootMaximum;
        }

        set
        {
            if (this.visualRootMaximum.Equals(value))
                return;
            this.visualRootMaximum = value;
            this.NotifyOfPropertyChange("VisualRootMaximum");
        }
    }

    private double? visualAmountPercentage;

    public double? VisualAmountPercentage
    {
        get
        {
            return this.visualAmountPercentage;
        }

        set
        {
            if (this.visualAmountPercentage.Equals(value))
                return;
            this.visualAmountPercentage = value;
            this.NotifyOfPropertyChange("VisualAmountPercentage");
        }
    }

    private double? visualAmountAbsolute;

    public double? VisualAmountAbsolute
    {
        get
        {
            return this.visualAmountAbsolute;
        }

        set
        {
            if (this.visualAmountAbsolute.Equals(value))
                return;
            this.visualAmountAbsolute = value;
            this.NotifyOfPropertyChange("VisualAmountAbsolute");
        }
    }

    private int? quantityUnitId;

    /// <summary>
    /// Backs QuantityUnit, so changing the id also notifies the unit.
    /// </summary>
    public int? QuantityUnitId
    {
        get
        {
            return this.quantityUnitId;
        }

        set
        {
            if (this.quantityUnitId.Equals(value))
                return;
            this.quantityUnitId = value;
            this.NotifyOfPropertyChange("QuantityUnit");
            this.NotifyOfPropertyChange("QuantityUnitId");
        }
    }

    /// <summary>
    /// The getter looks the unit up by QuantityUnitId on every read. The setter stores only the
    /// unit's Id, and a null unit sets QuantityUnitId to null.
    /// </summary>
    public ListUnit QuantityUnit
    {
        get => this.GetListObject<ListUnit>(this.QuantityUnitId, true);
        set
        {
            if (object.Equals(this.QuantityUnit, value))
                return;
            // This goes through the QuantityUnitId setter, which also notifies "QuantityUnit".
            this.QuantityUnitId = ((ListObject)value)?.Id;
            this.NotifyOfPropertyChange("QuantityUnit");
        }
    }

    private double? visualQuantity;

    public double? VisualQuantity
    {
        get
        {
            return this.visualQuantity;
        }

        set
        {
            if (this.visualQuantity.Equals(value))
                return;
            this.visualQuantity = value;
            this.NotifyOfPropertyChange("VisualQuantity");
        }
    }

    /// <summary>
    /// Editable only when the composition is not read-only and the quantity is checked in the
    /// template. For example, false and true give false (editable), while true with anything, or
    /// anything with false, gives true.
    /// </summary>
    [JsonIgnore]
    public bool IsReadOnlyQuantity => this.IsReadOnlyComposition || !this.IsQuantityCheckedInTemplate;

    private bool isTargetNotValid;

    public bool IsTargetNotValid
    {
        get
        {
            return this.isTargetNotValid;
        }

        set
        {
            if (this.isTargetNotValid == value)
                return;
            this.isTargetNotValid = value;
            this.NotifyOfPropertyChange("IsTargetNotValid");
        }
    }

    private int recipeVersion;

    /// <summary>
    /// A plain stored value; changing it does not refresh Recipe, which depends only on FormulaId.
    /// </summary>
    public int RecipeVersion
    {
        get
        {
            return this.recipeVersion;
        }

        set
        {
            if (this.recipeVersion == value)
                return;
            this.recipeVersion = value;
            this.NotifyOfPropertyChange("RecipeVersion");
        }
    }
}
