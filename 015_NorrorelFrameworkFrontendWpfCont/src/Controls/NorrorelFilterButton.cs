/*
 * Builds and manages a filter flyout from a NorrorelFilterDropdownContext. Setting FilterContext
 * binds the tooltip, image and background to the context and builds a grid of labels, checkboxes
 * and radio buttons styled as checkboxes, grouped by FilterGroup. The grid goes into
 * FilterContent, which feeds the flyout that CreateFilterFlyout placed in Content; clicking the
 * button runs the flyout's OpenCommand. Field handlers report user edits through the field's
 * callbacks with JSON-serialized values. On Unloaded the button detaches those handlers and marks
 * itself Unbound, and the class-wide Loaded handler then calls Rebind to build everything again.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <inheritdoc />
[System.ComponentModel.DefaultProperty("FilterContent")]
public class NorrorelFilterButton : NorrorelImageButton
{
    /// <summary>
    ///     Identifies for the <see cref="FilterContent" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty FilterContentProperty =
        DependencyProperty.Register(nameof(FilterContent), typeof(object),
            typeof(NorrorelFilterButton), new PropertyMetadata(null));

    /// <summary>
    ///     Identifies for the <see cref="FilterContext" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty FilterContextProperty =
        DependencyProperty.Register(nameof(FilterContext), typeof(NorrorelFilterDropdownContext),
            typeof(NorrorelFilterButton), new PropertyMetadata(null, FilterContextChangedCallback));

    /// <summary>
    ///     <see cref="NorrorelFilterButton" /> instances created, equals to the instance id, used by the controls fields.
    /// </summary>
    internal static int ObjectCounter;

    static NorrorelFilterButton()
    {
        // A class handler is invoked for the Loaded event of every instance, so a button that was
        // unbound while unloaded is rebuilt when it is loaded again.
        EventManager.RegisterClassHandler(typeof(NorrorelFilterButton), LoadedEvent,
            new RoutedEventHandler(NorrorelFilterButton_Loaded));
        // For this subclass the TranslateToken default becomes NullToken, and changes go to
        // TokenChangedCallback, which writes the tooltip directly.
        TranslateTokenProperty.OverrideMetadata(typeof(NorrorelFilterButton),
            new PropertyMetadata(NorrorelTranslateToken.NullToken, TokenChangedCallback));
    }

    /// <summary>
    ///     Called from <see cref="LoadedEvent" />.
    /// </summary>
    private static void NorrorelFilterButton_Loaded(object sender, RoutedEventArgs e)
    {
        var norrorelFilterButton = (NorrorelFilterButton)sender;
        // Unbound starts false, so the first Loaded after construction does nothing; only a button
        // that went through Unbind is rebuilt.
        if (norrorelFilterButton.Unbound)
        {
            norrorelFilterButton.Rebind();
        }
    }

    /// <summary>
    /// Holds the checkboxes and radio buttons that had handlers attached while the filter content
    /// was built, so Unbind can detach them.
    /// </summary>
    private readonly List<UIElement> _filterFieldControls = [];

    /// <summary>
    ///     <see cref="ObjectCounter" />
    /// </summary>
    internal int ObjectId;

    /// <inheritdoc />
    public NorrorelFilterButton()
    {
        // Post-increment: the first button gets 0 and the next gets 1. The id is appended to radio
        // group names so that buttons with the same FilterGroup keep separate radio groups.
        ObjectId = ObjectCounter++;
        Glyph = NorrorelImage.Funnel.ToImageSource(ImageSize);
        GlyphAlignment = System.Windows.Controls.Dock.Left;
        Padding = new Thickness(4);
        // The flyout exists before any FilterContext arrives, so the content built later has a
        // target.
        CreateFilterFlyout();
        Unloaded += NorrorelFilterDropdownButton_Unloaded;
    }

    /// <summary>
    ///     Helping to free memory.
    /// </summary>
    private void NorrorelFilterDropdownButton_Unloaded(object sender, RoutedEventArgs e)
    {
        ((NorrorelFilterButton)sender).Unbind();
    }

    /// <summary>
    ///     Helping to free memory.
    /// </summary>
    internal bool Unbound;

    /// <summary>
    ///     Helping to free memory.
    /// </summary>
    public void Unbind()
    {
        // Set first so that the next Loaded event triggers Rebind.
        Unbound = true;
        // Only these two control types had handlers attached in FilterContextChangedCallback, so
        // only they need detaching.
        foreach (var filterFieldControl in _filterFieldControls)
        {
            if (filterFieldControl is Controls.NorrorelCheckBox checkBox)
            {
                checkBox.EditValueChanged -= CheckEdit_EditValueChanged;
            }

            else if (filterFieldControl is System.Windows.Controls.RadioButton radioButton)
            {
                radioButton.Checked -= RadioButtonOnChecked;
            }
        }

        // After clearing, the list fills again only when the field controls are rebuilt.
        _filterFieldControls.Clear();
    }

    /// <summary>
    ///     Undo <see cref="Unbind" />.
    /// </summary>
    public void Rebind()
    {
        Unbound = false;
        // A fresh id gives the rebuilt radio buttons group names distinct from those of the
        // controls built before.
        ObjectId = ObjectCounter++;
        // Replaces the flyout in Content and rebinds Command to the new flyout's OpenCommand.
        CreateFilterFlyout();
        Unloaded += NorrorelFilterDropdownButton_Unloaded;
        var currentFilterCaption = FilterContext;
        // The same context is passed as old and new value; the callback reads only NewValue, so
        // this rebuilds bindings, fields and FilterContent. A null FilterContext makes the
        // callback return without building anything.
        FilterContextChangedCallback(this,
            new DependencyPropertyChangedEventArgs(FilterContextProperty, FilterContext, currentFilterCaption));
    }

    /// <summary>
    ///     For internal use.
    /// </summary>
    public void AddFieldControl(UIElement element)
    {
        // No duplicate check; each call appends.
        _filterFieldControls.Add(element);
    }

    /// <summary>
    ///     Gets or sets the filter flyout.
    /// </summary>
    internal NorrorelFlyoutControl FilterFlyout { get; set; }

    /// <summary>
    ///     Support method to create filter flyout.
    /// </summary>
    protected void CreateFilterFlyout()
    {
        // Each call replaces the previous flyout, which stops being the button's Content.
        FilterFlyout = new NorrorelFlyoutControl();

        Content = FilterFlyout;

        // The flyout sits inside this button's Content, so the nearest NorrorelFilterButton
        // ancestor is this button, which becomes the placement target.
        var placementTargetBinding = new System.Windows.Data.Binding
        {
            RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode
                .FindAncestor)
            {
                AncestorLevel = 1,
                AncestorType = typeof(NorrorelFilterButton)
            }
        };
        FilterFlyout.SetBinding(DevExpress.Xpf.Editors.Flyout.Native.FlyoutBase.PlacementTargetProperty,
            placementTargetBinding);
        FilterFlyout.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        FilterFlyout.SetValue(FrameworkElement.MarginProperty, new Thickness(0));

        // Links the flyout's Content to FilterContent, so assigning FilterContent later shows that
        // content in the flyout.
        FilterFlyout.BindTo(ContentProperty, () => FilterContent, System.Windows.Data.BindingMode.TwoWay);

        // The path runs through Content, which holds the flyout, so the button's Command is the
        // flyout's OpenCommand and follows a flyout replaced by a later call.
        var binding = new System.Windows.Data.Binding
        {
            RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self),
            Path = new PropertyPath("Content.OpenCommand")
        };
        SetBinding(ButtonBase.CommandProperty, binding);
    }

    /// <summary>
    ///     Called from the <see cref="NorrorelImageButton.TranslateTokenProperty" />
    /// </summary>
    private static void TokenChangedCallback(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
    {
        var imageButton = (NorrorelFilterButton)dpo;
        // A token that is not a NorrorelTranslateToken, such as null, leaves the previous tooltip
        // in place.
        if (args.NewValue is NorrorelTranslateToken norrorelTranslateToken)
        {
            // A token that is not a NorrorelTranslateToken (for example null) leaves the previous
            // tooltip in place.
            imageButton.ToolTip = norrorelTranslateToken.TokenTranslatedValue;
        }
    }

    /// <summary>
    ///     Used internally.
    /// </summary>
    private object Content
    {
        // Within this class, reads and writes go straight to the base Content, which holds the
        // flyout.
        get => base.Content;
        set => base.Content = value;
    }

    /// <summary>
    ///     Gets or sets the filter content.
    /// </summary>
    public object FilterContent
    {
        get => GetValue(FilterContentProperty);
        set => SetValue(FilterContentProperty, value);
    }

    /// <summary>
    ///     Gets or sets the filter context.
    /// </summary>
    public NorrorelFilterDropdownContext FilterContext
    {
        get => (NorrorelFilterDropdownContext)GetValue(FilterContextProperty);
        set => SetValue(FilterContextProperty, value);
    }

    /// <summary>
    ///     Called from <see cref="FilterContextProperty" />
    /// </summary>
    private static void FilterContextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var context = e.NewValue;
        // Null or another type returns early, so the bindings and content built from the previous
        // context stay as they are.
        if (context is not NorrorelFilterDropdownContext filterDropdownContext)
        {
            return;
        }

        var filterButton = (NorrorelFilterButton)d;
        // One-way bindings keep the tooltip token, image and background in step with the context;
        // token changes then reach TokenChangedCallback.
        filterButton.BindTo(TranslateTokenProperty, () => filterDropdownContext.Tooltip,
            System.Windows.Data.BindingMode.OneWay);
        filterButton.BindTo(ImageProperty, () => filterDropdownContext.Image,
            System.Windows.Data.BindingMode.OneWay);
        filterButton.BindTo(BackgroundProperty, () => filterDropdownContext.BackgroundColor,
            System.Windows.Data.BindingMode.OneWay, new ConvertNorrorelColorToBrush());

        System.Windows.Controls.ContentControl contentControl;

        // A headerless context gets a plain content control; otherwise the header shows the
        // context's Caption.
        if (filterDropdownContext.IsHeaderless)
        {
            contentControl = new NorrorelContentControl();
        }
        else
        {
            contentControl = new Controls.NorrorelHeaderedContentControl();
            contentControl.HorizontalContentAlignment = HorizontalAlignment.Left;
            (contentControl as Controls.NorrorelHeaderedContentControl)!.TranslateToken = filterDropdownContext.Caption;
        }

        var mainGrid = new System.Windows.Controls.Grid();
        // Shared-size scope lets the VC1 and VC2 columns of each row's inner grid take the same
        // widths across rows.
        mainGrid.SetValue(System.Windows.Controls.Grid.IsSharedSizeScopeProperty, true);
        mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        });
        mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
        {
            Height = new GridLength(1, GridUnitType.Star)
        });

        // Index of the next free grid row; each placed child uses it and moves it on by one.
        var row = 0;

        // GroupBy keeps groups in order of each key's first appearance and fields in their
        // original order within a group.
        var groupsList = filterDropdownContext.FilterFields.GroupBy(f => f.FilterGroup);

        // The top separator takes row 0, the row definition added above.
        if (!filterDropdownContext.IsBorderless)
        {
            var line1 = new System.Windows.Controls.Border()
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Margin = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.Black
            };
            line1.SetValue(System.Windows.Controls.Grid.RowProperty, row++);
            mainGrid.Children.Add(line1);
        }

        foreach (var group in groupsList)
        {
            foreach (var field in group)
            {
                // One row definition is added per field, before the field's control claims row++.
                mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });

                switch (field.FieldType)
                {
                    // A text field shows only its semi-bold label; no input control or handler is
                    // created for it.
                    case NorrorelFilterDropdownFieldType.TextInput:
                        var label = new NorrorelLabel();
                        label.TranslateToken = field.Label;
                        label.Margin = new Thickness(1);
                        label.HorizontalAlignment = HorizontalAlignment.Left;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        System.Windows.Controls.TextBlock.SetFontSize(label, 12);
                        System.Windows.Controls.TextBlock.SetFontWeight(label, FontWeights.SemiBold);
                        label.SetValue(System.Windows.Controls.Grid.RowProperty, row++);
                        mainGrid.Children.Add(label);
                        break;

                    case NorrorelFilterDropdownFieldType.BoolInput:
                        var panel = new System.Windows.Controls.Grid();
                        panel.SetValue(System.Windows.Controls.Grid.IsSharedSizeScopeProperty, true);
                        panel.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star),
                            SharedSizeGroup = "VC1"
                        });
                        panel.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star),
                            SharedSizeGroup = "VC2"
                        });
                        panel.SetValue(System.Windows.Controls.Grid.RowProperty, row++);
                        // The checkbox sits in column 0 and its label in column 1; the handler is
                        // recorded so Unbind can remove it.
                        var lineInput = CreateFieldCheck(field);
                        lineInput.EditValueChanged += filterButton.CheckEdit_EditValueChanged;
                        filterButton.AddFieldControl(lineInput);
                        panel.Children.Add(lineInput);
                        var label1 = new NorrorelLabel();
                        label1.TranslateToken = field.Label;
                        label1.Margin = new Thickness(4, 1, 1, 1);
                        label1.HorizontalAlignment = HorizontalAlignment.Left;
                        label1.VerticalAlignment = VerticalAlignment.Center;
                        label1.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                        panel.Children.Add(label1);

                        mainGrid.Children.Add(panel);
                        break;

                    // A real RadioButton gives mutual exclusion within its group, while its
                    // template makes it look like a checkbox.
                    case NorrorelFilterDropdownFieldType.RadioButton:
                        var radioButtonGrid = new System.Windows.Controls.Grid();
                        radioButtonGrid.SetValue(System.Windows.Controls.Grid.IsSharedSizeScopeProperty, true);
                        radioButtonGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star),
                            SharedSizeGroup = "VC1"
                        });
                        radioButtonGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star),
                            SharedSizeGroup = "VC2"
                        });
                        radioButtonGrid.SetValue(System.Windows.Controls.Grid.RowProperty, row++);
                        var radioButton = new System.Windows.Controls.RadioButton();
                        // With a string FilterGroup, group "Status" on the button whose ObjectId
                        // is 3 gives group name "Status3".
                        radioButton.SetValue(System.Windows.Controls.RadioButton.GroupNameProperty, field.FilterGroup + filterButton.ObjectId);
                        radioButton.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                        // Tag carries the field so RadioButtonOnChecked can find it.
                        radioButton.SetValue(FrameworkElement.TagProperty, field);
                        radioButton.BindTo(ToggleButton.IsCheckedProperty, () => field.EditValue,
                            System.Windows.Data.BindingMode.TwoWay);
                        radioButton.Checked += filterButton.RadioButtonOnChecked;
                        // Each radio button gets its own sealed template built by
                        // CreateFieldCheckTemplate.
                        radioButton.Template = CreateFieldCheckTemplate();
                        filterButton.AddFieldControl(radioButton);
                        radioButtonGrid.Children.Add(radioButton);
                        var radioButtonLabel = new NorrorelLabel();
                        radioButtonLabel.TranslateToken = field.Label;
                        radioButtonLabel.Margin = new Thickness(4, 1, 1, 1);
                        radioButtonLabel.HorizontalAlignment = HorizontalAlignment.Left;
                        radioButtonLabel.VerticalAlignment = VerticalAlignment.Center;
                        radioButtonLabel.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
                        radioButtonGrid.Children.Add(radioButtonLabel);

                        mainGrid.Children.Add(radioButtonGrid);
                        break;

                    default:
                        // Any other field type stops the build; FilterContent keeps its previous
                        // value because the grid is never assigned.
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Trace: a bordered context with one group of two fields has 4 row definitions
            // (initial, two fields, this one) and fills rows 0 to 3 with separator, fields and
            // separator. Borderless, the fields take rows 0 and 1 and the other rows stay empty.
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            // A separator follows each group when the context is bordered.
            if (!filterDropdownContext.IsBorderless)
            {
                var line = new System.Windows.Controls.Border();
                line.BorderThickness = new Thickness(0, 0, 0, 1);
                line.Margin = new Thickness(1);
                line.BorderBrush = System.Windows.Media.Brushes.Black;
                line.SetValue(System.Windows.Controls.Grid.RowProperty, row++);
                mainGrid.Children.Add(line);
            }
        }

        contentControl.Content = mainGrid;
        // Through the binding made in CreateFilterFlyout, this puts the grid into the flyout.
        filterButton.FilterContent = contentControl;
    }

    /// <summary>
    ///     Helping to bind whatever controls.
    /// </summary>
    public void RadioButtonOnChecked(object sender, RoutedEventArgs e)
    {
        // Checked fires only when a radio button becomes checked, not when another in its group
        // unchecks it.
        if (sender is not System.Windows.Controls.RadioButton radioButton)
        {
            return;
        }

        if (radioButton.Tag is not NorrorelFilterDropdownField field)
        {
            return;
        }

        // Radio edits report a single FilterArgs through OnFilterFieldUserEdited, with IsChecked
        // serialized by ToJson.
        field.OnFilterFieldUserEdited?.Invoke(new FilterArgs(field.FieldName, radioButton.IsChecked.ToJson()));
        // Marks the Checked event handled so it does not bubble further.
        e.Handled = true;
    }

    /// <summary>
    ///     Helping to bind whatever controls.
    /// </summary>
    public void CheckEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        if (sender is not BaseEdit edit)
        {
            return;
        }

        // Only editors created by CreateFieldCheck carry a field in Tag.
        var field = edit.Tag as NorrorelFilterDropdownField;
        if (field == null)
        {
            return;
        }

        // A value that is not a bool, such as null for an indeterminate state, is ignored.
        if (e.NewValue is not bool)

        {
            return;
        }

        // Unlike radio buttons, checkbox edits report a list: each field that
        // GetSelectionForBoolFieldAnd returns from the current FilterContext becomes a FilterArgs
        // with its EditValue as JSON, passed to OnFilterFieldsUserEdited.
        field.OnFilterFieldsUserEdited?.Invoke(FilterContext.GetSelectionForBoolFieldAnd(field).Select(f =>
                new FilterArgs(f.FieldName, f.EditValue.ToJson()))
            .ToList());
        e.Handled = true;
    }

    /// <summary>
    ///     Helping to create fields.
    /// </summary>
    private static Controls.NorrorelCheckBox CreateFieldCheck(NorrorelFilterDropdownField field)
    {
        Controls.NorrorelCheckBox check = new();
        check.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
        check.Margin = new Thickness(1);
        check.HorizontalAlignment = HorizontalAlignment.Left;
        check.VerticalAlignment = VerticalAlignment.Center;
        // Tag is how CheckEdit_EditValueChanged finds the field behind the checkbox.
        check.Tag = field;
        // Two-way, so ticking the box writes back to field.EditValue and changes to the field show
        // in the box.
        check.BindTo(CheckEdit.EditValueProperty, () => field.EditValue, System.Windows.Data.BindingMode.TwoWay);
        return check;
    }

    /// <summary>
    ///     Helping to create fields.
    /// </summary>
    private static System.Windows.Controls.ControlTemplate CreateFieldCheckTemplate()
    {
        var radioButtonTemplate = new System.Windows.Controls.ControlTemplate(typeof(System.Windows.Controls.RadioButton));

        // The radio button's whole visual tree is a single NorrorelCheckBox set to act as a radio
        // button.
        var contentPresenterFactory = new FrameworkElementFactory(typeof(Controls.NorrorelCheckBox));
        contentPresenterFactory.SetValue(MarginProperty, new Thickness(1));
        contentPresenterFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
        contentPresenterFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        contentPresenterFactory.SetValue(Controls.NorrorelCheckBox.ActAsRadioButtonProperty, true);
        // Two-way TemplatedParent binding ties the checkbox's IsChecked to the radio button's, so
        // clicks on the checkbox check the radio button and raise its Checked event.
        var radioButtonBinding = new System.Windows.Data.Binding("IsChecked")
        {
            RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent,
            Mode = System.Windows.Data.BindingMode.TwoWay
        };
        contentPresenterFactory.SetBinding(DevExpress.Xpf.Editors.CheckEdit.IsCheckedProperty, radioButtonBinding);

        radioButtonTemplate.VisualTree = contentPresenterFactory;
        // Sealing locks the template before it is assigned; each call builds a new template.
        radioButtonTemplate.Seal();
        return radioButtonTemplate;
    }
}
