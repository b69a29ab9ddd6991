/*
 * Holds one material line of a consolidated material overview for a main production order, keyed
 * by material id and type name plus main production order id and type name. A caller builds a row
 * with the constructor and then fills it through the chained Set methods (SetProductionOrder,
 * SetMaterialConstraint, SetAmounts, SetNumberOfBatches), each of which returns the same instance.
 * Every property setter returns early when the value is unchanged and otherwise raises a change
 * notification, including one for each computed property that reads the changed field. Computed
 * lookups and typed ids are excluded from JSON, so only the raw names and ids are serialized and
 * the derived values are rebuilt on each read.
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


namespace Bestmix.Domain.Dtos.Procision.Rows
{
    /// <summary>
    /// The string indexer returns null for every column name, so per-column messages never appear,
    /// and the row-level message is held in Error and filled through SetEntityError.
    /// </summary>
    public class ProductionOrderProjectConsolidatedMaterialsDetailRow : OverwritableObjectWithListObjects, INorrorelErrorInfo, IHasCustomRowColor, IHasVisualMinMaxBatchQuantity
    {
        #region constructor
        /// <summary>
        /// Deserialization uses this parameterless constructor and then assigns the JSON values
        /// through the property setters, so change notifications fire as each property is read in.
        /// </summary>
        [JsonConstructor]
        public ProductionOrderProjectConsolidatedMaterialsDetailRow()
        {
        }

        /// <summary>
        /// Splits the typed id into its id and domain type name, which are two of the key fields;
        /// passing true for isApproved makes the row read-only from the start.
        /// </summary>
        public ProductionOrderProjectConsolidatedMaterialsDetailRow(NorrorelTypedId mainProductionOrderTypedId,bool isApproved)
        {
            MainProductionOrderId = mainProductionOrderTypedId.Id;
            ProductionOrderTypeName = mainProductionOrderTypedId.DomainTypeName;
            IsReadOnly = isApproved;
        }
        #endregion

        #region properties

        private bool isReadOnly;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                // Returning early on an equal value keeps bound views from receiving notifications
                // when nothing changed.
                if (isReadOnly == value)
                    return;

                isReadOnly = value;
                NotifyOfPropertyChange(() => IsReadOnly);
            }
        }

        private int materialId;
        /// <summary>
        /// Marked as the first of four key fields; the material type name and the main production
        /// order id and type name are the other three, ordered 2 to 4.
        /// </summary>
        [DomainKeyField(1)]
        public int MaterialId
        {
            get { return materialId; }
            set
            {
                if (materialId == value)
                    return;

                materialId = value;
                // MaterialTypedId is built from MaterialId on each read, so its notification has
                // to be raised here as well.
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => MaterialId);
            }
        }

        private string materialTypeName;
        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set
            {
                // The static string.Equals compares ordinally and accepts null on either side, so
                // setting null over null returns early as an equal value.
                if (string.Equals(materialTypeName, value))
                    return;

                materialTypeName = value;
                // MaterialType and MaterialTypedId both read the type name, so both are refreshed
                // before the name's own notification.
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }

        private string constraintTypeName;

        public string ConstraintTypeName
        {
            get { return constraintTypeName; }
            set
            {
                if (string.Equals(constraintTypeName, value))
                    return;

                constraintTypeName = value;
                // ConstraintType is looked up from this name on each read, so it is notified
                // whenever the name changes.
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }

        private string constraintTypeText;
        public string ConstraintTypeText
        {
            get { return constraintTypeText; }
            set
            {
                if (string.Equals(constraintTypeText, value))
                    return;

                constraintTypeText = value;
                NotifyOfPropertyChange(() => ConstraintTypeText);
            }
        }

        /// <summary>
        /// Looked up by name on every access and kept out of JSON, so only ConstraintTypeName is
        /// stored.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType ConstraintType => BestmixFormulaConsolidatedMaterialConstraintType.GetByName(ConstraintTypeName);

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            // A new typed id is created from the current type name and id on each read, so it
            // always reflects both key fields.
            get { return NorrorelTypedId.Create(MaterialTypeName, MaterialId);}
        }

        private int mainProductionOrderId;
        [DomainKeyField(3)]
        public int MainProductionOrderId
        {
            get { return mainProductionOrderId; }
            set
            {
                if (mainProductionOrderId == value)
                    return;

                mainProductionOrderId = value;
                // MainProductionOrderTypedId is computed from this id, so its notification is
                // raised alongside.
                NotifyOfPropertyChange(() => MainProductionOrderTypedId);
                NotifyOfPropertyChange(() => MainProductionOrderId);
            }
        }

        private string productionOrderTypeName;
        [DomainKeyField(4)]
        public string ProductionOrderTypeName
        {
            get { return productionOrderTypeName; }
            set
            {
                if (string.Equals(productionOrderTypeName, value))
                    return;

                productionOrderTypeName = value;
                // Both the domain type lookup and the typed id read this name, so both are
                // notified.
                NotifyOfPropertyChange(() => ProductionOrderType);
                NotifyOfPropertyChange(() => MainProductionOrderTypedId);
                NotifyOfPropertyChange(() => ProductionOrderTypeName);
            }
        }

        [JsonIgnore]
        public NorrorelDomainType ProductionOrderType => NorrorelDomainType.GetByName(ProductionOrderTypeName);

        [JsonIgnore]
        public NorrorelTypedId MainProductionOrderTypedId
        {
            get { return NorrorelTypedId.Create(ProductionOrderTypeName, MainProductionOrderId); }
        }

        /// <summary>
        /// Copies the order's code, description and extended description text for display and
        /// returns this row for chaining; the order argument is dereferenced directly, so it must
        /// not be null.
        /// </summary>
        public ProductionOrderProjectConsolidatedMaterialsDetailRow SetProductionOrder(ProductionOrder mainProductionOrder)
        {
            Code = mainProductionOrder.Code;
            Description = mainProductionOrder.DescriptionText;
            ExtendedDescription = mainProductionOrder.ExtendedDescriptionText;

            return this;
        }

        private string code;
        public string Code
        {
            get { return code; }
            set
            {
                if (string.Equals(code, value))
                    return;

                code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value))
                    return;

                description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        private string extendedDescription;
        public string ExtendedDescription
        {
            get { return extendedDescription; }
            set
            {
                if (string.Equals(extendedDescription, value))
                    return;

                extendedDescription = value;
                NotifyOfPropertyChange(() => ExtendedDescription);
            }
        }

        /// <summary>
        /// Fills the material key, constraint type, use flag and visual limits from the
        /// consolidated constraint; the constraint type name must be assigned before the text,
        /// because ConstraintTypeText is read through ConstraintType, which looks up the name just
        /// stored.
        /// </summary>
        public ProductionOrderProjectConsolidatedMaterialsDetailRow SetMaterialConstraint(ConsolidatedMaterialConstraint materialConstraint,ProductionOrderMaterialConstraintHelper materialConstraintHelper)
        {
            MaterialId = materialConstraint.Id;
            MaterialTypeName = materialConstraint.MaterialTypeName;
            // A constraint without a type name falls back to AmountMain, so the ConstraintType
            // lookup on the next line always receives a name.
            ConstraintTypeName = materialConstraint.ConstraintTypeName ?? BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
            ConstraintTypeText = ConstraintType.TranslateToken.TokenTranslatedValue;
            Use = materialConstraint.Use;
            // The helper receives the constraint's visual minimum and maximum together with this
            // row and applies them to it.
            materialConstraintHelper.SetVisualMinimum(materialConstraint?.VisualMinimum, this);
            materialConstraintHelper.SetVisualMaximum(materialConstraint?.VisualMaximum, this);
            VisualLowerLimit = materialConstraint.VisualLowerLimit;
            VisualUpperLimit = materialConstraint.VisualUpperLimit;

            return this;
        }

        /// <summary>
        /// The visual available and allocated arguments are stored as AvailableQuantity and
        /// AllocatedQuantity; setting AllocatedQuantity also refreshes QuantityPerBatch.
        /// </summary>
        public ProductionOrderProjectConsolidatedMaterialsDetailRow SetAmounts(double? visualAmountPercentageMain,double? visualAmountOnType,double? visualAvailableQuantity, double? visualAllocatedQuantity)
        {
           

            VisualAmountPercentageMain = visualAmountPercentageMain;
            VisualAmountOnType = visualAmountOnType;
            AvailableQuantity = visualAvailableQuantity;
            AllocatedQuantity = visualAllocatedQuantity;

            return this;
        } 

        /// <summary>
        /// Changing the batch count refreshes QuantityPerBatch, which divides the allocated
        /// quantity by this value.
        /// </summary>
        public ProductionOrderProjectConsolidatedMaterialsDetailRow SetNumberOfBatches(int numberOfBatches)
        {
            NumberOfBatches = numberOfBatches;

            return this;
        }

        private double? visualAmountPercentageMain;
        public double? VisualAmountPercentageMain
        {
            get { return visualAmountPercentageMain; }
            set
            {
                if (Nullable.Equals(visualAmountPercentageMain, value))
                    return;

                visualAmountPercentageMain = value;
                NotifyOfPropertyChange(() => VisualAmountPercentageMain);
            }
        }

        private double? visualAmountOnType;
        public double? VisualAmountOnType
        {
            get { return visualAmountOnType; }
            set
            {
                if (Nullable.Equals(visualAmountOnType, value))
                    return;

                visualAmountOnType = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
            }
        }

        private double? availableQuantity;
        public double? AvailableQuantity
        {
            get { return availableQuantity; }
            set
            {
                if (Nullable.Equals(availableQuantity, value))
                    return;

                availableQuantity = value;
                NotifyOfPropertyChange(() => AvailableQuantity);
            }
        }

        private double? allocatedQuantity;
        public double? AllocatedQuantity
        {
            get { return allocatedQuantity; }
            set
            {
                if (Nullable.Equals(allocatedQuantity, value))
                    return;

                allocatedQuantity = value;
                // QuantityPerBatch is derived from this value, so it is notified before the
                // property's own change.
                NotifyOfPropertyChange(() => QuantityPerBatch);
                NotifyOfPropertyChange(() => AllocatedQuantity);
            }
        }

        [JsonIgnore]
        public double? QuantityPerBatch
        {
            get
            {
                // No allocation yields no per-batch quantity, whatever the batch count is.
                if (AllocatedQuantity == null)
                    return null;
                
                // The nullable double is divided by the int batch count in floating point, so 120
                // allocated over 4 batches gives 30; with 0 batches the result is infinity, or NaN
                // when the allocation is also 0, and no exception is thrown.
                return AllocatedQuantity / NumberOfBatches;
            }
        }

        private int numberOfBatches;
        public int NumberOfBatches
        {
            get { return numberOfBatches; }
            set
            {
                if (numberOfBatches == value)
                    return;

                numberOfBatches = value;
                // QuantityPerBatch reads NumberOfBatches, so it is refreshed whenever the count
                // changes.
                NotifyOfPropertyChange(() => QuantityPerBatch);
                NotifyOfPropertyChange(() => NumberOfBatches);
            }
        }

        private bool use;
        public bool Use
        {
            get { return use; }
            set
            {
                if (use == value)
                    return;

                use = value;
                NotifyOfPropertyChange(() => Use);
            }
        }

        /// <summary>
        /// Assigned through the material constraint helper in SetMaterialConstraint rather than
        /// directly by the row itself.
        /// </summary>
        private double? visualMinimum;
        public double? VisualMinimum
        {
            get { return visualMinimum; }
            set
            {
                if (Nullable.Equals(visualMinimum, value))
                    return;

                visualMinimum = value;
                NotifyOfPropertyChange(() => VisualMinimum);
            }
        }

        private double? visualMaximum;
        public double? VisualMaximum
        {
            get { return visualMaximum; }
            set
            {
                if (Nullable.Equals(visualMaximum, value))
                    return;

                visualMaximum = value;
                NotifyOfPropertyChange(() => VisualMaximum);
            }
        }

        private double? visualMinimumQuantity;
        public double? VisualMinimumQuantity
        {
            get { return visualMinimumQuantity; }
            set
            {
                if (Nullable.Equals(visualMinimumQuantity, value))
                    return;

                visualMinimumQuantity = value;
                NotifyOfPropertyChange(() => VisualMinimumQuantity);
            }
        }

        private double? visualMaximumQuantity;
        public double? VisualMaximumQuantity
        {
            get { return visualMaximumQuantity; }
            set
            {
                if (Nullable.Equals(visualMaximumQuantity, value))
                    return;

                visualMaximumQuantity = value;
                NotifyOfPropertyChange(() => VisualMaximumQuantity);
            }
        }

        private double? visualMinimumBatch;
        public double? VisualMinimumBatch
        {
            get { return visualMinimumBatch; }
            set
            {
                if (Nullable.Equals(visualMinimumBatch, value))
                    return;

                visualMinimumBatch = value;
                NotifyOfPropertyChange(() => VisualMinimumBatch);
            }
        }

        private double? visualMaximumBatch;
        public double? VisualMaximumBatch
        {
            get { return visualMaximumBatch; }
            set
            {
                if (Nullable.Equals(visualMaximumBatch, value))
                    return;

                visualMaximumBatch = value;
                NotifyOfPropertyChange(() => VisualMaximumBatch);
            }
        }

        private double? visualLowerLimit;
        public double? VisualLowerLimit
        {
            get { return visualLowerLimit; }
            set
            {
                if (Nullable.Equals(visualLowerLimit, value))
                    return;

                visualLowerLimit = value;
                NotifyOfPropertyChange(() => VisualLowerLimit);
            }
        }

        private double? visualUpperLimit;
        public double? VisualUpperLimit
        {
            get { return visualUpperLimit; }
            set
            {
                if (Nullable.Equals(visualUpperLimit, value))
                    return;

                visualUpperLimit = value;
                NotifyOfPropertyChange(() => VisualUpperLimit);
            }
        }

        /// <summary>
        /// Excluded from JSON, so a deserialized row starts with a null sequence until a caller
        /// assigns one.
        /// </summary>
        private double? displaySequence;
        [JsonIgnore]
        public double? DisplaySequence
        {
            get { return displaySequence; }
            set
            {
                if (Nullable.Equals(displaySequence, value))
                    return;

                displaySequence = value;
                NotifyOfPropertyChange(() => DisplaySequence);
            }
        }
        #endregion

        #region validation
        /// <summary>
        /// Excluded from JSON, so an error message does not survive serialization of the row.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get { return error; }
            set
            {
                if (string.Equals(error,value))
                    return;

                error = value;
                NotifyOfPropertyChange(()=>Error);
            }
        }

        private string error;
        [JsonIgnore]
        public string this[string columnName]
        {
            get
            {
                string msg = null;

                return msg;
            }
        }

        /// <summary>
        /// Stores the token's translated text; if the same text is set again, the Error setter's
        /// guard suppresses the notification.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        private NorrorelColor rowColor;
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return rowColor; }
            set
            {
                // The static object.Equals accepts null on either side and defers to the color
                // type's own equality, so an equal color raises no notification.
                if (Equals(rowColor,value))
                    return;

                rowColor = value;
                NotifyOfPropertyChange(() => RowColor);
            }
        }

        private NorrorelColor alternateRowColor;
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return alternateRowColor; }
            set
            {
                if (Equals(alternateRowColor,value))
                    return;

                alternateRowColor = value;
                NotifyOfPropertyChange(() => AlternateRowColor);
            }
        }
        #endregion

        /// <summary>
        /// Formats the row as code and description joined by a dash, so code A1 with description
        /// Wheat gives "A1 - Wheat"; a null part renders as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"{Code } - {Description }";
        }
    }

    /// <summary>
    ///     Collection of <see cref="ProductionOrderProjectConsolidatedMaterialsDetailRow" />
    /// </summary>
    public class ProductionOrderProjectConsolidatedMaterialsDetailRowCollection : NorrorelObservableCollection<ProductionOrderProjectConsolidatedMaterialsDetailRow>
    {
        #region constructor
        /// <summary>
        ///     Initializes a new instance of the <see cref="ProductionOrderProjectConsolidatedMaterialsDetailRowCollection" />
        ///     class.
        /// </summary>
        public ProductionOrderProjectConsolidatedMaterialsDetailRowCollection()
        {
        }


        /// <summary>
        ///     Initializes a new instance of the <see cref="ProductionOrderProjectConsolidatedMaterialsDetailRowCollection" />
        ///     class.
        /// </summary>
        /// <param name="items">The items.</param>
        public ProductionOrderProjectConsolidatedMaterialsDetailRowCollection(
            System.Collections.Generic.IEnumerable<ProductionOrderProjectConsolidatedMaterialsDetailRow> items)
        {

            // The parameterless base constructor runs first and the items are then added through
            // AddRange, unlike the other collection shown here, which passes its items to the base
            // constructor.
            AddRange(items);
        }
        #endregion
    }
}
