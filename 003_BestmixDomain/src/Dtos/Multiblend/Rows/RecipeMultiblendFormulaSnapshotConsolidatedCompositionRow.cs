/*
 * Holds one material's row in a consolidated multiblend formula snapshot. The constructor copies
 * the material's id, type name, code, descriptions and customer, and stores the per-column
 * snapshot values. Each property setter returns early when the value is unchanged; otherwise it
 * stores the value and raises a change notification through the base class. Strings are compared
 * ignoring case, while lists are compared by reference. IsTopRow decides whether DataType reports
 * text or numeric, and the collection class at the end holds these rows in an observable
 * collection.
 */
using System.Collections.Generic;
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow : OverwritableObject, IMultiblendSnapshotRow, IHasDisplaySequence
    {
        private int _materialId;
        private string _materialTypeName;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _materialCustomer;
        private bool _isTopRow;
        private List<RecipeMultiblendSnapshotValue> _snapshotValues;
        private List<string> _customColors;
        private string _imageOverride;
        private double? _displaySequence;

        /// <summary>
        /// Leaves every field at its default. Json.NET then fills the public properties through
        /// their setters, so deserialized values pass the same equality checks and notifications as
        /// any other assignment.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow()
        {
            
        }

        /// <summary>
        /// Reads the material's members directly, so the material must not be null. The values list
        /// is stored by reference rather than copied, so later edits to it by the caller show in
        /// this row.
        /// </summary>
        public RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow(IMaterial material, List<RecipeMultiblendSnapshotValue> materialValues)
        {
            MaterialId = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            // Copies the display text after the id and type name. Each setter notifies on its own,
            // so one notification is raised per field that actually changes.
            SetMaterial(material);
            SnapshotValues = materialValues;
        }

        [ProtectedField]
        public int MaterialId { get => _materialId;
            set
            {
                if (_materialId == value)
                {
                    return;
                }
                _materialId = value;
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        [RequiredField]
        [ProtectedField]
        public string MaterialTypeName { get => _materialTypeName;
            set
            {
                // The comparison ignores case, so assigning "Resin" over "resin" keeps the old
                // text and sends no notification. Two nulls also count as equal.
                if (String.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        private void SetMaterial(IMaterial material)
        {
            Code = material.Code;
            Description = material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText;
            // Becomes null when the material does not implement IHasCustomer or has no customer.
            // Otherwise it takes the customer's DescriptionOrNoDescription text.
            MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        }

        public string Code { get => _code;
            set
            {
                if (String.Equals(_code, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description { get => _description;
            set
            {
                if (String.Equals(_description, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string ExtendedDescription { get => _extendedDescription;
            set
            {
                if (String.Equals(_extendedDescription, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string MaterialCustomer { get => _materialCustomer;
            set
            {
                if (String.Equals(_materialCustomer, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _materialCustomer = value;
                NotifyOfPropertyChange(nameof(MaterialCustomer));
            }
        }

        public bool IsTopRow { get => _isTopRow;
            set
            {
                if (_isTopRow == value)
                {
                    return;
                }
                _isTopRow = value;
                // DataType has no setter of its own and is derived from this flag, so its change
                // is announced here, before IsTopRow's own notification.
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(IsTopRow));
            }
        }

        public List<RecipeMultiblendSnapshotValue> SnapshotValues { get => _snapshotValues;
            set
            {
                // Lists are compared by reference, so adding items to the current list raises
                // nothing. Only assigning a different list instance notifies.
                if (Equals(_snapshotValues, value))
                {
                    return;
                }
                _snapshotValues = value;
                NotifyOfPropertyChange(nameof(SnapshotValues));
            }
        }

        public List<string> CustomColors { get => _customColors;
            set
            {
                // Same reference rule as SnapshotValues: a new list with equal contents still
                // counts as a change.
                if (Equals(_customColors, value))
                {
                    return;
                }
                _customColors = value;
                NotifyOfPropertyChange(nameof(CustomColors));
            }
        }

        public string ImageOverride { get => _imageOverride;
            set
            {
                if (String.Equals(_imageOverride, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _imageOverride = value;
                NotifyOfPropertyChange(nameof(ImageOverride));
            }
        }

        public double? DisplaySequence { get => _displaySequence;
            set
            {
                // The nullable values are boxed and compared by value, so 1.5 against 1.5, or null
                // against null, returns early.
                if (Equals(_displaySequence, value))
                {
                    return;
                }
                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }

        /// <summary>
        /// Computed from IsTopRow and excluded from JSON. A top row reports Text, and every other
        /// row reports Numeric.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType
        {
            get
            {
                if (!IsTopRow)
                {
                    return NorrorelDataType.Numeric;
                }
                return NorrorelDataType.Text;
            }
        }
    }
    
    /// <summary>
    /// Observable collection of snapshot rows, built either empty or from existing rows.
    /// </summary>
    public class RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection : NorrorelObservableCollection<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow>
    {
        public RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection()
        {
            
        }

        /// <summary>
        /// Hands the given rows to the base collection as its initial contents.
        /// </summary>
        public RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection(IEnumerable<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow> items) : base(items)
        {
            
        }
    }
}
