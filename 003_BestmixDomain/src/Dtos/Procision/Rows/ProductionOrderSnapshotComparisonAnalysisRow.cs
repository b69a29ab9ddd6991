/*
 * Holds one nutrient and value-type line of a production order snapshot comparison, with one value
 * per snapshot kept in a list. The key is the nutrient id plus the value type name, and SequenceId
 * is derived from the same pair through NutrientSequenceHelper, so changing either key property
 * notifies DomainKey and SequenceId. The constructor copies the nutrient's code and descriptions,
 * requires a value type, and keeps the given value list and unit as references. IsTopRow switches
 * DataType between text and numeric.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderSnapshotComparisonAnalysisRow : OverwritableObject, IProductionOrderSnapshotRow
    {
        private int nutrientId;
        private string nutrientValueTypeName;
        private string code;
        private string description;
        private string extendedDescription;
        private ListUnit unit;
        private bool isTopRow;
        private List<string> customColors;
        private List<ProductionOrderSnapshotValue> snapshotValues;
        private double? displaySequence;

        [JsonConstructor]
        public ProductionOrderSnapshotComparisonAnalysisRow() { }

        /// <summary>
        /// nutrient must not be null, because SetNutrient reads it directly. A null value type
        /// throws ArgumentNullException after the nutrient fields are already set but before the
        /// values and unit are stored.
        /// </summary>
        public ProductionOrderSnapshotComparisonAnalysisRow(ListNutrient nutrient, BestmixFormulaNutrientValueType nutrientValueType, List<ProductionOrderSnapshotValue> materialValues, ListUnit unit)
        {
            this.SetNutrient(nutrient);
            this.NutrientValueTypeName = nutrientValueType?.Name ?? throw new System.ArgumentNullException(nameof(nutrientValueType)); ;
            // The caller's list is stored as is, not copied, so later edits to that list show
            // through this row without any notification.
            this.SnapshotValues = materialValues;
            this.Unit = unit;
        }

        /// <summary>
        /// Recomputed on each read from the nutrient id and the value type parsed from its name.
        /// </summary>
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(this.NutrientId, this.NutrientValueType);

        /// <summary>
        /// The key joins the id then the name, the same order as the DomainKeyField(1) and
        /// DomainKeyField(2) attributes.
        /// </summary>
        public string DomainKey => CreateDomainKey(this.NutrientId, this.NutrientValueTypeName);

        [DomainKeyField(1)]
        [ProtectedField]
        [RequiredField]
        public int NutrientId
        {
            get => this.nutrientId;
            set
            {
                if (this.nutrientId == value)
                    return;

                this.nutrientId = value;
                // SequenceId and DomainKey both read the nutrient id, so they are notified before
                // the id itself.
                this.NotifyOfPropertyChange(nameof(this.SequenceId));
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.NutrientId));
            }
        }

        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(this.NutrientValueTypeName);
        
        [DomainKeyField(2)]
        [ProtectedField]
        public string NutrientValueTypeName
        {
            get => this.nutrientValueTypeName;
            set
            {
                if (string.Equals(this.nutrientValueTypeName, value))
                    return;

                this.nutrientValueTypeName = value;

                // The typed value type, the key and the sequence id all derive from this name, so
                // each is notified here.
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.NutrientValueType));
                this.NotifyOfPropertyChange(nameof(this.SequenceId));
                this.NotifyOfPropertyChange(nameof(this.NutrientValueTypeName));
            }
        }

        private void SetNutrient(ListNutrient nutrient)
        {
            // Assigns through the setters. Description falls back to the nutrient's no-description
            // text instead of staying empty.
            this.NutrientId = nutrient.Id;
            this.Code = nutrient.Code;
            this.Description = nutrient.DescriptionOrNoDescription;
            this.ExtendedDescription = nutrient.ExtendedDescriptionText;
        }

        public string Code
        {
            get => this.code;
            set
            {
                if (string.Equals(this.code, value))
                    return;

                this.code = value;
                this.NotifyOfPropertyChange(nameof(this.Code));
            }
        }

        public string Description
        {
            get => this.description;
            set
            {
                if (string.Equals(this.description, value))
                    return;

                this.description = value;
                this.NotifyOfPropertyChange(nameof(this.Description));
            }
        }

        public string ExtendedDescription
        {
            get => this.extendedDescription;
            set
            {
                if (string.Equals(this.extendedDescription, value))
                    return;

                this.extendedDescription = value;
                this.NotifyOfPropertyChange(nameof(this.ExtendedDescription));
            }
        }
        
        public ListUnit Unit
        {
            get => this.unit;
            set
            {
                if (Equals(this.unit, value))
                    return;

                this.unit = value;
                this.NotifyOfPropertyChange(nameof(this.Unit));
            }
        }
        
        public bool IsTopRow
        {
            get => this.isTopRow;
            set
            {
                if (this.isTopRow == value)
                    return;

                this.isTopRow = value;
                // DataType depends only on IsTopRow, so it is notified before the flag.
                this.NotifyOfPropertyChange(nameof(this.DataType));
                this.NotifyOfPropertyChange(nameof(this.IsTopRow));
            }
        }

        public List<string> CustomColors
        {
            get => this.customColors;
            set
            {
                // List equality is reference equality. Assigning a different list with the same
                // contents still notifies, while changing the current list in place raises
                // nothing.
                if (Equals(this.customColors, value)) 
                    return;

                this.customColors = value;
                this.NotifyOfPropertyChange(nameof(this.CustomColors));
            }
        }

        public List<ProductionOrderSnapshotValue> SnapshotValues
        {
            get => this.snapshotValues;
            set
            {
                // Same reference rule as CustomColors: only replacing the list notifies, and
                // editing its items does not.
                if (Equals(this.snapshotValues, value))
                    return;

                this.snapshotValues = value;
                this.NotifyOfPropertyChange(nameof(this.SnapshotValues));
            }
        }
        
        public double? DisplaySequence
        {
            get => this.displaySequence;
            set
            {
                if (Equals(this.displaySequence, value))
                    return;

                this.displaySequence = value;
                this.NotifyOfPropertyChange(nameof(this.DisplaySequence));
            }
        }

        /// <summary>
        /// The top row is shown as text, and every other row is numeric.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => this.IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;

    }
}
