/*
 * Holds one row of a consolidated composition comparison: a material without any tree position,
 * with its code, descriptions and snapshot values. The constructor copies the material's id and
 * type name, then its code and descriptions, then attaches the values. The row is keyed by
 * material id plus type name, so both setters notify DomainKey besides themselves. Like the other
 * rows, each setter skips unchanged values before notifying, and DataType follows IsTopRow.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderSnapshotComparisonConsolidatedCompositionRow : OverwritableObject, IProductionOrderSnapshotRow
    {
        private int _materialId;
        private string _materialTypeName;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private bool _isTopRow;
        private List<string> _customColors;

        private List<ProductionOrderSnapshotValue> _snapshotValues;
        private double? _displaySequence;

        [JsonConstructor]
        public ProductionOrderSnapshotComparisonConsolidatedCompositionRow() { }
        
        /// <summary>
        /// The material must be non-null; only id, type name, code and the two descriptions are
        /// copied, with no site, version or product flags.
        /// </summary>
        public ProductionOrderSnapshotComparisonConsolidatedCompositionRow(IMaterial material, List<ProductionOrderSnapshotValue> materialValues)
        {
            MaterialId = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            SetMaterial(material);
            SnapshotValues = materialValues;
        }

        [DomainKeyField(1), ProtectedField]
        public int MaterialId
        {
            get => _materialId; 
            set
            {
                if (_materialId == value) return;
                _materialId = value;
                // DomainKey includes MaterialId, so it must be refreshed whenever the id changes.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Composite key: two rows with the same MaterialId but different type names get distinct
        /// keys.
        /// </summary>
        public string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName);
        
        [DomainKeyField(2), RequiredField, ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // Compared without case, so a type name differing only in case leaves both the
                // name and DomainKey unchanged and raises no notification.
                if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }
        
        private void SetMaterial(IMaterial material)
        {
            Code = material.Code;
            Description = material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText ;
        }
        public string Code
        {
            get => _code; 
            set
            {
                if (string.Equals(_code, value, StringComparison.OrdinalIgnoreCase)) return;
                _code = value;
                NotifyOfPropertyChange();
            }
        }
        
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.OrdinalIgnoreCase)) return;
                _description = value;
                NotifyOfPropertyChange();
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.OrdinalIgnoreCase)) return;
                _extendedDescription = value;
                NotifyOfPropertyChange();
            }
        }
        
        public bool IsTopRow 
        { 
            get => _isTopRow;
            set
            {
                if (_isTopRow == value) return;
                _isTopRow = value;
                // DataType reads this flag, so its listeners are told too.
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange();
            }
        }
        
        public List<string> CustomColors
        {
            get => _customColors;
            set
            {
                // Reference equality only: replacing the list with an equal copy still notifies,
                // and in-place edits do not.
                if (Equals(_customColors, value)) return;
                _customColors = value;
                NotifyOfPropertyChange();
            }
        }

        public List<ProductionOrderSnapshotValue> SnapshotValues
        {
            get => _snapshotValues; 
            set
            {
                // Same reference check as CustomColors: only assigning a different list instance
                // counts as a change.
                if (Equals(_snapshotValues, value)) return;
                _snapshotValues = value;
                NotifyOfPropertyChange();
            }
        }
        
        public double? DisplaySequence
        {
            get => _displaySequence; 
            set
            {
                // Nullable comparison, so null to null is no change and null to a number is.
                if (_displaySequence == value) return;
                _displaySequence = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Top rows are text; all other consolidated rows are numeric.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;
    }
    
    /// <summary>
    /// Observable collection of consolidated rows; the second constructor hands the items to the
    /// base collection.
    /// </summary>
    public class ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection : NorrorelObservableCollection<ProductionOrderSnapshotComparisonConsolidatedCompositionRow>
    {
        public ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection() { }
        public ProductionOrderSnapshotComparisonConsolidatedCompositionRowCollection(IEnumerable<ProductionOrderSnapshotComparisonConsolidatedCompositionRow> items) : base(items) { }
    }
}
