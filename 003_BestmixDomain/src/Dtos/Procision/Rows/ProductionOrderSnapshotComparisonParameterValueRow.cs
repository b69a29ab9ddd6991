/*
 * Holds one row of a parameter comparison: a parameter's identity and description fields plus its
 * snapshot values. The constructor sets ParameterId, copies the parameter's code, descriptions,
 * translated type text, unit, data type name and list values, then attaches the values. The key is
 * ParameterId alone, so its setter also notifies DomainKey. Unlike the composition rows, DataType
 * for a non-top row is looked up from DataTypeName, so both IsTopRow and DataTypeName notify
 * DataType when they change.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderSnapshotComparisonParameterValueRow : OverwritableObject, IProductionOrderSnapshotRow
    {
        private int _parameterId;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _type;
        private string _unit;
        private string _dataTypeName;
        /// <summary>
        /// List values taken from the parameter; assigned directly in SetParameter.
        /// </summary>
        private ParameterListValueCollection _listValues;
        private bool _isTopRow;
        private List<string> _customColors;

        private List<ProductionOrderSnapshotValue> _snapshotValues;
        private double? _displaySequence;

        [JsonConstructor]
        public ProductionOrderSnapshotComparisonParameterValueRow() { }
        
        /// <summary>
        /// The parameter must be non-null, as must its DataType and that type's TranslateToken,
        /// since SetParameter dereferences them without checks.
        /// </summary>
        public ProductionOrderSnapshotComparisonParameterValueRow(ListParameter parameter, List<ProductionOrderSnapshotValue> parametersValues)
        {
            ParameterId = parameter.Id;
            SetParameter(parameter);
            SnapshotValues = parametersValues;
        }

        [DomainKeyField(1), ProtectedField]
        public int ParameterId
        {
            get => _parameterId; 
            set
            {
                if (_parameterId == value) return;
                _parameterId = value;
                // DomainKey is built only from ParameterId, so it changes with it.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }
        
        /// <summary>
        /// One key per parameter, so two rows for the same parameter id share a key.
        /// </summary>
        public string DomainKey => CreateDomainKey(ParameterId);
        
        private void SetParameter(ListParameter parameter)
        {
            Code = parameter.Code;
            Description = parameter.DescriptionText;
            ExtendedDescription = parameter.ExtendedDescriptionText;
            // Type holds the translated display text of the data type, while DataTypeName below
            // keeps the name that DataType resolves.
            Type = parameter.DataType.TranslateToken.TokenTranslatedValue;
            // Becomes an empty string rather than null when the parameter has no unit or the unit
            // yields no description.
            Unit = parameter.Unit?.DescriptionOrNoDescription ?? string.Empty;
            DataTypeName = parameter.DataTypeName;
            ListValues = parameter.ListValues;
        }
        
        public string Code
        {
            get => _code;
            set
            {
                // Case-insensitive check: a code differing only in case is not stored and raises
                // no notification.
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
        
        public string Type
        {
            get => _type; 
            set
            {
                // Also compared without case, so a retranslated type text differing only in case
                // is ignored.
                if (string.Equals(_type, value, StringComparison.OrdinalIgnoreCase)) return;
                _type = value;
                NotifyOfPropertyChange();
            }
        }
        
        public string Unit
        {
            get => _unit; 
            set
            {
                if (string.Equals(_unit, value, StringComparison.OrdinalIgnoreCase)) return;
                _unit = value;
                NotifyOfPropertyChange();
            }
        }

        public string DataTypeName
        {
            get => _dataTypeName; 
            set
            {
                if (string.Equals(_dataTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                _dataTypeName = value;
                // DataType resolves this name for non-top rows, so it is notified first.
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange();
            }
        }
        
        public ParameterListValueCollection ListValues
        {
            get => _listValues; 
            set
            {
                // Reference comparison unless the collection type overrides Equals; the same
                // instance returns early.
                if (Equals(_listValues, value)) return;
                _listValues = value;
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
                // Switching the top-row flag flips DataType between Text and the named type.
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange();
            }
        }

        public List<string> CustomColors
        {
            get => _customColors;
            set
            {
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
                // A new list instance notifies even when its contents match the old one.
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
                // Nullable comparison: null to null returns early, null to a number notifies.
                if (_displaySequence == value) return;
                _displaySequence = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.GetByName(DataTypeName);
    }
    
    /// <summary>
    /// Observable collection of parameter rows; the second constructor hands the items to the base
    /// collection.
    /// </summary>
    public class ProductionOrderSnapshotComparisonParameterValueRowCollection : NorrorelObservableCollection<ProductionOrderSnapshotComparisonParameterValueRow>
    {
        public ProductionOrderSnapshotComparisonParameterValueRowCollection() { }
        public ProductionOrderSnapshotComparisonParameterValueRowCollection(IEnumerable<ProductionOrderSnapshotComparisonParameterValueRow> items) : base(items) { }
    }
}
