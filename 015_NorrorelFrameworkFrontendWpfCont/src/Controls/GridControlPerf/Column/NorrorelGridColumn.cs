/*
 * Subclasses the DevExpress grid column so that its header and header tooltip follow a translate
 * token, and mirrors each header change into the attached NorrorelGridField. SetNorrorelGridField
 * configures the auto-filter mode, criteria and templates from the field's type. Override
 * dependency properties push their values into Visible, ShowInColumnChooser, Fixed and the header
 * style. Width and visibility changes go to a shared NorrorelGridSyncer, which can veto a
 * visibility change. Dispose detaches the column from the syncer and drops its templates, editors
 * and bindings.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;

/// <summary>
/// Grid column that takes its header and tooltip from a translate token and configures
/// auto-filtering based on NorrorelGridField.FieldType.
/// </summary>
public class NorrorelGridColumn: GridColumn, IHasTranslateToken, IDisposable
{

    public NorrorelGridColumn()
    {
        // Sets the default bordered header style up front. OnHeaderColorChanged later replaces it,
        // either with this same style or with a style based on it.
        HeaderStyle = GridCellTemplateFactory.BorderedHeaderStyle;
        // WPF throws if metadata for the same property and type is overridden twice, so only the
        // first constructed column registers the override. The handler reads the column from its d
        // argument, so it serves every instance.
        if (!DependencyPropertyHelper2.IsMetadataOverriden(BaseColumn.HeaderProperty, typeof(NorrorelGridColumn)))
        {
            BaseColumn.HeaderProperty.OverrideMetadata(typeof(NorrorelGridColumn), new FrameworkPropertyMetadata(OnHeaderChanged));
        }
    }
    /// <summary>
    /// Stays null until SetNorrorelGridField runs, and Dispose sets it back to null. While it is
    /// null, header and header-checkbox changes are not passed on.
    /// </summary>
    public NorrorelGridField NorrorelGridField;
    /// <summary>
    /// When this is null, width and visibility changes are not forwarded, and Dispose has nothing
    /// to unregister from.
    /// </summary>
    public NorrorelGridSyncer GridSyncer;
    #region перевод
    public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register("TranslateToken", typeof(NorrorelTranslateToken), typeof(NorrorelGridColumn), new PropertyMetadata(NorrorelTranslateToken.NullToken));
    
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        SetValue(HorizontalHeaderContentAlignmentProperty, HorizontalAlignment.Left);
        // Because these bindings are created in OnInitialized, a Header or HeaderToolTip set
        // before initialization is replaced by the token's translated text. Each new header value
        // then reaches OnHeaderChanged.
        this.BindTo(HeaderProperty, () => TranslateToken.TokenTranslatedValue);
        this.BindTo(HeaderToolTipProperty, () => TranslateToken.TokenTranslatedTooltip);
    }

    /// <summary>
    /// Copies the new header text into the field's ActualHeaderDisplayValue. A null header gives a
    /// null display value.
    /// </summary>
    private void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if ((d as NorrorelGridColumn)?.NorrorelGridField != null)
        {
            (d as NorrorelGridColumn).NorrorelGridField.ActualHeaderDisplayValue = e.NewValue?.ToString();
        }
    }

    /// <summary>
    ///   Gets or sets the translate token.
    /// </summary>
    public NorrorelTranslateToken TranslateToken
    {
        get
        {
            return (NorrorelTranslateToken) GetValue(TranslateTokenProperty);
        }
        set
        {
            // The equality check skips the SetValue call and the change notification when the same
            // token is assigned again.
            if (Equals(TranslateToken, value))
            {
                return;
            }

            SetValue(TranslateTokenProperty, value);
            OnPropertyChanged(nameof(TranslateToken));
        }
    }
    #endregion

    /// <summary>
    /// Must receive a non-null field, because FieldType is read right after the assignment. An enum
    /// value not listed in any case throws ArgumentOutOfRangeException. For example, a
    /// SortedInteger field filters on display text with BeginsWith, so typing 12 matches 12, 123
    /// and 1200. A Boolean field with ShowCheckboxAutoFilterOptions filters on the raw value with a
    /// checkbox editor. The lookup types only change the criteria to Equals and keep the current
    /// filter mode.
    /// </summary>
    public void SetNorrorelGridField(NorrorelGridField field)
    {
        NorrorelGridField = field;
        switch (NorrorelGridField.FieldType)
        {
            case NorrorelGridFieldType.String:
            case NorrorelGridFieldType.SortedString:
            case NorrorelGridFieldType.SortedBoolean9:
            case NorrorelGridFieldType.SorteduShort:
            case NorrorelGridFieldType.SortedInteger:
            case NorrorelGridFieldType.SortedDateTime:
            case NorrorelGridFieldType.SortedDateRange:
            case NorrorelGridFieldType.SortedTimeSpan:
            case NorrorelGridFieldType.SortedDouble:
            case NorrorelGridFieldType.Duration:
            case NorrorelGridFieldType.Decimal:
            case NorrorelGridFieldType.NumericEditor:
                ColumnFilterMode = ColumnFilterMode.DisplayText;
                AutoFilterCriteria = ClauseType.BeginsWith;
                break;
            case NorrorelGridFieldType.Image:
                // In drop-down mode, an image column compares display text for equality through an
                // image picker. In any other mode, the empty template leaves it with no filter
                // editor.
                if (field.FilterDisplayOption == NorrorelFilterDisplayOption.DropDown)
                {
                    ColumnFilterMode = ColumnFilterMode.DisplayText;
                    AutoFilterCriteria = ClauseType.Equals;

                    AutoFilterRowDisplayTemplate = AutoFilterRowEditTemplate = GridCellTemplateFactory.CreateAutoFilterRowImageTemplate(field);
                }
                else
                {
                    ColumnFilterMode = ColumnFilterMode.DisplayText;
                    AutoFilterRowDisplayTemplate = AutoFilterRowEditTemplate = GridCellTemplateFactory.EmptyAutoFilterRowTemplate;
                }
                break;
            case NorrorelGridFieldType.TreeListLookUpControl:
            case NorrorelGridFieldType.LookUpControl:
            case NorrorelGridFieldType.SearchLookup:
                AutoFilterCriteria = ClauseType.Equals;
                break;
            case NorrorelGridFieldType.Boolean:
                // Without checkbox options, a Boolean column gets the empty template, so users
                // cannot type a filter for it.
                if (field.ShowCheckboxAutoFilterOptions)
                {
                    ColumnFilterMode = ColumnFilterMode.Value;
                    AutoFilterCriteria = ClauseType.Equals;
                    AutoFilterRowDisplayTemplate = AutoFilterRowEditTemplate = GridCellTemplateFactory.CheckBoxAutoFilterRowTemplate;
                }
                else
                {
                    ColumnFilterMode = ColumnFilterMode.DisplayText;
                    AutoFilterRowDisplayTemplate = AutoFilterRowEditTemplate = GridCellTemplateFactory.EmptyAutoFilterRowTemplate;
                }
                break;
            // Button columns show no auto-filter editor.
            case NorrorelGridFieldType.Button:
                ColumnFilterMode = ColumnFilterMode.DisplayText;
                AutoFilterRowDisplayTemplate = AutoFilterRowEditTemplate = GridCellTemplateFactory.EmptyAutoFilterRowTemplate;
                break;
            case NorrorelGridFieldType.Rtf:
            case NorrorelGridFieldType.ImageLabel:
            case NorrorelGridFieldType.Variable:
            case NorrorelGridFieldType.MultiLanguageText:
            case NorrorelGridFieldType.Calculated:
            case NorrorelGridFieldType.Table:
            case NorrorelGridFieldType.MultiSelect:
            case NorrorelGridFieldType.MultiGridContext:
            case NorrorelGridFieldType.FileEdit:
            case NorrorelGridFieldType.HyperLink:
            case NorrorelGridFieldType.ExplicitEqualSortTieBreaker:
            case NorrorelGridFieldType.ScanEdit:
            case NorrorelGridFieldType.KeyProperty:
            case NorrorelGridFieldType.Object:
            case NorrorelGridFieldType.FieldList:
            case NorrorelGridFieldType.ParameterValue:
                // Rtf and the other column types the builder makes keep the grid's default filter
                // settings.
                break;
            // Any new NorrorelGridFieldType value has to be added to one of the cases above, or
            // this call fails for it.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Only stored and announced on change; nothing in this file reads it.
    /// </summary>
    public static readonly DependencyProperty IsDynamicProperty = DependencyProperty.Register("IsDynamic", typeof(bool), typeof(NorrorelGridColumn), new PropertyMetadata(false));

    /// <summary>
    ///   Gets or sets a value indicating whether this instance is dynamic.
    /// </summary>
    /// <value><c>true</c> if this instance is dynamic; otherwise, <c>false</c>.</value>
    public bool IsDynamic
    {
        get
        {
            return (bool) GetValue(IsDynamicProperty);
        }
        set
        {
            if (IsDynamic == value)
            {
                return;
            }

            SetValue(IsDynamicProperty, value);
            OnPropertyChanged(nameof(IsDynamic));
        }
    }

    /// <summary>
    /// Each change runs OnHeaderCheckedChanged, which passes the new value to the field's
    /// HeaderCheckboxChanged delegate.
    /// </summary>
    public static readonly DependencyProperty IsHeaderCheckedProperty = DependencyProperty.Register("IsHeaderChecked", typeof(bool), typeof(NorrorelGridColumn), new PropertyMetadata(false, OnHeaderCheckedChanged));
    public bool IsHeaderChecked
    {
        get
        {
            return (bool) GetValue(IsHeaderCheckedProperty);
        }
        set
        {
            if (IsHeaderChecked == value)
            {
                return;
            }

            SetValue(IsHeaderCheckedProperty, value);
            OnPropertyChanged(nameof(IsHeaderChecked));
        }
    }

    private static void OnHeaderCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var gridColumn = d as NorrorelGridColumn;
        var value = (bool) e.NewValue;
        if (gridColumn == null)
        {
            return;
        }

        // Nothing happens when the field or its delegate is null, so a change made before
        // SetNorrorelGridField is lost.
        gridColumn.NorrorelGridField?.HeaderCheckboxChanged?.Invoke(value);
    }

    /// <summary>
    /// A change of this color rebuilds the header style in OnHeaderColorChanged.
    /// </summary>
    public static readonly DependencyProperty HeaderBackgroundColorProperty = DependencyProperty.Register("HeaderBackgroundColor", typeof(NorrorelColor), typeof(NorrorelGridColumn), new PropertyMetadata(NorrorelColor.None, OnHeaderColorChanged));
    public NorrorelColor HeaderBackgroundColor
    {
        get
        {
            return (NorrorelColor) GetValue(HeaderBackgroundColorProperty);
        }
        set
        {
            if (Equals(HeaderBackgroundColor, value))
            {
                return;
            }
            SetValue(HeaderBackgroundColorProperty, value);
            OnPropertyChanged(nameof(HeaderBackgroundColor));
        }
    }

    private static void OnHeaderColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as NorrorelGridColumn;
        var args = e.NewValue as NorrorelColor;
        Style style;
        // Null, None and Transparent all return the header to the plain bordered style instead of
        // adding a background setter.
        if (args == null || args == NorrorelColor.None || args == NorrorelColor.Transparent)
        {
            style = GridCellTemplateFactory.BorderedHeaderStyle;
        }
        else
        {
            // Each non-empty color builds a new Style based on the bordered one, so the border
            // setters stay and only the background is added.
            style = new Style
            {
                BasedOn = GridCellTemplateFactory.BorderedHeaderStyle
            };
            style.Setters.Add(new Setter(Control.BackgroundProperty, args.ToSolidColorBrush()));
        }
        control.SetValue(BaseColumn.HeaderStyleProperty, style);
    }

    /// <summary>
    /// The default is true, and the callback runs only on a change. Visible is therefore untouched
    /// until this property actually changes. Setting Visible directly does not update this
    /// property.
    /// </summary>
    public static readonly DependencyProperty VisibleOverrideProperty = DependencyProperty.Register("VisibleOverride", typeof(bool), typeof(NorrorelGridColumn), new PropertyMetadata(true, OnVisibleOverrideChanged));
    public bool VisibleOverride
    {
        get
        {
            return (bool) GetValue(VisibleOverrideProperty);
        }
        set
        {
            if (VisibleOverride == value)
            {
                return;
            }

            SetValue(VisibleOverrideProperty, value);
            OnPropertyChanged(nameof(VisibleOverride));
        }
    }

    private static void OnVisibleOverrideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((NorrorelGridColumn)d).Visible = (bool)e.NewValue;
    }

    /// <summary>
    /// Works like VisibleOverride: it pushes a change into ShowInColumnChooser, one way and only
    /// when the value changes.
    /// </summary>
    public static readonly DependencyProperty ShowInColumnChooserOverrideProperty = DependencyProperty.Register("ShowInColumnChooserOverride", typeof(bool), typeof(NorrorelGridColumn), new PropertyMetadata(true, OnShowInColumnChooserOverrideChanged));
    public bool ShowInColumnChooserOverride
    {
        get
        {
            return (bool) GetValue(ShowInColumnChooserOverrideProperty);
        }
        set
        {
            if (ShowInColumnChooserOverride == value)
            {
                return;
            }

            SetValue(ShowInColumnChooserOverrideProperty, value);
            OnPropertyChanged(nameof(ShowInColumnChooserOverride));
        }
    }

    private static void OnShowInColumnChooserOverrideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((NorrorelGridColumn) d).ShowInColumnChooser = (bool) e.NewValue;
    }

    /// <summary>
    /// A static delegate shared by every column and assignable from outside. It is not invoked in
    /// this file.
    /// </summary>
    public static Func<System.Collections.IList, NorrorelGridField, Task> OnColumnGenericReplaceValues { get; set; }

    /// <summary>
    /// Nullable, so that null can mean that Fixed is left alone.
    /// </summary>
    public static readonly DependencyProperty IsFixedProperty = DependencyProperty.Register("IsFixed", typeof(bool?), typeof(NorrorelGridColumn), new PropertyMetadata(null, OnIsFixedChanged));
    public bool? IsFixed
    {
        get
        {
            return (bool?) GetValue(IsFixedProperty);
        }
        set
        {
            if (IsFixed == value)
            {
                return;
            }

            SetValue(IsFixedProperty, value);
            OnPropertyChanged(nameof(IsFixed));
        }
    }

    /// <summary>
    /// True pins the column to the left, and false unpins it. Going back to null leaves Fixed as it
    /// was, so a column pinned earlier stays pinned.
    /// </summary>
    private static void OnIsFixedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var gridColumn = d as NorrorelGridColumn;
        var isFixed = e.NewValue as bool?;
        if (isFixed == true)
        {
            gridColumn.Fixed = FixedStyle.Left;
        }

        if (isFixed == false)
        {
            gridColumn.Fixed = FixedStyle.None;
        }
    }

    protected override void OnActualHeaderWidthChanged()
    {
        base.OnActualHeaderWidthChanged();
        if (GridSyncer == null) return;
        // Passes the owning NorrorelGridControl, or null when there is no view or the view's
        // control is of another type.
        GridSyncer.ColumnWidthChanged((View?.DataControl as NorrorelGridControl), this);
    }

    protected override void OnVisibleChanged()
    {
        base.OnVisibleChanged();
        if (GridSyncer == null) return;
        // A false result undoes the change. Flipping Visible runs this override again, so the
        // syncer is asked a second time with the restored value.
        if (GridSyncer.ColumnVisibilityChanged((View?.DataControl as NorrorelGridControl), this) == false)
        {
            Visible = !Visible;
        }
    }

    public void Dispose()
    {
        // Unregisters from the syncer first. The GridSyncer field itself stays set, so later width
        // or visibility changes are still forwarded.
        GridSyncer?.RemoveColumnFromSync(this);
        Binding = null;

        NorrorelGridField = null;
        ContextMenu = null;
        CellToolTipBinding = null;
        AutoFilterRowDisplayTemplate = null;
        AutoFilterRowEditTemplate = null;
        CellDisplayTemplate = null;
        CellEditTemplate = null;
        CellTemplate = null;
        CellDisplayTemplateSelector = null;
        CellEditTemplateSelector = null;
        CellTemplateSelector = null;
        EditSettings = null;

        // Resets the column to bound mode after its binding is cleared.
        UnboundType = DevExpress.Data.UnboundColumnType.Bound;
        // Also removes the header and tooltip bindings that were added in OnInitialized.
        BindingOperations.ClearAllBindings(this);
    }
}
