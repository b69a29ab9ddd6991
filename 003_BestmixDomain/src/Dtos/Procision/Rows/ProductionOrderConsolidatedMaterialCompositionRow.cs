/*
 * Holds one material row of a production order's consolidated composition: identity, display
 * texts, constraint limits, composition percentages, quantities, error text and row colors. The
 * material constructor creates the row, and the chained setters SetNumberOfBatches,
 * SetConsolidatedMaterialConstraint and SetProductCompositionValues fill it in, each returning the
 * same row. Every property setter returns early on an equal value. Otherwise it raises change
 * notifications for itself and for the JSON-ignored properties computed from it, so bound views
 * refresh flags such as Available, InComposition and Rejected. Id and MaterialTypeName together
 * form the identity that MaterialTypedId and DomainKey are built from.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderConsolidatedMaterialCompositionRow : OverwritableObjectWithListObjects, IHasVisualMinMaxBatchQuantity, INorrorelErrorInfo, IHasCustomRowColor
    {
        #region ctor

        /// <summary>
        /// Used for JSON deserialization; every field stays at its default until the serializer
        /// assigns the public properties through their setters.
        /// </summary>
        [JsonConstructor]
        public ProductionOrderConsolidatedMaterialCompositionRow()
        {
        }

        /// <summary>
        /// The material must not be null, since its members are read directly; isApprovedPO is
        /// stored as IsReadonly, which also drives IsReadOnlyQuantity.
        /// </summary>
        public ProductionOrderConsolidatedMaterialCompositionRow(IMaterial material, bool isApprovedPO)
        {
            Id = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            SetMaterial(material);
            IsReadonly = isApprovedPO;
        }

        #endregion ctor

        #region properties

        private bool isReadonly;

        public bool IsReadonly
        {
            get => isReadonly;
            set
            {
                // The equality guard keeps bound views from receiving notifications when nothing
                // changed.
                if (isReadonly == value) { return; }

                isReadonly = value;
                // IsReadOnlyQuantity only forwards IsReadonly and has no setter of its own, so its
                // change has to be announced here.
                NotifyOfPropertyChange(nameof(IsReadOnlyQuantity));
                NotifyOfPropertyChange(nameof(IsReadonly));
            }
        }

        private int numberOfBatches;

        public int NumberOfBatches
        {
            get => numberOfBatches;
            set
            {
                if (numberOfBatches == value) { return; }

                numberOfBatches = value;
                // QuantityPerBatch divides by this count, so its binding must refresh whenever the
                // count changes.
                NotifyOfPropertyChange(nameof(QuantityPerBatch));
                NotifyOfPropertyChange(nameof(NumberOfBatches));
            }
        }

        /// <summary>
        /// Returns the row itself so that construction can chain this call with the other Set
        /// methods.
        /// </summary>
        public ProductionOrderConsolidatedMaterialCompositionRow SetNumberOfBatches(int numberOfBatches)
        {
            NumberOfBatches = numberOfBatches;
            return this;
        }

        private int id;

        /// <summary>
        /// The attribute arguments place Id first and MaterialTypeName second in the domain key.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => id;
            set
            {
                if (id == value) return;

                id = value;
                // MaterialTypedId and DomainKey are both computed from Id, so both must be
                // notified along with Id.
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string materialTypeName;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => materialTypeName;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so assigning
                // null to a null name raises nothing.
                if (string.Equals(materialTypeName, value)) return;

                materialTypeName = value;
                // MaterialType, MaterialTypedId and DomainKey all read MaterialTypeName, so each
                // one is notified.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Rebuilt from Id and MaterialTypeName on each read, with false passed as the third
        /// argument of CreateDomainKey.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(Id, MaterialTypeName, false);

        #endregion properties

        #region material

        /// <summary>
        /// Called only from the material constructor; it copies the texts once, so later changes to
        /// the material do not reach the row.
        /// </summary>
        private void SetMaterial(IMaterial material)
        {
            Code = material.Code;
            Description = material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText;
        }

        private string code;

        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value))
                {
                    return;
                }

                code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        private string description;

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value))
                {
                    return;
                }

                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        private string extendedDescription;

        public string ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                if (string.Equals(extendedDescription, value))
                {
                    return;
                }

                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        private bool hasExtraConstraint;

        public bool HasExtraConstraint
        {
            get => hasExtraConstraint;
            set
            {
                if (hasExtraConstraint == value) { return; }

                hasExtraConstraint = value;
                NotifyOfPropertyChange(nameof(HasExtraConstraint));
            }
        }

        /// <summary>
        /// Always returns NorrorelImage.None, so rows of this type never carry an image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image => NorrorelImage.None;

        #endregion material

        #region ConsolidatedMaterialConstraint

        /// <summary>
        /// A null constraint falls back to the AmountMain type name, Use false, and null lower and
        /// upper limits. Visual minimum and maximum are not assigned directly; the nullable values
        /// go to the helper together with this row.
        /// </summary>
        public ProductionOrderConsolidatedMaterialCompositionRow SetConsolidatedMaterialConstraint(ConsolidatedMaterialConstraint materialConstraint, ProductionOrderMaterialConstraintHelper materialConstraintHelper)
        {
            ConstraintTypeName = materialConstraint?.ConstraintTypeName ?? BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
            // Must run after ConstraintTypeName is set, because ConstraintType resolves from that
            // name. The translated text is a snapshot that later name changes do not update.
            ConstraintTypeText = ConstraintType.TranslateToken.TokenTranslatedValue;
            Use = materialConstraint?.Use ?? false;
            materialConstraintHelper.SetVisualMinimum(materialConstraint?.VisualMinimum, this);
            materialConstraintHelper.SetVisualMaximum(materialConstraint?.VisualMaximum, this);
            VisualLowerLimit = materialConstraint?.VisualLowerLimit;
            VisualUpperLimit = materialConstraint?.VisualUpperLimit;
            return this;
        }

        private string constraintTypeName;

        public string ConstraintTypeName
        {
            get => constraintTypeName;
            set
            {
                if (string.Equals(constraintTypeName, value)) { return; }

                constraintTypeName = value;
                // Only ConstraintType is refreshed here; ConstraintTypeText keeps its earlier
                // value until it is assigned again.
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType ConstraintType => BestmixFormulaConsolidatedMaterialConstraintType.GetByName(ConstraintTypeName);

        private string constraintTypeText;

        public string ConstraintTypeText
        {
            get => constraintTypeText;
            set
            {
                if (string.Equals(constraintTypeText, value)) { return; }

                constraintTypeText = value;
                NotifyOfPropertyChange(nameof(ConstraintTypeText));
            }
        }

        /// <summary>
        /// Proxy for visual limit (IsReadonly)
        /// </summary>
        public bool IsReadOnlyQuantity => IsReadonly;

        private bool use;

        public bool Use
        {
            get => use;
            set
            {
                if (use == value) { return; }

                use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        private double? visualMinimum;

        public double? VisualMinimum
        {
            get => visualMinimum;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a number as
                // different; the other nullable limits use the same guard.
                if (Nullable.Equals(visualMinimum, value)) { return; }

                visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        private double? visualMaximum;

        public double? VisualMaximum
        {
            get => visualMaximum;
            set
            {
                if (Nullable.Equals(visualMaximum, value)) { return; }

                visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        private double? visualMinimumQuantity;

        public double? VisualMinimumQuantity
        {
            get => visualMinimumQuantity;
            set
            {
                if (Nullable.Equals(visualMinimumQuantity, value)) { return; }

                visualMinimumQuantity = value;
                NotifyOfPropertyChange(nameof(VisualMinimumQuantity));
            }
        }

        private double? visualMaximumQuantity;

        public double? VisualMaximumQuantity
        {
            get => visualMaximumQuantity;
            set
            {
                if (Nullable.Equals(visualMaximumQuantity, value)) { return; }

                visualMaximumQuantity = value;
                NotifyOfPropertyChange(nameof(VisualMaximumQuantity));
            }
        }

        private double? visualMinimumBatch;

        public double? VisualMinimumBatch
        {
            get => visualMinimumBatch;
            set
            {
                if (Nullable.Equals(visualMinimumBatch, value)) { return; }

                visualMinimumBatch = value;
                NotifyOfPropertyChange(nameof(VisualMinimumBatch));
            }
        }

        private double? visualMaximumBatch;

        public double? VisualMaximumBatch
        {
            get => visualMaximumBatch;
            set
            {
                if (Nullable.Equals(visualMaximumBatch, value)) { return; }

                visualMaximumBatch = value;
                NotifyOfPropertyChange(nameof(VisualMaximumBatch));
            }
        }

        private double? visualLowerLimit;

        public double? VisualLowerLimit
        {
            get => visualLowerLimit;
            set
            {
                if (Nullable.Equals(visualLowerLimit, value)) { return; }

                visualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }

        private double? visualUpperLimit;

        public double? VisualUpperLimit
        {
            get => visualUpperLimit;
            set
            {
                if (Nullable.Equals(visualUpperLimit, value)) { return; }

                visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        #endregion ConsolidatedMaterialConstraint

        #region ProductCompositionValue

        /// <summary>
        /// Sets only the product-level values and AlwaysShow; the production order percentage and
        /// amount are assigned separately through their properties.
        /// </summary>
        public ProductionOrderConsolidatedMaterialCompositionRow SetProductCompositionValues(double? productVisualAmountPercentage, double? productVisualAmountOnType, bool alwaysShow)
        {
            ProductVisualAmountPercentage = productVisualAmountPercentage;
            ProductVisualAmountOnType = productVisualAmountOnType;
            AlwaysShow = alwaysShow;

            return this;
        }

        private double? productVisualAmountPercentage;

        public double? ProductVisualAmountPercentage
        {
            get => productVisualAmountPercentage;
            set
            {
                if (Nullable.Equals(productVisualAmountPercentage, value)) { return; }

                productVisualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(ProductVisualAmountPercentage));
            }
        }

        private double? productVisualAmountOnType;

        public double? ProductVisualAmountOnType
        {
            get => productVisualAmountOnType;
            set
            {
                if (Nullable.Equals(productVisualAmountOnType, value)) { return; }

                productVisualAmountOnType = value;
                NotifyOfPropertyChange(nameof(ProductVisualAmountOnType));
            }
        }

        private double? productionOrderVisualAmountPercentage;

        public double? ProductionOrderVisualAmountPercentage
        {
            get => productionOrderVisualAmountPercentage;
            set
            {
                if (Nullable.Equals(productionOrderVisualAmountPercentage, value)) { return; }

                productionOrderVisualAmountPercentage = value;
                // HasCompositionValue, InComposition and Rejected are all derived from this
                // percentage.
                NotifyOfPropertyChange(nameof(HasCompositionValue));
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(ProductionOrderVisualAmountPercentage));
            }
        }

        private double? productionOrderVisualAmountOnType;

        public double? ProductionOrderVisualAmountOnType
        {
            get => productionOrderVisualAmountOnType;
            set
            {
                if (Nullable.Equals(productionOrderVisualAmountOnType, value)) { return; }

                productionOrderVisualAmountOnType = value;
                NotifyOfPropertyChange(nameof(ProductionOrderVisualAmountOnType));
            }
        }

        private bool alwaysShow;

        public bool AlwaysShow
        {
            get => alwaysShow;
            set
            {
                if (alwaysShow == value) { return; }

                alwaysShow = value;
                // AlwaysShow feeds Available, InComposition and Rejected, so all three must
                // refresh along with it.
                NotifyOfPropertyChange(nameof(Available));
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(AlwaysShow));
            }
        }

        [JsonIgnore]
        public bool Available => AvailableQuantity > 0 || AlwaysShow;

        [JsonIgnore]
        public bool HasCompositionValue => ProductionOrderVisualAmountPercentage != null && ProductionOrderVisualAmountPercentage > 0;

        [JsonIgnore]
        public bool InComposition => HasCompositionValue || AlwaysShow;

        [JsonIgnore]
        public bool Rejected => !HasCompositionValue || AlwaysShow;
        #endregion ProductCompositionValue

        #region Quantity (Quantity, RemainingQuantity, QuantityPerBatch)

        private double? allocatedQuantity;

        /// <summary>
        ///     Quantity
        /// </summary>
        public double? AllocatedQuantity
        {
            get => allocatedQuantity;
            set
            {
                if (Nullable.Equals(allocatedQuantity, value)) { return; }

                allocatedQuantity = value;

                // QuantityPerBatch is computed from this value, so it is notified with it.
                NotifyOfPropertyChange(nameof(QuantityPerBatch));
                NotifyOfPropertyChange(nameof(AllocatedQuantity));
            }
        }

        private double availableQuantity;

        /// <summary>
        ///     RemainingQuantity
        /// </summary>
        public double AvailableQuantity
        {
            get => availableQuantity;
            set
            {
                // Exact double comparison, so any tiny difference counts as a change and raises
                // notifications.
                if (availableQuantity == value) { return; }

                availableQuantity = value;
                // Available tests AvailableQuantity > 0, so it must refresh whenever the quantity
                // changes.
                NotifyOfPropertyChange(nameof(Available));
                NotifyOfPropertyChange(nameof(AvailableQuantity));
            }
        }

        [JsonIgnore]
        public double? QuantityPerBatch
        {
            get
            {
                var quantity = AllocatedQuantity;
                var numberOfBatches = NumberOfBatches;
                // Lifted double division: a null quantity yields null, and no exception is thrown
                // for zero batches. For example, 120 / 4 = 30, 120 / 0 = positive infinity, and 0
                // / 0 = NaN.
                return quantity / numberOfBatches;
            }
        }

        #endregion Quantity (Quantity, RemainingQuantity, QuantityPerBatch)

        #region Error

        private string error;

        [JsonIgnore]
        public string Error
        {
            get => error;
            set
            {
                if (string.Equals(error, value))
                {
                    return;
                }

                error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        [JsonIgnore]
        public string this[string columnName] => null;

        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the token's translated text at the time of the call; a null token throws
            // before Error is touched.
            Error = message.TokenTranslatedValue;
        }

        #endregion Error

        #region RowColor

        private string rowColorName;

        public string RowColorName
        {
            get => rowColorName;
            set
            {
                if (string.Equals(rowColorName, value))
                {
                    return;
                }

                rowColorName = value;
                // RowColor is resolved from this name, so it refreshes along with it.
                NotifyOfPropertyChange(nameof(RowColor));
                NotifyOfPropertyChange(nameof(RowColorName));
            }
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            // Resolved by name on each read; the color object itself is never stored or
            // serialized.
            get => NorrorelColor.GetByName(RowColorName);
            set
            {
                // Compares the currently resolved color with the new one, and a null value stores
                // a null name.
                if (Equals(RowColor, value))
                {
                    return;
                }

                // Only the color's name is kept, which is how RowColor survives JSON serialization
                // even though it is ignored.
                RowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        #endregion RowColor

        #region AlternateRowColor

        private string alternateRowColorName;

        public string AlternateRowColorName
        {
            get => alternateRowColorName;
            set
            {
                if (string.Equals(alternateRowColorName, value))
                {
                    return;
                }

                alternateRowColorName = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
                NotifyOfPropertyChange(nameof(AlternateRowColorName));
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            // Resolved from AlternateRowColorName on each read, the same way as RowColor.
            get => NorrorelColor.GetByName(AlternateRowColorName);
            set
            {
                if (Equals(AlternateRowColor, value))
                {
                    return;
                }

                // As with RowColor, only the name is stored; a null color clears it.
                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        #endregion AlternateRowColor

        /// <summary>
        /// Produces the MaterialTypedId text, then " - ", then Code; a null Code leaves nothing
        /// after the separator.
        /// </summary>
        public override string ToString() => $"{MaterialTypedId} - {Code}";
    }
}
