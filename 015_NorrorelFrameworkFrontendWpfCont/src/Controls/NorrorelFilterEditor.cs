/*
 * Extends the DevExpress filter control so that its criteria stay in sync with a bindable
 * FilterString and its columns are built from a collection of dynamic query fields. A change to
 * FilterString is parsed into FilterCriteria. A change to FilterCriteria writes its text form back
 * into FilterString. Each layout pass applies the edited criteria whenever they differ from the
 * criteria already applied.
 */
using System;
using System.Linq;
using System.Windows;
using Norrorel.Framework.DynamicQueries;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;


namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelFilterEditor : FilterControl
    {
        #region Constructors
        public NorrorelFilterEditor()
        {
            ShowGroupCommandsIcon = true;
            ShowBorder = true;
            ShowToolTips = true;
            // Applies the criteria on a layout pass whenever the applied criteria differ from the
            // edited ones, so edits take effect without a separate apply step.
            LayoutUpdated += (sender, args) =>
            {
                if (!Equals(ActualFilterCriteria, FilterCriteria))
                {
                    ApplyFilter();
                }
            };
            // OverrideMetadata may be called only once per type, while this constructor runs for
            // every instance, so the helper check lets only the first instance register the
            // callback.
            if (!DependencyPropertyHelper2.IsMetadataOverriden(FilterCriteriaProperty, typeof(NorrorelFilterEditor)))
            {
                FilterCriteriaProperty.OverrideMetadata(
                    typeof(NorrorelFilterEditor),
                    new FrameworkPropertyMetadata((DependencyObject d, DependencyPropertyChangedEventArgs e) => FilterCriteriaChanged(d, e)));
            }


        }
        #endregion

        #region FilterString
        /// <summary>
        /// Binds two-way by default, so a bound source receives the text that FilterCriteriaChanged
        /// writes back.
        /// </summary>
        public static readonly DependencyProperty FilterStringProperty = DependencyProperty.Register(nameof(FilterString), typeof(string),
            typeof(NorrorelFilterEditor), new FrameworkPropertyMetadata(default(string),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, FilterStringChanged));

        /// <summary>
        /// SetCurrentValue changes the value without replacing a binding on FilterString; null
        /// criteria give a null string.
        /// </summary>
        private static void FilterCriteriaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelFilterEditor editor = (NorrorelFilterEditor)d;
            string newFilterString = e.NewValue?.ToString();
            editor.SetCurrentValue(FilterStringProperty, newFilterString);

        }
        public string FilterString
        {
            get => (string)GetValue(FilterStringProperty);
            set => SetValue(FilterStringProperty, value);
        }

        /// <summary>
        /// TryParse keeps malformed text from throwing. The parsed criteria then raise
        /// FilterCriteriaChanged, which writes the criteria's own text form back into FilterString.
        /// </summary>
        private static void FilterStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelFilterEditor editor = (NorrorelFilterEditor)d;
            string newFilterString = editor.FilterString;
            editor.FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.TryParse(newFilterString);
        }
        #endregion
        #region DynamicQueryFields

        public static readonly DependencyProperty DynamicQueryFieldsProperty = DependencyProperty.Register(nameof(DynamicQueryFields), typeof(NorrorelDynamicQueryFieldCollection),
            typeof(NorrorelFilterEditor),
            new PropertyMetadata(
                default(NorrorelDynamicQueryFieldCollection),
                DynamicQueryFieldsChanged));


        public NorrorelDynamicQueryFieldCollection DynamicQueryFields
        {
            get => (NorrorelDynamicQueryFieldCollection)GetValue(DynamicQueryFieldsProperty);
            set => SetValue(DynamicQueryFieldsProperty, value);
        }

        private static void DynamicQueryFieldsChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            NorrorelFilterEditor editor = (NorrorelFilterEditor)d;
            // A null collection returns early, so the existing FilterColumns stay as they are.
            if (e.NewValue is not NorrorelDynamicQueryFieldCollection queryFields)
                return;
            System.Collections.Generic.List<FilterColumn> filterColumns = queryFields
                .Select(CreateFiltercolumn).ToList();
            editor.FilterColumns = filterColumns;

        }

        private static FilterColumn CreateFiltercolumn(NorrorelDynamicQueryField field)
        {
            FilterColumn filterColumn = new FilterColumn
            {
                ColumnType = field.FieldType,
                FieldName = field.FieldName
            };

            // Both DateTime and DateTime? get a date editor; an int? field unwraps to int and
            // keeps the default editor.
            if ((Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType) == typeof(System.DateTime))
                filterColumn.EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings();

            return filterColumn;
        }
        #endregion


    }
}
