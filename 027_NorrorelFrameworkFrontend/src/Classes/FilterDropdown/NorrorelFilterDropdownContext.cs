/*
 * Builds and tracks the state of a filter dropdown: the Add methods turn enum values or display
 * items into title and checkbox rows in FilterFields, grouping each batch under the type name of
 * T. IsFilterEnabled decides whether a filter is active, either from an optional override or by
 * comparing SelectedFilterValues with DefaultFilterValues, and FilterEdited turns that answer into
 * the funnel image, background color and tooltip. SetDropdownFieldEditValue and
 * GetSelectionForBoolFieldAnd find rows again by that group name. Each settable property raises
 * PropertyChanged only when the new value is not Equal to the old one.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Autofac;
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.FilterDropdown
{
    public class NorrorelFilterDropdownContext : INotifyPropertyChanged
    {
        /// <summary>
        /// A call with no arguments binds to this constructor rather than the one with optional
        /// parameters, leaving both layout flags false.
        /// </summary>
        public NorrorelFilterDropdownContext()
        {
            
            FilterFields = new NorrorelFilterDropdownFieldCollection();
        }
        public NorrorelFilterDropdownContext(bool isHeaderless = false, bool isBorderless = false)
        {
            FilterFields = new NorrorelFilterDropdownFieldCollection();
            this.IsHeaderless = isHeaderless;
            this.IsBorderless = isBorderless;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private NorrorelImage image = null;
        public NorrorelImage Image
        {
            get => image;
            set
            {
                if (Equals(image, value)) return;
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }


        private NorrorelColor backgroundColor = null;
        public NorrorelColor BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (Equals(backgroundColor, value)) return;
                backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }


        private NorrorelTranslateToken tooltip;
        public NorrorelTranslateToken Tooltip
        {
            get => tooltip;
            set
            {
                if (Equals(tooltip, value)) return;
                tooltip = value;
                OnPropertyChanged(nameof(Tooltip));
            }
        }

        private NorrorelFilterDropdownFieldCollection filterFields;
        public NorrorelFilterDropdownFieldCollection FilterFields
        {
            get => filterFields;
            set
            {
                if (Equals(filterFields, value)) return;
                filterFields = value;
                OnPropertyChanged(nameof(FilterFields));
            }
        }

        /// <summary>
        /// Baseline that IsFilterEnabled compares SelectedFilterValues against, by each value's
        /// Name. HashSet equality is by reference, so only assigning a new set raises
        /// notifications; changing the existing set in place notifies nobody.
        /// </summary>
        private HashSet<NorrorelEnum> defaultFilterFields = new HashSet<NorrorelEnum>();
        public HashSet<NorrorelEnum> DefaultFilterValues
        {
            get => defaultFilterFields;
            set
            {
                if (Equals(defaultFilterFields, value)) return;
                defaultFilterFields = value;
                OnPropertyChanged(nameof(IsFilterEnabled));
                OnPropertyChanged(nameof(DefaultFilterValues));
            }
        }

        /// <summary>
        /// Selected strings per enum key; as with DefaultFilterValues, only assigning a new
        /// dictionary raises notifications.
        /// </summary>
        private Dictionary<NorrorelEnum, HashSet<string>> _selectedFilterValues = new Dictionary<NorrorelEnum, HashSet<string>>();
        public Dictionary<NorrorelEnum, HashSet<string>> SelectedFilterValues
        {
            get => _selectedFilterValues;
            set
            {
                if (Equals(_selectedFilterValues, value)) return;
                _selectedFilterValues = value;
                OnPropertyChanged(nameof(IsFilterEnabled));
                OnPropertyChanged(nameof(SelectedFilterValues));
            }
        }

        /// <summary>
        /// When it has a value, that value wins over the computed comparison in IsFilterEnabled;
        /// null hands the decision back to the comparison.
        /// </summary>
        private bool? isFilterEnabledOverride = null;
        public bool? IsFilterEnabledOverride
        {
            get => isFilterEnabledOverride;
            set
            {
                if (isFilterEnabledOverride == value) return;
                isFilterEnabledOverride = value;
                OnPropertyChanged(nameof(IsFilterEnabled));
                OnPropertyChanged(nameof(IsFilterEnabledOverride));
            }
        }

        /// <summary>
        /// True when the selection differs from the defaults, either in the distinct strings found
        /// across all selected sets or in the total count. Example: with defaults {A, B},
        /// selections {x: {A}, y: {B}} give union {A, B} and count 2, so false; {x: {A, B}, y: {A}}
        /// give the same union but count 3, so true; an empty selection with empty defaults gives
        /// false.
        /// </summary>
        public bool IsFilterEnabled
        {
            get
            {
                if (IsFilterEnabledOverride.HasValue) return IsFilterEnabledOverride.Value;

                // Counts every entry of every set, so a value chosen under two keys counts twice.
                var selectedFilterValuesCount = SelectedFilterValues.Values.Sum(set => set.Count);
                var defaultFilterValuesCount = DefaultFilterValues.Count();

                var valuesSelected = new HashSet<string>();

                foreach (var selection in SelectedFilterValues.Values)
                {
                    valuesSelected.UnionWith(selection);
                }

                var defaultStringFilterValues = DefaultFilterValues.Select(x => x.Name).ToHashSet();

                var isListEqual = valuesSelected.SetEquals(defaultStringFilterValues);

                return !isListEqual || selectedFilterValuesCount != defaultFilterValuesCount;
            }
        }

        /// <summary>
        /// Must be called after the selection or override changes, because the image, background
        /// and tooltip are not bound to IsFilterEnabled and otherwise keep their old look.
        /// </summary>
        public void FilterEdited()
        {
            if (IsFilterEnabled)
            {
                Image = NorrorelImage.FunnelInvertedWithBackground;
                BackgroundColor = NorrorelColor.ButtonBackgroundBlue;
                Tooltip = NorrorelTranslateToken.UILabel_TooltipDataFilterApplied;
            }
            else
            {
                Image = NorrorelImage.Funnel;
                BackgroundColor = NorrorelColor.Transparent;
                Tooltip = NorrorelTranslateToken.NullToken;
            }
        }

        private NorrorelTranslateToken caption = NorrorelTranslateToken.Filters;
        public NorrorelTranslateToken Caption
        {
            get => caption;
            set
            {
                if (Equals(caption, value)) return;
                caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        private bool isHeaderless = false;
        public bool IsHeaderless
        {
            get => isHeaderless;
            set
            {
                if (isHeaderless == value) return;
                isHeaderless = value;
                OnPropertyChanged(nameof(IsHeaderless));
            }
        }
        private bool isBorderless = false;
        public bool IsBorderless
        {
            get => isBorderless;
            set
            {
                if (isBorderless == value) return;
                isBorderless = value;
                OnPropertyChanged(nameof(IsBorderless));
            }
        }


        /// <summary>
        /// Returns every BoolFieldAnd row in the same FilterGroup as the given one whose IsSelected
        /// is true, in FilterFields order. The given row is included if it is selected, and the
        /// result is an empty list, never null, when nothing matches.
        /// </summary>
        public List<NorrorelFilterDropdownField> GetSelectionForBoolFieldAnd(NorrorelFilterDropdownField filterDropdownField)
        {
            var result = new List<NorrorelFilterDropdownField>();

            var allBoolAndFieldsWithSameGroup = FilterFields.Where(f => f.FieldType == NorrorelFilterDropdownFieldType.BoolFieldAnd && f.FilterGroup == filterDropdownField.FilterGroup && f.IsSelected.HasValue && f.IsSelected.Value).ToList();

            if (allBoolAndFieldsWithSameGroup.Any())
            {
                result.AddRange(allBoolAndFieldsWithSameGroup);
            }

            return result;
        }

        /// <summary>
        /// Appends one BoolFieldOr checkbox per value, plus a title row when a token is given, all
        /// under FilterGroup typeof(T).Name, so calls with the same T share a group. An empty list
        /// adds nothing, not even the title, and each checkbox gets only the single-argument
        /// callback.
        /// </summary>
        public void AddEnumFilterCheckFieldsOr<T>(IEnumerable<T> enumList, T defaultValue, NorrorelTranslateToken selectionHeaderToken, Func<FilterArgs, Task> onFilterFieldUserEdited) where T : NorrorelEnum
        {
            var list = enumList.ToList();

            if (!list.Any())
            {
                return;
            }

            if (selectionHeaderToken != null)
            {
                FilterFields.Add(new NorrorelFilterDropdownField { FieldType = NorrorelFilterDropdownFieldType.Title, Label = selectionHeaderToken, FilterGroup = typeof(T).Name });
            }

            foreach (var i in list)
            {
                // Items without IHasDisplaySequence sort at 0, and items without
                // IHasTranslateToken are labelled with MissingToken.
                double? displaySequence = 0;

                if (i is IHasDisplaySequence id)
                {
                    displaySequence = id.DisplaySequence;
                }

                NorrorelTranslateToken translateToken = NorrorelTranslateToken.MissingToken;

                if (i is IHasTranslateToken th)
                {
                    translateToken = th.TranslateToken;
                }

                // The match is by Name, so a null defaultValue leaves the rows unchecked; the
                // value whose Name equals the default's starts with EditValue true.
                var isDefaultValue = i.Name == defaultValue?.Name;

                var norrorelFilterDropdownField = new NorrorelFilterDropdownField(i.Name, typeof(T).Name, displaySequence, onFilterFieldUserEdited, translateToken, NorrorelFilterDropdownFieldType.BoolFieldOr, isDefaultValue);

                FilterFields.Add(norrorelFilterDropdownField);
            }
        }

        /// <summary>
        /// Works like the Or variant but creates BoolFieldAnd rows that carry the list callback and
        /// may start with several checked. defaultValues must not be null, because Contains is
        /// called on it for every item.
        /// </summary>
        public void AddEnumFilterCheckFieldsAnd<T>(IEnumerable<T> enumList, HashSet<T> defaultValues, NorrorelTranslateToken selectionHeaderToken, Func<IList<FilterArgs>, Task> onFilterFieldsUserEdited) where T : NorrorelEnum
        {
            var list = enumList.ToList();

            if (!list.Any())
            {
                return;
            }

            if (selectionHeaderToken != null)
            {
                FilterFields.Add(new NorrorelFilterDropdownField { FieldType = NorrorelFilterDropdownFieldType.Title, Label = selectionHeaderToken, FilterGroup = typeof(T).Name });
            }

            foreach (var i in list)
            {
                double? displaySequence = 0;

                if (i is IHasDisplaySequence id)
                {
                    displaySequence = id.DisplaySequence;
                }

                NorrorelTranslateToken translateToken = NorrorelTranslateToken.MissingToken;

                if (i is IHasTranslateToken th)
                {
                    translateToken = th.TranslateToken;
                }

                // Membership uses the set's equality for T, unlike the Or variant's comparison by
                // Name.
                var isDefaultValue = defaultValues.Contains(i);

                var norrorelFilterDropdownField = new NorrorelFilterDropdownField(i.Name, typeof(T).Name, displaySequence, onFilterFieldsUserEdited, translateToken, NorrorelFilterDropdownFieldType.BoolFieldAnd, isDefaultValue);

                FilterFields.Add(norrorelFilterDropdownField);
            }
        }

        /// <summary>
        /// Takes any IHasDisplayValue item: the row's FieldName is the item's DisplayValue, and the
        /// title row is added even when selectionHeaderToken is null.
        /// </summary>
        public void AddFilterCheckFieldsAnd<T>(IEnumerable<T> itemList, HashSet<T> defaultValues, NorrorelTranslateToken selectionHeaderToken, Func<IList<FilterArgs>, Task> onFilterFieldsUserEdited) where T : IHasDisplayValue
        {
            if (!itemList.Any())
            {
                return;
            }


            FilterFields.Add(new NorrorelFilterDropdownField { FieldType = NorrorelFilterDropdownFieldType.Title, Label = selectionHeaderToken, FilterGroup = typeof(T).Name });


            foreach (var i in itemList)
            {
                double? displaySequence = 0;

                if (i is IHasDisplaySequence id)
                {
                    displaySequence = id.DisplaySequence;
                }

                NorrorelTranslateToken translateToken = NorrorelTranslateToken.MissingToken;

                if (i is IHasTranslateToken th)
                {
                    translateToken = th.TranslateToken;
                }

                // A description, when present, replaces any translate token as the label because
                // it is checked last.
                if (i is IHasDescription id2)
                {
                    translateToken = id2.DescriptionOrNoDescription.AsToken();
                }

                var isDefaultValue = defaultValues.Contains(i);

                var norrorelFilterDropdownField = new NorrorelFilterDropdownField(i.DisplayValue, typeof(T).Name, displaySequence, onFilterFieldsUserEdited, translateToken, NorrorelFilterDropdownFieldType.BoolFieldAnd, isDefaultValue);

                FilterFields.Add(norrorelFilterDropdownField);
            }
        }

        /// <summary>
        /// Finds the row whose group is typeof(T).Name and whose FieldName equals the enum's Name,
        /// the same keys the AddEnum methods use. No match does nothing, and more than one match
        /// makes SingleOrDefault throw. IsNotifying is set back to true afterwards, whatever it was
        /// before.
        /// </summary>
        public void SetDropdownFieldEditValue<T>(T filterValue, object editValue) where T : NorrorelEnum
        {
            var f = FilterFields.SingleOrDefault(f => f.FilterGroup == typeof(T).Name && f.FieldName == filterValue.Name);

            if (f != null)
            {
                f.IsNotifying = false;
                f.EditValue = editValue;
                f.IsNotifying = true;
            }
        }
    }
}
