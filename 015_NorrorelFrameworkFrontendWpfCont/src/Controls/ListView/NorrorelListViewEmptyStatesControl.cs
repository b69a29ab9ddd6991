/*
 * Shows a list's empty state. Once an IManageListViewEmptyStates is assigned, it builds a centered
 * vertical panel with an image, a bold title, a description and a horizontal row of rounded
 * buttons, all bound to the manager's CurrentState. Image and font sizes are read from the
 * manager's ViewSize only when the content is built. Each time the manager is set, and each time
 * the control becomes visible, the manager's DetermineCurrentState delegate is invoked so
 * CurrentState is refreshed before it is shown.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.ListView.EmptyStates;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.ListView;

/// <summary>
/// Represents a control that displays when there are no items available in a list.
/// </summary>
public class NorrorelListViewEmptyStatesControl : NorrorelUserControl
{
    public NorrorelListViewEmptyStatesControl()
    {
        IsVisibleChanged += NorrorelNoItemsControl_IsVisibleChanged;
    }

    /// <summary>
    /// Builds a new tree and replaces Content on each call. Sizes come from the manager argument,
    /// while bindings go through the EmptyStatesManager property, so a later change of ViewSize has
    /// no effect until another manager is assigned.
    /// </summary>
    private void ApplyContent(IManageListViewEmptyStates manager)
    {
        // Add a wrapping stackpanel
        var wrappingStackPanel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical, VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Center };

        //add datacontext to the stackpanel
        BindingExtension.BindTo(wrappingStackPanel, DataContextProperty, () => EmptyStatesManager.CurrentState, System.Windows.Data.BindingMode.TwoWay);

        // Add an image
        var image = new NorrorelImageControl { Margin = new Thickness(5), HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
        BindingExtension.BindTo(image, NorrorelImageControl.ImageProperty, () => EmptyStatesManager.CurrentState.Image, System.Windows.Data.BindingMode.OneWay);
        image.ImageSize = EmptyViewSizeConverter.ToNorrorelImageSize(manager.ViewSize);
        wrappingStackPanel.Children.Add(image);

        // Add a title
        var title = new NorrorelLabel { Margin = new Thickness(5), HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
        title.FontWeight = FontWeights.Bold;
        title.FontSize = EmptyViewSizeConverter.ToTitleFontSize(manager.ViewSize);
        BindingExtension.BindTo(title, NorrorelLabel.TranslateTokenProperty, () => EmptyStatesManager.CurrentState.Title, System.Windows.Data.BindingMode.OneWay);
        wrappingStackPanel.Children.Add(title);

        // Add a description label
        var description = new NorrorelLabel { Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Center };
        BindingExtension.BindTo(description, NorrorelLabel.TranslateTokenProperty, () => EmptyStatesManager.CurrentState.Description, System.Windows.Data.BindingMode.OneWay);
        description.FontSize = EmptyViewSizeConverter.ToDescriptionFontSize(manager.ViewSize);
        wrappingStackPanel.Children.Add(description);

        // Add the buttons
        var buttonsItemsControl = new ItemsControl { Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Center };
        FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
        stackPanelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        buttonsItemsControl.ItemsPanel = new ItemsPanelTemplate(stackPanelFactory);

// Each DialogButton in CurrentState.Buttons becomes a NorrorelRoundedButton whose color, enabled
// state, text token, command and default or cancel role are bound to that button's properties.
FrameworkElementFactory dataTemplate = new FrameworkElementFactory(typeof(NorrorelRoundedButton));
        dataTemplate.SetBinding(NorrorelRoundedButton.ColorStyleProperty, new System.Windows.Data.Binding("ColorStyle"));
        dataTemplate.SetBinding(NorrorelRoundedButton.IsEnabledProperty, new System.Windows.Data.Binding("IsEnabled"));
        dataTemplate.SetBinding(NorrorelRoundedButton.TranslateTokenProperty, new System.Windows.Data.Binding("Token"));
        dataTemplate.SetBinding(NorrorelRoundedButton.CommandProperty, new System.Windows.Data.Binding("Command"));
        dataTemplate.SetBinding(NorrorelRoundedButton.IsDefaultProperty, new System.Windows.Data.Binding("IsDefault"));
        dataTemplate.SetBinding(NorrorelRoundedButton.IsCancelProperty, new System.Windows.Data.Binding("IsCancel"));

        DataTemplate template = new DataTemplate(typeof(Norrorel.Framework.Frontend.Classes.DialogButton));
        template.VisualTree = dataTemplate;

        buttonsItemsControl.ItemTemplate = template;
        // The path runs from this control through the manager, so the button row follows changes
        // of CurrentState or its Buttons when those raise change notifications.
        buttonsItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("EmptyStatesManager.CurrentState.Buttons") { Source = this });

        wrappingStackPanel.Children.Add(buttonsItemsControl);

        // Set the content
        Content = wrappingStackPanel;
    }

    /// <summary>
    /// DependencyProperty for EmptyStateManager.
    /// </summary>
    public static readonly DependencyProperty EmptyStatesManagerProperty =
        DependencyProperty.Register(
            "EmptyStatesManager",
            typeof(IManageListViewEmptyStates),
            typeof(NorrorelListViewEmptyStatesControl),
            new PropertyMetadata(null, EmptyStatesManagerChangedCallback)
        );

    /// <summary>
    /// Only a non-null manager rebuilds the content and refreshes the state; setting null leaves
    /// the previous content in place.
    /// </summary>
    private static void EmptyStatesManagerChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (NorrorelListViewEmptyStatesControl)d;

        if (e.NewValue is IManageListViewEmptyStates manager)
        {
            control.ApplyContent(manager);
            control.UpdateState();
        }
    }

    /// <summary>
    /// Gets or sets the class responsible for determining what view to render when there are no items.
    /// </summary>
    public IManageListViewEmptyStates EmptyStatesManager
    {
        get => (IManageListViewEmptyStates)GetValue(EmptyStatesManagerProperty);
        set => SetValue(EmptyStatesManagerProperty, value);
    }

    /// <summary>
    /// Occurs when the visibility of the control has been changed.
    /// </summary>
    private void NorrorelNoItemsControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Refreshes the state each time the control becomes visible, for example when the list's
        // empty-state template is swapped in; hiding it does nothing.
        if (e.NewValue is bool visibility && visibility)
        {
            UpdateState();
        }
    }

    /// <summary>
    /// Invokes the manager that will determine what the 'no items' current state is.
    /// </summary>
    private void UpdateState()
    {
        // Either the manager or its delegate may be null, and then nothing happens.
        EmptyStatesManager?.DetermineCurrentState?.Invoke();
    }
}
