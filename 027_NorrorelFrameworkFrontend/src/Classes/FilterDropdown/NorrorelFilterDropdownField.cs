/*
 * Describes one row of a filter dropdown: a title or a checkbox, identified by FieldName within a
 * FilterGroup, with a display sequence, a translated label and an EditValue. Checkbox rows carry
 * one of two callbacks, a single FilterArgs one or a list one; which one depends on the
 * constructor used, and the other stays null. IsSelected is derived from FieldType and EditValue,
 * so both of their setters also announce IsSelected. Notification goes through Caliburn.Micro's
 * PropertyChangedBase.
 */
using Norrorel.Framework.NorrorelEnums;
using Caliburn.Micro;
using PropertyChanged;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.FilterDropdown
{
    public class NorrorelFilterDropdownField : PropertyChangedBase
    {
        /// <summary>
        /// Title rows use this constructor with an object initializer, which leaves EditValue null.
        /// </summary>
        public NorrorelFilterDropdownField()
        {
            
        }
        public NorrorelFilterDropdownField(string fieldName, string filterGroup, double? displaySequence,Func<FilterArgs,Task> onFilterFieldUserEdited, NorrorelTranslateToken label, NorrorelFilterDropdownFieldType fieldType, object editValue)
        {
            
            FieldName = fieldName;
            FilterGroup = filterGroup;
            DisplaySequence = displaySequence;
            OnFilterFieldUserEdited = onFilterFieldUserEdited;
            Label = label;
            FieldType = fieldType;
            // EditValue is assigned last; for checkbox types it must be a bool, or reading
            // IsSelected will throw.
            EditValue = editValue;
        }
        public NorrorelFilterDropdownField(string fieldName, string filterGroup, double? displaySequence, Func<IList<FilterArgs>, Task> onFilterFieldsUserEdited, NorrorelTranslateToken label, NorrorelFilterDropdownFieldType fieldType, object editValue)
        {

            FieldName = fieldName;
            FilterGroup = filterGroup;
            DisplaySequence = displaySequence;
            OnFilterFieldsUserEdited = onFilterFieldsUserEdited;
            Label = label;
            FieldType = fieldType;
            EditValue = editValue;
        }
        private string fieldName;
        public string FieldName
        {
            get => fieldName;
            set
            {
                if (string.Equals(fieldName, value, StringComparison.Ordinal)) return;
                fieldName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldName)));
            }
        }

        private string filterGroup;
        public string FilterGroup
        {
            get => filterGroup;
            set
            {
                if (string.Equals(filterGroup, value, StringComparison.Ordinal)) return;
                filterGroup = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FilterGroup)));
            }
        }

        private double? displaySequence = null;
        public double? DisplaySequence
        {
            get => displaySequence;
            set
            {
                // Equals boxes both nullable values, so two nulls or two equal numbers count as
                // unchanged.
                if (Equals(displaySequence, value)) return;
                displaySequence = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplaySequence)));
            }
        }

        private Func<FilterArgs,Task> onFilterFieldUserEdited = null;
        public Func<FilterArgs,Task> OnFilterFieldUserEdited
        {
            get => onFilterFieldUserEdited;
            set
            {
                // Delegate equality compares target and method, so a different delegate wrapping
                // the same method and target counts as unchanged.
                if (Equals(onFilterFieldUserEdited, value)) return;
                onFilterFieldUserEdited = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(OnFilterFieldUserEdited)));
            }
        }



        private Func<IList<FilterArgs>, Task> onFilterFieldsUserEdited = null;
        public Func<IList<FilterArgs>, Task> OnFilterFieldsUserEdited
        {
            get => onFilterFieldsUserEdited;
            set
            {
                if (Equals(onFilterFieldsUserEdited, value)) return;
                onFilterFieldsUserEdited = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(OnFilterFieldsUserEdited)));
            }
        }

        private NorrorelTranslateToken label = null;
        public NorrorelTranslateToken Label
        {
            get => label;
            set
            {
                if (Equals(label, value)) return;
                label = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Label)));
            }
        }

        private NorrorelFilterDropdownFieldType fieldType;
        public NorrorelFilterDropdownFieldType FieldType
        {
            get => fieldType;
            set
            {
                if (fieldType == value) return;
                fieldType = value;
                // IsSelected depends on FieldType, so listeners are told to re-read it.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldType)));
            }
        }

        private object editValue = null;
        public object EditValue
        {
            get => editValue;
            set
            {
                // Equals on object compares boxed values, so setting true over true raises
                // nothing.
                if (Equals(editValue, value)) return;
                editValue = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EditValue)));
            }
        }

        /// <summary>
        /// Only BoolFieldOr and BoolFieldAnd rows have a selection; any other type returns null.
        /// For those two types EditValue is unboxed directly, so a null or non-bool EditValue
        /// throws instead of returning null.
        /// </summary>
        public bool? IsSelected
        {
            get
            {
                if (FieldType == NorrorelFilterDropdownFieldType.BoolFieldOr || FieldType == NorrorelFilterDropdownFieldType.BoolFieldAnd) return (bool)EditValue;

                return null;
            }
        }

    }

    /// <summary>
    /// Adds no members; it gives the row list a concrete type for FilterFields.
    /// </summary>
    public class NorrorelFilterDropdownFieldCollection : Norrorel.Framework.Core.NorrorelObservableCollection<NorrorelFilterDropdownField>
    {
        public NorrorelFilterDropdownFieldCollection() : base()
        {

        }
    }
}
