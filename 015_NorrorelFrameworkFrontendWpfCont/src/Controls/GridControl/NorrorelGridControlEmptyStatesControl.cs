/*
 * Shows an empty-state panel for a NorrorelGridControlBase that has no rows to display. The panel
 * has an image, a title, a description and a row of buttons. Setting NoRecordsControl binds
 * EmptyStatesManager to the grid context's manager and subscribes to that control's NoRecords
 * change. Each change calls UpdateState, which clears the panel while data is loading or absent
 * and builds it when it is first needed. UpdateState then asks the manager to pick the current
 * state, passing whether a filter or search is active. Every built element binds to the manager's
 * CurrentState, so a new state updates the existing panel without rebuilding it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;

public class NorrorelGridControlEmptyStatesControl : NorrorelUserControl
{
    /// <summary>
    /// Changing this property moves the NoRecords subscription and the manager binding from the old
    /// control to the new one in ParentNoRecordsControlChangedCallback.
    /// </summary>
    public static readonly DependencyProperty NoRecordsControlProperty = DependencyProperty.Register(
        nameof(NoRecordsControl),
        typeof(NoRecordsControl),
        typeof(NorrorelGridControlEmptyStatesControl),
        new PropertyMetadata(null, ParentNoRecordsControlChangedCallback));

    /// <summary>
    /// Filled by the one-way binding made in ParentNoRecordsControlChangedCallback; UpdateState and
    /// the bindings created in ApplyContent both read it.
    /// </summary>
    public static readonly DependencyProperty EmptyStatesManagerProperty = DependencyProperty.Register(
        nameof(EmptyStatesManager),
        typeof(IManageGridControlEmptyStates),
        typeof(NorrorelGridControlEmptyStatesControl),
        new PropertyMetadata(null));

    /// <summary>
    /// Builds the visual tree in code. Image size and font sizes are read once from
    /// manager.ViewSize, while texts, image and buttons stay bound to CurrentState, so only a
    /// cleared Content picks up a different size.
    /// </summary>
    private void ApplyContent(IManageGridControlEmptyStates manager)
    {
        var stackPanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // Keeps the panel's DataContext on the current state object as it changes.
        stackPanel.BindTo(DataContextProperty, () => EmptyStatesManager.CurrentState);

        var image = new NorrorelImageControl
        {
            Margin = new Thickness(5),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        image.BindTo(NorrorelImageControl.ImageProperty, () => EmptyStatesManager.CurrentState.Image, BindingMode.OneWay);
        // ImageSize is set once rather than bound, so it reflects the ViewSize at build time.
        image.SetValue(NorrorelImageControl.ImageSizeProperty, EmptyViewSizeConverter.ToNorrorelImageSize(manager.ViewSize));

        stackPanel.Children.Add(image);

        var titleLabel = new NorrorelLabel
        {
            Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Center, FontWeight = FontWeights.Bold,
            FontSize = EmptyViewSizeConverter.ToTitleFontSize(manager.ViewSize)
        };
        titleLabel.BindTo(NorrorelLabel.TranslateTokenProperty, () => EmptyStatesManager.CurrentState.Title, BindingMode.OneWay);

        stackPanel.Children.Add(titleLabel);

        var descriptionLabel = new NorrorelLabel
        {
            Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Center, FontSize = EmptyViewSizeConverter.ToDescriptionFontSize(manager.ViewSize)
        };
        descriptionLabel.BindTo(NorrorelLabel.TranslateTokenProperty, () => EmptyStatesManager.CurrentState.Description, BindingMode.OneWay);

        stackPanel.Children.Add(descriptionLabel);

        var dialogItemsControl = new ItemsControl
        {
            Margin = new Thickness(5),
            HorizontalAlignment = HorizontalAlignment.Center
        };

        // Create an ItemsPanel using StackPanel
        var itemsPanelTemplate = new FrameworkElementFactory(typeof(StackPanel));
        // Lays the buttons out side by side instead of the ItemsControl's default vertical stack.
        itemsPanelTemplate.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        dialogItemsControl.ItemsPanel = new ItemsPanelTemplate(itemsPanelTemplate);

        // The path starts at this control (Source = this), so the list follows a change of manager
        // as well as of CurrentState; nameof on CurrentState.Buttons yields only "Buttons".
        dialogItemsControl.SetBinding(ItemsControl.ItemsSourceProperty,
            new Binding($"{nameof(EmptyStatesManager)}.{nameof(EmptyStatesManager.CurrentState)}.{nameof(EmptyStatesManager.CurrentState.Buttons)}")
            {
                Source = this
            });

        // Each DialogButton becomes a NorrorelRoundedButton, and the template's bindings resolve
        // against that item, which is the generated button's DataContext.
        var itemTemplateFactory = new FrameworkElementFactory(typeof(NorrorelRoundedButton));
        itemTemplateFactory.SetBinding(NorrorelRoundedButton.ColorStyleProperty, new Binding(nameof(DialogButton.ColorStyle)));
        itemTemplateFactory.SetBinding(IsEnabledProperty, new Binding(nameof(DialogButton.IsEnabled)));
        itemTemplateFactory.SetBinding(NorrorelRoundedButton.TranslateTokenProperty, new Binding(nameof(DialogButton.Token)));
        itemTemplateFactory.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(DialogButton.Command)));
        itemTemplateFactory.SetBinding(Button.IsDefaultProperty, new Binding(nameof(DialogButton.IsDefault)));
        itemTemplateFactory.SetBinding(Button.IsCancelProperty, new Binding(nameof(DialogButton.IsCancel)));

        // Create a DataTemplate to use for the ItemTemplate
        var dataTemplate = new DataTemplate(typeof(DialogButton))
        {
            VisualTree = itemTemplateFactory
        };

        dialogItemsControl.ItemTemplate = dataTemplate;

        stackPanel.Children.Add(dialogItemsControl);

        Content = stackPanel;
    }

    private static void ParentNoRecordsControlChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var parent = (NorrorelGridControlEmptyStatesControl)d;

        // Detaching from the old control first stops a replaced NoRecordsControl from still
        // calling UpdateState on this instance.
        if (e.OldValue is NoRecordsControl noRecordsControlOld)
        {
            noRecordsControlOld.PropertyChanged -= parent.ParentNoRecordsControl_PropertyChanged;
            parent.UnBindFrom(EmptyStatesManagerProperty);
        }

        if (e.NewValue is NoRecordsControl noRecordsControlNew)
        {
            var dataControl = noRecordsControlNew.DataControl;
            var noRecordsGrid = dataControl as NorrorelGridControlBase;
            // Only grids derived from NorrorelGridControlBase supply an empty-states manager. For
            // any other data control nothing is bound or subscribed.
            if (noRecordsGrid != null)
            {
                // The binding is made before UpdateState, which skips building and state selection
                // while EmptyStatesManager is null.
                parent.BindTo(EmptyStatesManagerProperty, () => noRecordsGrid.GridContext.EmptyStatesManager, BindingMode.OneWay);

                noRecordsControlNew.PropertyChanged += parent.ParentNoRecordsControl_PropertyChanged;
                parent.UpdateState();
            }
        }
    }

    private void ParentNoRecordsControl_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only NoRecords changes trigger a refresh; other property notifications are ignored.
        if (e.PropertyName != nameof(NoRecordsControl.NoRecords))
        {
            return;
        }

        UpdateState();
    }

    private void UpdateState()
    {
        // While the loading panel is shown or no items source is set, the panel is removed; the
        // next update after loading rebuilds it through ApplyContent.
        if (NoRecordsControl.DataControl.ShowLoadingPanel ||
            NoRecordsControl.DataControl.ItemsSource == null)
        {
            //base visual not to display emptyStateControl, when grid data is beeing loaded
            Content = null;
            return;
        }

        if (EmptyStatesManager != null)
        {
            // Content is built only once a manager exists and data is present, and it is reused
            // until a loading phase clears it.
            if (Content == null)
            {
                ApplyContent(EmptyStatesManager);
            }

            if (NoRecordsControl.DataControl is NorrorelGridControlBase gridControlBase)
            {
                // A single visible row still counts as empty when NewItemRowPosition is anything
                // but None. Example: VisibleRowCount 1 with a position set picks a state, while
                // VisibleRowCount 1 with None leaves the current state as it is.
                if (gridControlBase.VisibleRowCount == 0 || (gridControlBase.VisibleRowCount == 1 &&
                                                             gridControlBase.GridContext.NewItemRowPosition != NorrorelNewItemRowPosition.None))
                {
                    // A filter string, the view's search text or, for a NorrorelLookUpGridControl,
                    // its LookupEditSearchText each count as an active filter.
                    var hasFilter = !string.IsNullOrEmpty(gridControlBase.FilterString) || !string.IsNullOrEmpty(gridControlBase.View.SearchString);

                    if (hasFilter == false)
                    {
                        if (gridControlBase is NorrorelLookUpGridControl lookUpGrid)
                        {
                            hasFilter = !string.IsNullOrEmpty(lookUpGrid.LookupEditSearchText);
                        }
                    }

                    // When no DetermineCurrentState delegate is set, the call is skipped and
                    // CurrentState stays as it was.
                    EmptyStatesManager.DetermineCurrentState?.Invoke(gridControlBase.GridContext, hasFilter);
                }
            }
        }
    }

    public NoRecordsControl NoRecordsControl
    {
        get => (NoRecordsControl)GetValue(NoRecordsControlProperty);
        set => SetValue(NoRecordsControlProperty, value);
    }

    public IManageGridControlEmptyStates EmptyStatesManager
    {
        get => (IManageGridControlEmptyStates)GetValue(EmptyStatesManagerProperty);
        set => SetValue(EmptyStatesManagerProperty, value);
    }
}
