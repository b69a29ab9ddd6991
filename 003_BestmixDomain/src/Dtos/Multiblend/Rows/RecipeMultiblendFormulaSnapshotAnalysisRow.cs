/*
 * Holds one nutrient line of a multiblend formula snapshot: a nutrient identity, a value-type
 * name, a unit, a dimension and a list of per-material snapshot values. The full constructor
 * copies nutrient facts through SetNutrient and stores the value list and unit as given, while
 * Json deserialization goes through the empty constructor and the property setters. Every setter
 * returns early on an unchanged value. Otherwise it calls NotifyOfPropertyChange for itself and
 * for each computed property that reads it, so DomainKey, SequenceId, NutrientValueType and
 * DataType are notified whenever their inputs change.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Identity is the pair of DomainKeyField members, NutrientId first and NutrientValueTypeName
    /// second, and both are marked ProtectedField.
    /// </summary>
    public class RecipeMultiblendFormulaSnapshotAnalysisRow : OverwritableObject, IMultiblendSnapshotRow,
        IHasDisplaySequence
    {
        private int _nutrientId;
        private string _nutrientValueTypeName;
        private int _dimensionId;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private bool _isTopRow;
        private List<string> _customColors;

        private ListUnit _unit;
        private List<RecipeMultiblendSnapshotValue> _snapshotValues;
        private double? _displaySequence;

        [JsonConstructor]
        public RecipeMultiblendFormulaSnapshotAnalysisRow() { }

        /// <summary>
        /// SetNutrient runs first, so a null nutrient fails on its Id read before the value-type
        /// check runs. A null nutrientValueType throws ArgumentNullException. The materialValues
        /// list is kept by reference, so later edits to it show through SnapshotValues without a
        /// notification.
        /// </summary>
        public RecipeMultiblendFormulaSnapshotAnalysisRow(ListNutrient nutrient,
            BestmixFormulaNutrientValueType nutrientValueType, List<RecipeMultiblendSnapshotValue> materialValues,
            ListUnit unit, int dimensionId)
        {
            SetNutrient(nutrient);
            NutrientValueTypeName = nutrientValueType?.Name ?? throw new ArgumentNullException(nameof(nutrientValueType));
            SnapshotValues = materialValues;
            Unit = unit;
            DimensionId = dimensionId;
        }

        [JsonIgnore, UsedImplicitly]
        public string DomainKey => CreateDomainKey(NutrientId, NutrientValueTypeName);
        /// <summary>
        /// Recomputed on every read from NutrientId and the parsed NutrientValueType, and both
        /// setters notify it.
        /// </summary>
        public int SequenceId =>NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType);


        [ProtectedField]
        [DomainKeyField(1), JsonProperty("Id"), RequiredField]
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value) return;
                _nutrientId = value;
                // A new id also changes the key and the sequence derived from it, so those are
                // notified before NutrientId itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        /// <summary>
        /// Parsed from NutrientValueTypeName by GetByName on every read. It is not serialized,
        /// because the name itself is stored under "NVT".
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName);

        [ProtectedField]
        [DomainKeyField(2), JsonProperty("NVT")]
        public string NutrientValueTypeName
        {
            get => _nutrientValueTypeName;
            set
            {
                // The comparison is ordinal, so names that differ only in case count as a change
                // and raise all four notifications.
                if (string.Equals(_nutrientValueTypeName, value, StringComparison.Ordinal)) return;
                _nutrientValueTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(NutrientValueType));
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(NutrientValueTypeName));
            }
        }
        [ProtectedField]
        public int DimensionId
        {
            get => _dimensionId;
            set
            {
                if (_dimensionId == value) return;
                _dimensionId = value;
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        /// <summary>
        /// Copies only the id and text fields from the nutrient. The unit, dimension and values
        /// come from the constructor arguments.
        /// </summary>
        private void SetNutrient([NotNull] ListNutrient nutrient)
        {
            NutrientId = nutrient.Id;
            Code = nutrient.Code;
            Description = nutrient.DescriptionText;
            ExtendedDescription = nutrient.ExtendedDescriptionText;
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }
        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return;
                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public bool IsTopRow
        {
            get => _isTopRow;
            set
            {
                if (_isTopRow == value) return;
                _isTopRow = value;
                // DataType depends on this flag, so it is notified before IsTopRow itself.
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(IsTopRow));
            }
        }

        public List<string> CustomColors
        {
            get => _customColors;
            set
            {
                // List<string> does not override Equals, so this is a reference check. Mutating
                // the current list in place raises no notification; only assigning a different
                // list does. SnapshotValues behaves the same way.
                if (Equals(_customColors, value)) return;
                _customColors = value;
                NotifyOfPropertyChange(nameof(CustomColors));
            }
        }

        public ListUnit Unit
        {
            get => _unit;
            set
            {
                if (Equals(_unit, value)) return;
                _unit = value;
                NotifyOfPropertyChange(nameof(Unit));
            }
        }

        public List<RecipeMultiblendSnapshotValue> SnapshotValues
        {
            get => _snapshotValues;
            set
            {
                if (Equals(_snapshotValues, value)) return;
                _snapshotValues = value;
                NotifyOfPropertyChange(nameof(SnapshotValues));
            }
        }
        
        public double? DisplaySequence
        {
            get => _displaySequence;
            set
            {
                // Equals on two boxed double? values compares by value, so reassigning the same
                // number is a no-op, and null to null also counts as unchanged.
                if (Equals(_displaySequence, value)) return;
                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }

        /// <summary>
        /// True IsTopRow yields Text and false yields Numeric. The value is derived only from
        /// IsTopRow and is not serialized.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;
    }
}
