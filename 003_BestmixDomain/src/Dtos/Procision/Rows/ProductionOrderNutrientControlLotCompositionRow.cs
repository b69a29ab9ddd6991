/*
 * Holds one row of a nutrient-control lot composition view, describing either a production order
 * or a lot together with its constraint bounds, quantities and display state. Three constructors
 * fill it from a production order, from an existing ProductionOrderLotCompositionRow, or from a
 * lot with its composition value, material constraint and constraint helper, and a parameterless
 * one serves JSON deserialization. Every setter returns early when the value is unchanged and
 * otherwise raises change notifications, including for the computed properties derived from it.
 * HierarchicalKey and ParentHierarchicalKey are strings that place each row in a tree, with lot
 * rows nested under a parent production order when one is given.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows;

public sealed class ProductionOrderNutrientControlLotCompositionRow : OverwritableObjectWithListObjects,
                                                                      IHasVisualMinMaxBatchQuantity,
                                                                      INorrorelErrorInfo,
                                                                      IHasDisplaySequence,
                                                                      IHasCustomRowColor,
                                                                      IHierarchicalTreeListViewItem
{

    #region Constructor

    /// <summary>
    /// Newtonsoft uses this empty constructor and then fills the row through the public setters.
    /// Computed members are marked JsonIgnore, so they are rebuilt from the stored values rather
    /// than read from the JSON.
    /// </summary>
    [JsonConstructor]
    public ProductionOrderNutrientControlLotCompositionRow() { }

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="productionOrder">Production Order</param>
    /// <param name="visualAllocatedQuantity">Visual allocated quantity</param>
    /// <param name="quantityPerBatch">Quantity per batch</param>
    /// <param name="parentProductionOrderTypedId">Parent production order ID</param>
    public ProductionOrderNutrientControlLotCompositionRow(ProductionOrder productionOrder,
                                                           double? visualAllocatedQuantity,
                                                           double? quantityPerBatch,
                                                           NorrorelTypedId parentProductionOrderTypedId = null)
    {
        // Builds a production-order row. Only identity, descriptions and quantities are copied, so
        // the constraint fields, linked-material fields and AvailableQuantity keep their defaults.
        Id = productionOrder.Id;
        MaterialTypeName = productionOrder.MaterialTypeName;
        Code = productionOrder.ProductCode;
        DescriptionText = productionOrder.DescriptionText;
        DescriptionTextOrNoDescription = productionOrder.DescriptionOrNoDescription;
        ExtendedDescriptionText = productionOrder.ExtendedDescriptionText;
        SiteDescription = productionOrder.SiteDescription;
        // Without a parent the id stays null, and ParentHierarchicalKey below also stays null,
        // which makes this a root row.
        ParentProductionOrderId = parentProductionOrderTypedId?.Id;
        AllocatedQuantity = visualAllocatedQuantity;
        QuantityPerBatch = quantityPerBatch;
        // A production order's key is its own typed id alone, never prefixed with the parent. This
        // differs from the lot constructors, which prefix the parent.
        HierarchicalKey = productionOrder.GetTypedId().ToString();
        ParentHierarchicalKey = parentProductionOrderTypedId?.ToString();
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="lotCompositionRow">Lot composition row</param>
    /// <param name="parentProductionOrderTypedId">Parent production order ID</param>
    public ProductionOrderNutrientControlLotCompositionRow(ProductionOrderLotCompositionRow lotCompositionRow,
                                                           NorrorelTypedId parentProductionOrderTypedId = null)
    {
        // Copies an already computed lot composition row almost field for field. Use,
        // DisplaySequence, VisualAnalysis, the contribution values, IsInfluencedByEnzyme, Error
        // and the row colours are not copied and keep their defaults.
        Id = lotCompositionRow.Id;
        MaterialTypeName = lotCompositionRow.MaterialTypeName;
        Code = lotCompositionRow.Code;
        DescriptionText = lotCompositionRow.DescriptionText;
        DescriptionTextOrNoDescription = lotCompositionRow.DescriptionOrNoDescription;
        ExtendedDescriptionText = lotCompositionRow.ExtendedDescriptionText;
        SiteDescription = lotCompositionRow.SiteDescription;
        ConstraintTypeName = lotCompositionRow.ConstraintTypeName;
        VisualAmountPercentage = lotCompositionRow.VisualAmountPercentage;
        VisualMinimum = lotCompositionRow.VisualMinimum;
        VisualMaximum = lotCompositionRow.VisualMaximum;
        AvailableQuantity = lotCompositionRow.AvailableQuantity;
        AllocatedQuantity = lotCompositionRow.AllocatedQuantity;
        VisualMinimumQuantity = lotCompositionRow.VisualMinimumQuantity;
        VisualMaximumQuantity = lotCompositionRow.VisualMaximumQuantity;
        QuantityPerBatch = lotCompositionRow.QuantityPerBatch;
        VisualMinimumBatch = lotCompositionRow.VisualMinimumBatch;
        VisualMaximumBatch = lotCompositionRow.VisualMaximumBatch;
        LinkedMaterialTypedId = lotCompositionRow.LinkedMaterialTypedId;
        LinkedMaterialCode = lotCompositionRow.LinkedMaterialCode;
        LinkedMaterialDescription = lotCompositionRow.LinkedMaterialDescription;
        LinkedMaterialExtendedDescription = lotCompositionRow.LinkedMaterialExtendedDescription;
        LinkedMaterialSite = lotCompositionRow.LinkedMaterialSite;
        LinkedMaterialVersion = lotCompositionRow.LinkedMaterialVersion;
        AlwaysShow = lotCompositionRow.AlwaysShow;
        ParentProductionOrderId = parentProductionOrderTypedId?.Id;
        // Under a parent, the key joins the parent's typed id and the material's typed id with a
        // pipe. The same lot listed under two different production orders therefore gets two
        // distinct keys, while its parent key points back at the order.
        if (parentProductionOrderTypedId is not null)
        {
            HierarchicalKey = $"{parentProductionOrderTypedId}|{lotCompositionRow.MaterialTypedId}";
            ParentHierarchicalKey = parentProductionOrderTypedId.ToString();
        }
        else
        {
            // With no parent the key is the bare material typed id and ParentHierarchicalKey stays
            // null, so the row sits at the top level.
            HierarchicalKey = lotCompositionRow.MaterialTypedId.ToString();
        }
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="lot">Lot</param>
    /// <param name="compositionValue">Composition value</param>
    /// <param name="constraint">Constraint</param>
    /// <param name="materialConstraintHelper">Material constraint helper</param>
    /// <param name="parentProductionOrderTypedId">Parent production order ID</param>
    public ProductionOrderNutrientControlLotCompositionRow(Lot lot,
                                                           CompositionValue compositionValue,
                                                           MaterialConstraint constraint,
                                                           ProductionOrderMaterialConstraintHelper materialConstraintHelper,
                                                           NorrorelTypedId parentProductionOrderTypedId = null)
    {
        // Builds a lot row from raw data. Descriptions come from the lot, the bounds and
        // constraint type come from the constraint, and the amounts come from the composition
        // value.
        Id = lot.Id;
        MaterialTypeName = lot.MaterialTypeName;
        Code = lot.Code;
        DescriptionText = lot.DescriptionText;
        DescriptionTextOrNoDescription = lot.DescriptionOrNoDescription;
        ExtendedDescriptionText = lot.ExtendedDescriptionText;
        SiteDescription = lot.SiteDescription;
        ConstraintTypeName = constraint.ConstraintTypeName;
        VisualAmountPercentage = compositionValue.VisualAmountPercentage;
        VisualMinimum = constraint.VisualMinimum;
        VisualMaximum = constraint.VisualMaximum;
        // The lot's visual available quantity feeds AvailableQuantity, which drives the Available
        // flag.
        AvailableQuantity = lot.VisualAvailableQuantity;
        AllocatedQuantity = compositionValue.VisualAmountAbsoluteFE;
        // The helper receives the partly built row after VisualMinimum, VisualMaximum and
        // AllocatedQuantity are already stored. This constructor never assigns
        // VisualMinimumQuantity, VisualMaximumQuantity, VisualMinimumBatch or VisualMaximumBatch
        // itself, unlike the copy constructor.
        materialConstraintHelper.SetVisualMinimum(constraint.VisualMinimum, this);
        materialConstraintHelper.SetVisualMaximum(constraint.VisualMaximum, this);
        // A batch count of zero keeps the whole amount instead of dividing by zero. For example,
        // 1200 with 4 batches gives 300, and 1200 with 0 batches gives 1200. A null amount gives
        // null in either branch, because nullable double arithmetic lifts.
        QuantityPerBatch = materialConstraintHelper.NumberOfBatches == 0
                               ? compositionValue.VisualAmountAbsoluteFE
                               : compositionValue.VisualAmountAbsoluteFE / materialConstraintHelper.NumberOfBatches;
        // lot.LinkedMaterial is dereferenced directly here and in the next lines, so the lot must
        // carry a linked material.
        LinkedMaterialTypedId =
            NorrorelTypedId.Create(lot.LinkedMaterial.MaterialTypeName, lot.LinkedMaterial.Id);
        LinkedMaterialCode = lot.LinkedMaterial.Code;
        LinkedMaterialDescription = lot.LinkedMaterial.DescriptionText;
        LinkedMaterialExtendedDescription = lot.LinkedMaterial.ExtendedDescriptionText;
        // The as-casts yield null site and version for linked materials that do not implement
        // IHasSite or IHasVersion, instead of throwing.
        LinkedMaterialSite = (lot.LinkedMaterial as IHasSite)?.Site?.DescriptionOrNoDescription;
        LinkedMaterialVersion = (lot.LinkedMaterial as IHasVersion)?.Version;
        AlwaysShow = compositionValue.AlwaysShow;
        ParentProductionOrderId = parentProductionOrderTypedId?.Id;
        if (parentProductionOrderTypedId is not null)
        {
            // The key follows the same parent-pipe-material scheme as the copy constructor, so
            // rows built either way line up in one tree.
            HierarchicalKey = $"{parentProductionOrderTypedId}|{lot.MaterialTypedId}";
            ParentHierarchicalKey = parentProductionOrderTypedId.ToString();
        }
        else
        {
            HierarchicalKey = lot.MaterialTypedId.ToString();
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Id and MaterialTypeName are key fields 1 and 2 and together form MaterialTypedId. That is
    /// why changing Id also announces MaterialTypedId.
    /// </summary>
    [DomainKeyField(1)]
    [ProtectedField]
    [RequiredField]
    public int Id
    {
        get => _id;

        set
        {
            // Skipping unchanged values avoids redundant change notifications. The same guard
            // appears in every setter below.
            if (_id == value)
            {
                return;
            }

            _id = value;
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    [DomainKeyField(2)]
    [ProtectedField]
    [RequiredField]
    public string MaterialTypeName
    {
        get => _materialTypeName;

        set
        {
            // The comparison is ordinal, so it is case-sensitive: changing "lot" to "Lot" counts
            // as a change.
            if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            _materialTypeName = value;
            // Notifies the three members computed from MaterialTypeName, so bound views refresh
            // them along with the name.
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }

    /// <summary>
    /// Looked up by name on every read and never serialized, because it is derived entirely from
    /// MaterialTypeName.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    public string Code
    {
        get => _code;

        set
        {
            if (string.Equals(_code, value, StringComparison.Ordinal))
            {
                return;
            }

            _code = value;
            NotifyOfPropertyChange(nameof(Code));
        }
    }

    public string DescriptionText
    {
        get => _descriptionText;

        set
        {
            if (string.Equals(_descriptionText, value, StringComparison.Ordinal))
            {
                return;
            }

            _descriptionText = value;
            NotifyOfPropertyChange(nameof(DescriptionText));
        }
    }

    public string ExtendedDescriptionText
    {
        get => _extendedDescriptionText;

        set
        {
            if (string.Equals(_extendedDescriptionText, value, StringComparison.Ordinal))
            {
                return;
            }

            _extendedDescriptionText = value;
            NotifyOfPropertyChange(nameof(ExtendedDescriptionText));
        }
    }

    public string DescriptionTextOrNoDescription
    {
        get => _descriptionTextOrNoDescription;

        set
        {
            if (string.Equals(_descriptionTextOrNoDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _descriptionTextOrNoDescription = value;
            NotifyOfPropertyChange(nameof(DescriptionTextOrNoDescription));
        }
    }

    /// <summary>
    /// Only "Lot" and "ProductionOrder" map to an image, matched case-sensitively. Any other name,
    /// including null or "lot", falls to the discard arm and throws NotImplementedException when
    /// the image is read.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image => MaterialTypeName switch
    {
        "Lot" => NorrorelEnums.BestmixImage.IngredientLot,
        "ProductionOrder" => NorrorelEnums.BestmixImage.Product,
        _ => throw new NotImplementedException($"MaterialTypeName {MaterialTypeName} is not implemented for {nameof(ProductionOrderNutrientControlLotCompositionRow)}.")
    };

    public string SiteDescription
    {
        get => _siteDescription;

        set
        {
            if (string.Equals(_siteDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _siteDescription = value;
            NotifyOfPropertyChange(nameof(SiteDescription));
        }
    }

    /// <summary>
    /// The linked-material fields are filled only by the lot-based constructors; a production-order
    /// row leaves them null.
    /// </summary>
    public NorrorelTypedId LinkedMaterialTypedId
    {
        get => _linkedMaterialTypedId;

        set
        {
            if (_linkedMaterialTypedId == value)
            {
                return;
            }

            _linkedMaterialTypedId = value;
            NotifyOfPropertyChange(nameof(LinkedMaterialTypedId));
        }
    }

    public string LinkedMaterialCode
    {
        get => _linkedMaterialCode;

        set
        {
            if (string.Equals(_linkedMaterialCode, value, StringComparison.Ordinal))
            {
                return;
            }

            _linkedMaterialCode = value;
            NotifyOfPropertyChange(nameof(LinkedMaterialCode));
        }
    }

    public string LinkedMaterialDescription
    {
        get => _linkedMaterialDescription;

        set
        {
            if (string.Equals(_linkedMaterialDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _linkedMaterialDescription = value;
            NotifyOfPropertyChange(nameof(LinkedMaterialDescription));
        }
    }

    public string LinkedMaterialExtendedDescription
    {
        get => _linkedMaterialExtendedDescription;

        set
        {
            if (string.Equals(_linkedMaterialExtendedDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _linkedMaterialExtendedDescription = value;
            NotifyOfPropertyChange(nameof(LinkedMaterialExtendedDescription));
        }
    }

    public string LinkedMaterialSite
    {
        get => _linkedMaterialSite;

        set
        {
            if (string.Equals(_linkedMaterialSite, value, StringComparison.Ordinal))
            {
                return;
            }

            _linkedMaterialSite = value;
            NotifyOfPropertyChange(nameof(LinkedMaterialSite));
        }
    }

    public int? LinkedMaterialVersion
    {
        get => _linkedMaterialVersion;

        set
        {
            if (_linkedMaterialVersion == value)
            {
                return;
            }

            _linkedMaterialVersion = value;
            NotifyOfPropertyChange(nameof(LinkedMaterialVersion));
        }
    }

    /// <summary>
    /// No constructor sets Use, so every new row starts with it false.
    /// </summary>
    public bool Use
    {
        get => _use;

        set
        {
            if (_use == value)
            {
                return;
            }

            _use = value;
            NotifyOfPropertyChange(nameof(Use));
        }
    }

    /// <summary>
    /// Nullable doubles compare equal only when both are null or both hold the same number. So a
    /// change from null to 0 notifies, and assigning NaN always notifies, because NaN never equals
    /// itself. The same holds for the other double? setters.
    /// </summary>
    public double? VisualMinimum
    {
        get => _visualMinimum;

        set
        {
            if (_visualMinimum == value)
            {
                return;
            }

            _visualMinimum = value;
            NotifyOfPropertyChange(nameof(VisualMinimum));
        }
    }

    public double? VisualMaximum
    {
        get => _visualMaximum;

        set
        {
            if (_visualMaximum == value)
            {
                return;
            }

            _visualMaximum = value;
            NotifyOfPropertyChange(nameof(VisualMaximum));
        }
    }

    public double? VisualMinimumQuantity
    {
        get => _visualMinimumQuantity;

        set
        {
            if (_visualMinimumQuantity == value)
            {
                return;
            }

            _visualMinimumQuantity = value;
            NotifyOfPropertyChange(nameof(VisualMinimumQuantity));
        }
    }

    public double? VisualMaximumQuantity
    {
        get => _visualMaximumQuantity;

        set
        {
            if (_visualMaximumQuantity == value)
            {
                return;
            }

            _visualMaximumQuantity = value;
            NotifyOfPropertyChange(nameof(VisualMaximumQuantity));
        }
    }

    public double? VisualMinimumBatch
    {
        get => _visualMinimumBatch;

        set
        {
            if (_visualMinimumBatch == value)
            {
                return;
            }

            _visualMinimumBatch = value;
            NotifyOfPropertyChange(nameof(VisualMinimumBatch));
        }
    }

    public double? VisualMaximumBatch
    {
        get => _visualMaximumBatch;

        set
        {
            if (_visualMaximumBatch == value)
            {
                return;
            }

            _visualMaximumBatch = value;
            NotifyOfPropertyChange(nameof(VisualMaximumBatch));
        }
    }

    /// <summary>
    /// Changing the name also announces ConstraintType, which is looked up from it on each read.
    /// </summary>
    public string ConstraintTypeName
    {
        get => _constraintTypeName;

        set
        {
            if (string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            _constraintTypeName = value;
            NotifyOfPropertyChange(nameof(ConstraintType));
            NotifyOfPropertyChange(nameof(ConstraintTypeName));
        }
    }

    /// <summary>
    /// The production-order constructor leaves ConstraintTypeName unset, so this lookup receives
    /// null for such rows.
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaMaterialConstraintType ConstraintType => BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);

    public double? VisualAmountPercentage
    {
        get => _visualAmountPercentage;

        set
        {
            if (_visualAmountPercentage == value)
            {
                return;
            }

            _visualAmountPercentage = value;
            NotifyOfPropertyChange(nameof(VisualAmountPercentage));
        }
    }

    /// <summary>
    /// The allocation feeds Allocated, InComposition and Rejected, so all three are announced.
    /// Available does not depend on it and is not announced.
    /// </summary>
    public double? AllocatedQuantity
    {
        get => _allocatedQuantity;

        set
        {
            if (_allocatedQuantity == value)
            {
                return;
            }

            _allocatedQuantity = value;
            NotifyOfPropertyChange(nameof(Allocated));
            NotifyOfPropertyChange(nameof(InComposition));
            NotifyOfPropertyChange(nameof(Rejected));
            NotifyOfPropertyChange(nameof(AllocatedQuantity));
        }
    }

    /// <summary>
    /// For lot rows built from raw data this is the allocated amount spread over the helper's batch
    /// count; otherwise it is copied or passed in.
    /// </summary>
    public double? QuantityPerBatch
    {
        get => _quantityPerBatch;

        set
        {
            if (_quantityPerBatch == value)
            {
                return;
            }

            _quantityPerBatch = value;
            NotifyOfPropertyChange(nameof(QuantityPerBatch));
        }
    }

    /// <summary>
    /// No constructor sets this, so it stays null until assigned.
    /// </summary>
    public double? DisplaySequence
    {
        get => _displaySequence;

        set
        {
            if (_displaySequence == value)
            {
                return;
            }

            _displaySequence = value;
            NotifyOfPropertyChange(nameof(DisplaySequence));
        }
    }

    public int? ParentProductionOrderId
    {
        get => _parentProductionOrderId;

        set
        {
            if (_parentProductionOrderId == value)
            {
                return;
            }

            _parentProductionOrderId = value;
            NotifyOfPropertyChange(nameof(ParentProductionOrderId));
        }
    }

    /// <summary>
    /// VisualAnalysis, VisualContributionAbsolute, VisualContributionPercentage and
    /// IsInfluencedByEnzyme are set by no constructor here and start as null or false.
    /// </summary>
    public double? VisualAnalysis
    {
        get => _visualAnalysis;

        set
        {
            if (_visualAnalysis == value)
            {
                return;
            }

            _visualAnalysis = value;
            NotifyOfPropertyChange(nameof(VisualAnalysis));
        }
    }

    public double? VisualContributionAbsolute
    {
        get => _visualContributionAbsolute;

        set
        {
            if (_visualContributionAbsolute == value)
            {
                return;
            }

            _visualContributionAbsolute = value;
            NotifyOfPropertyChange(nameof(VisualContributionAbsolute));
        }
    }

    public double? VisualContributionPercentage
    {
        get => _visualContributionPercentage;

        set
        {
            if (_visualContributionPercentage == value)
            {
                return;
            }

            _visualContributionPercentage = value;
            NotifyOfPropertyChange(nameof(VisualContributionPercentage));
        }
    }

    public bool IsInfluencedByEnzyme
    {
        get => _isInfluencedByEnzyme;

        set
        {
            if (_isInfluencedByEnzyme == value)
            {
                return;
            }

            _isInfluencedByEnzyme = value;
            NotifyOfPropertyChange(nameof(IsInfluencedByEnzyme));
        }
    }

    /// <summary>
    /// Unlike the other quantities this is not nullable, so a row without stock data holds 0 and
    /// Available falls back to AlwaysShow.
    /// </summary>
    public double AvailableQuantity
    {
        get => _availableQuantity;

        set
        {
            if (_availableQuantity == value)
            {
                return;
            }

            _availableQuantity = value;
            NotifyOfPropertyChange(nameof(Available));
            NotifyOfPropertyChange(nameof(AvailableQuantity));
        }
    }

    /// <summary>
    /// A lifted comparison with null is false, so null and 0 both give false, while 0.5 gives true.
    /// </summary>
    [JsonIgnore]
    public bool Allocated => AllocatedQuantity > 0;

    /// <summary>
    /// AlwaysShow takes part in Available, InComposition and Rejected, so all three are announced
    /// with it.
    /// </summary>
    public bool AlwaysShow
    {
        get => _alwaysShow;

        set
        {
            if (_alwaysShow == value)
            {
                return;
            }

            _alwaysShow = value;
            NotifyOfPropertyChange(nameof(Available));
            NotifyOfPropertyChange(nameof(InComposition));
            NotifyOfPropertyChange(nameof(Rejected));
            NotifyOfPropertyChange(nameof(AlwaysShow));
        }
    }

    /// <summary>
    /// For example, AvailableQuantity 0 with AlwaysShow false gives false, and the same quantity
    /// with AlwaysShow true gives true.
    /// </summary>
    [JsonIgnore]
    public bool Available => AvailableQuantity > 0 || AlwaysShow;

    /// <summary>
    /// With AlwaysShow false, exactly one of InComposition and Rejected is true, according to
    /// Allocated. With AlwaysShow true, both are true.
    /// </summary>
    [JsonIgnore]
    public bool InComposition => Allocated || AlwaysShow;

    [JsonIgnore]
    public bool Rejected => !Allocated || AlwaysShow;

    /// <summary>
    /// The row-level error text is not serialized and is normally filled through SetEntityError.
    /// </summary>
    [JsonIgnore]
    public string Error
    {
        get => _error;

        set
        {
            if (string.Equals(_error, value, StringComparison.Ordinal))
            {
                return;
            }

            _error = value;
            NotifyOfPropertyChange(nameof(Error));
        }
    }

    /// <summary>
    /// Reports no message for any column, so only Error carries text for this row.
    /// </summary>
    [JsonIgnore]
    public string this[string columnName] => null;

    /// <summary>
    /// Stores the token's translated text. A null token throws when its value is read.
    /// </summary>
    public void SetEntityError(NorrorelTranslateToken message)
    {
        Error = message.TokenTranslatedValue;
    }

    /// <summary>
    /// The static Equals handles null on either side, so clearing a colour to null still notifies.
    /// The colours are display state only and are not serialized.
    /// </summary>
    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => _rowColor;

        set
        {
            if (Equals(_rowColor, value))
            {
                return;
            }

            _rowColor = value;
            NotifyOfPropertyChange(nameof(RowColor));
        }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => _alternateRowColor;

        set
        {
            if (Equals(_alternateRowColor, value))
            {
                return;
            }

            _alternateRowColor = value;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
        }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// For example, code "A1" with description "Wheat" gives "A1 - Wheat", and a null part renders
    /// as empty text.
    /// </summary>
    public override string ToString()
        => $"{Code} - {DescriptionText}";

    /// <summary>
    /// Tree links are matched by string. A production-order row keys itself by
    /// GetTypedId().ToString(), and a lot row's parent key is the string of the parent typed id it
    /// was given, so the two meet when that is the same typed id.
    /// </summary>
    public string HierarchicalKey
    {
        get => _hierarchicalKey;

        set
        {
            if (string.Equals(_hierarchicalKey, value, StringComparison.Ordinal))
            {
                return;
            }

            _hierarchicalKey = value;
            NotifyOfPropertyChange(nameof(HierarchicalKey));
        }
    }

    /// <summary>
    /// Null marks a root row. It is set only when a parent production order was passed to a
    /// constructor.
    /// </summary>
    public string ParentHierarchicalKey
    {
        get => _parentHierarchicalKey;

        set
        {
            if (string.Equals(_parentHierarchicalKey, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentHierarchicalKey = value;
            NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
        }
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Backing fields for the notifying properties; each is written only through its property
    /// setter after construction.
    /// </summary>
    private int _id;
    private string _materialTypeName;
    private string _code;
    private string _descriptionText;
    private string _extendedDescriptionText;
    private string _descriptionTextOrNoDescription;
    private string _siteDescription;
    private NorrorelTypedId _linkedMaterialTypedId;
    private string _linkedMaterialCode;
    private string _linkedMaterialDescription;
    private string _linkedMaterialExtendedDescription;
    private string _linkedMaterialSite;
    private int? _linkedMaterialVersion;
    private bool _use;
    private double? _visualMinimum;
    private double? _visualMaximum;
    private double? _visualMinimumQuantity;
    private double? _visualMaximumQuantity;
    private double? _visualMinimumBatch;
    private double? _visualMaximumBatch;
    private string _constraintTypeName;
    private double? _visualAmountPercentage;
    private double? _allocatedQuantity;
    private double? _quantityPerBatch;
    private double? _displaySequence;
    private int? _parentProductionOrderId;
    private double? _visualAnalysis;
    private double? _visualContributionAbsolute;
    private double? _visualContributionPercentage;
    private bool _isInfluencedByEnzyme;
    /// <summary>
    /// Defaults to 0, which a row built from a production order keeps because that constructor
    /// never sets it.
    /// </summary>
    private double _availableQuantity;
    private bool _alwaysShow;
    private string _error;
    private NorrorelColor _rowColor;
    private NorrorelColor _alternateRowColor;
    /// <summary>
    /// Both key fields are written by the constructors; a deserialized row gets them from the JSON,
    /// since they are not marked JsonIgnore.
    /// </summary>
    private string _hierarchicalKey;
    private string _parentHierarchicalKey;

    #endregion
}
