/*
 * Builds a wizard's whole layout in code each time an IWizardContext is assigned to the control,
 * replacing whatever content was there before. The context becomes the DataContext of the
 * generated grid, so pages, progress, messages, button texts and enabled flags bind to it. The
 * navigation, cancel, finish and page-jump commands are bound to dependency properties on the
 * control itself, so the host has to supply them. Plugins exposed by the context add buttons
 * between the previous and next buttons. Plugins that define a key also add shortcuts to the
 * control's InputBindings, and those shortcuts are tracked so the next rebuild removes them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Wizard;

/// <summary>
/// Has no XAML template. All visible content is produced by BuildVisualTree, so layout changes
/// belong there.
/// </summary>
public class WizardControl : NorrorelUserControl
{
    /// <summary>
    /// The change callback rebuilds the tree on every assignment, including assigning a different
    /// context. A null value only clears Content.
    /// </summary>
    public static readonly DependencyProperty WizardContextProperty =
        DependencyProperty.Register(nameof(WizardContext), typeof(IWizardContext), typeof(WizardControl),
            new PropertyMetadata(null, OnWizardContextChanged));

    private static void OnWizardContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        BuildVisualTree((WizardControl)d, (IWizardContext?)e.NewValue);

    /// <summary>
    /// Shared by all instances. Maps the context's WarningsVisible flag to one of two brushes,
    /// built from NorrorelColor.Warning and NorrorelColor.Error, for the message text.
    /// </summary>
    private static readonly IValueConverter _showWarningsToMessageColorConverter =
        new ConvertBoolToBrush(NorrorelColor.Warning, NorrorelColor.Error);

    /// <summary>
    /// Shared by all instances. Picks the message icon from WarningsVisible, using the same flag as
    /// the text colour so icon and text always agree.
    /// </summary>
    private static readonly IValueConverter _showWarningsToUserMessageImageConverter =
        new ConvertBoolToNorrorelImage(NorrorelImage.WarningColor, NorrorelImage.Cancel);

    /// <summary>
    /// Only the key bindings created for plugins by the last build. Keeping them lets a rebuild
    /// remove exactly these from InputBindings without touching bindings added elsewhere.
    /// </summary>
    private readonly List<KeyBinding> _pluginKeyBindings = new();

    private static void BuildVisualTree(WizardControl wizardControl, IWizardContext? wizardContext)
    {
        // Runs before the null check, so clearing the context also drops the old plugin shortcuts.
        // The list is emptied afterwards so nothing is removed twice.
        foreach (var oldKeyBinding in wizardControl._pluginKeyBindings)
            wizardControl.InputBindings.Remove(oldKeyBinding);
        wizardControl._pluginKeyBindings.Clear();

        if (wizardContext == null)
        {
            wizardControl.Content = null;
            return;
        }

        // Main Border
        var mainBorder = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            BorderBrush = NorrorelColor.LightGray.ToSolidColorBrush()
        };

        // ------------------------------------------------
        // main grid 
        // ------------------------------------------------
        var mainGrid = new Grid();
        // Inside the change callback the property already holds the new value, so this is the same
        // object as wizardContext. Every Binding below without an explicit Source resolves against
        // it through the inherited DataContext.
        mainGrid.SetValue(DataContextProperty, wizardControl.WizardContext);

        // Column 0 sizes to the side panel. The star column gives the rest of the width to the
        // page area.
        mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        mainGrid.ColumnDefinitions.Add(new ColumnDefinition());

        // ------------------------------------------------
        // left sidepanel border 
        // ------------------------------------------------
        var sidepanelBorder = new Border
        {
            BorderThickness = new Thickness(0, 0, 1, 0),
            BorderBrush = NorrorelColor.LightGray.ToSolidColorBrush()
        };
        sidepanelBorder.SetValue(Grid.ColumnProperty, 0);

        // ------------------------------------------------
        // left sidepanel grid 
        // ------------------------------------------------
        var sidepanelGrid = new Grid();
        sidepanelBorder.Child = sidepanelGrid;
        // The progress bar gets the star row and fills the panel's height. The expander button
        // sits below it at its natural height.
        sidepanelGrid.RowDefinitions.Add(new RowDefinition());
        sidepanelGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // ------------------------------------------------
        // left sidepanel - progressbar
        // ------------------------------------------------
        var progressBarControl = new WizardProgressBar(wizardContext!)
        {
            Padding = new Thickness(20)
        };

        // bindings
        progressBarControl.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(@"Pages"));
        // The page-jump command comes from the control's own GoToPageCommand property, not from
        // the context, because the Source is the control.
        progressBarControl.SetBinding(WizardProgressBar.GoToPageCommandProperty,
            new Binding(@"GoToPageCommand") { Source = wizardControl });
        progressBarControl.SetBinding(WizardProgressBar.IsProgressBarCollapsedProperty,
            new Binding(@"IsProgressBarCollapsed"));
        progressBarControl.SetValue(IsTabStopProperty, false);

        progressBarControl.SetValue(Grid.RowProperty, 0);
        sidepanelGrid.Children.Add(progressBarControl);

        // ------------------------------------------------
        // left sidepanel - adifoexpander button
        // ------------------------------------------------
        var norrorelExpanderControl = new NorrorelExpanderButton();

        // bindings
        norrorelExpanderControl.SetBinding(NorrorelExpanderButton.IsExpandedProperty,
            new Binding("IsProgressBarCollapsed") { Converter = new ConvertBoolToInverse(), Mode = BindingMode.TwoWay });

        // design
        norrorelExpanderControl.SetValue(MarginProperty, new Thickness(20, 0, 0, 25));

        // properties
        norrorelExpanderControl.SetValue(IsTabStopProperty, false);
        // IsExpanded is bound two-way through an inverting converter. Expanding the button writes
        // false to IsProgressBarCollapsed on the context, and collapsing it writes true. The
        // progress bar reads the same property.
        norrorelExpanderControl.SetValue(Grid.RowProperty, 1);

        sidepanelGrid.Children.Add(norrorelExpanderControl);

        // Rows from top to bottom: current page (takes the spare height), message area (auto) and
        // button bar (auto).
        var rightGrid = new Grid { Margin = new Thickness(10) };
        rightGrid.SetValue(Grid.ColumnProperty, 1);
        rightGrid.RowDefinitions.Add(new RowDefinition());
        rightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var headeredContent = new NorrorelHeaderedContentControl();
        headeredContent.SetValue(Grid.RowProperty, 0);
        // The headered control gets the current page as its view model, so switching pages in the
        // context swaps the displayed content without a rebuild.
        headeredContent.SetBinding(NorrorelHeaderedContentControl.ViewModelProperty, new Binding("CurrentPage"));

        var contextBinding = new PriorityBinding
        {
            FallbackValue = null,
            Bindings =
            {
                new Binding("CurrentPage.CurrentView")
                {
                    FallbackValue = null
                }
            }
        };
        // Caliburn.Micro's View.Context chooses which context-specific view is located for the
        // model. When CurrentPage or its CurrentView cannot be resolved, the fallback supplies
        // null.
        headeredContent.SetBinding(View.ContextProperty, contextBinding);
        headeredContent.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("CurrentPage.Header"));
        // Design
        headeredContent.SetValue(NorrorelHeaderedContentControl.HeaderAlignmentProperty, HorizontalAlignment.Left);
        // Fixed header styling: an 18-point header on a transparent background with no border, and
        // a gap of 25 between header and content.
        headeredContent.SetValue(NorrorelHeaderedContentControl.HeaderFontSizeProperty, (double)18);
        headeredContent.SetValue(NorrorelHeaderedContentControl.ContentMarginProperty, new Thickness(0, 25, 10, 10));
        headeredContent.SetValue(NorrorelHeaderedContentControl.HeaderMarginProperty, new Thickness(0));
        headeredContent.SetValue(NorrorelHeaderedContentControl.HeaderBorderThicknessProperty, new Thickness(0));
        headeredContent.SetValue(NorrorelHeaderedContentControl.HeaderBackgroundColorProperty,
            NorrorelColor.Transparent);

        // Alignment
        headeredContent.SetValue(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
        headeredContent.SetValue(VerticalContentAlignmentProperty, VerticalAlignment.Stretch);

        // Properties
        headeredContent.SetValue(IsTabStopProperty, false);

        rightGrid.Children.Add(headeredContent);

        // -------------------------------------------------
        // Error messages
        // -------------------------------------------------
        var warningsGrid = new Grid();
        // Message area in row 1: an auto column holds the icon and a star column holds the
        // scrollable list.
        warningsGrid.SetValue(Grid.RowProperty, 1);
        warningsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        warningsGrid.ColumnDefinitions.Add(new ColumnDefinition());
        warningsGrid.SetValue(MarginProperty, new Thickness(15, 10, 10, 10));
        var warningsMultiBinding = new MultiBinding
        {
            Converter = new ConvertToMessageVisibility()
        };
        warningsMultiBinding.Bindings.Add(new Binding("ShowUserMessages"));
        warningsMultiBinding.Bindings.Add(new Binding("WarningsVisible"));
        warningsMultiBinding.Bindings.Add(new Binding("CurrentPage.Warnings.Count"));
        warningsMultiBinding.Bindings.Add(new Binding("CurrentPage.Errors.Count"));
        // Visibility is computed from four inputs together: the ShowUserMessages switch, the
        // warnings flag, and the warning and error counts of the current page. Binding the Count
        // paths makes the converter re-run as messages are added or removed.
        warningsGrid.SetBinding(UIElement.VisibilityProperty, warningsMultiBinding);

        var messageImage = new NorrorelImageControl();
        messageImage.SetValue(Grid.ColumnProperty, 0);

        messageImage.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        messageImage.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        messageImage.SetValue(NorrorelImageControl.ImageSizeProperty, NorrorelImageSize.ImageSize32);
        // ImageSize32 fixes the icon size, and the icon is centred beside the list.
        messageImage.SetBinding(NorrorelImageControl.ImageProperty,
            new Binding("WarningsVisible") { Converter = _showWarningsToUserMessageImageConverter });

        var messageItemsControl = new ItemsControl();
        messageItemsControl.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        var messageValuesBinding = new MultiBinding
        {
            Converter = new ConvertBoolToDynamicObject()
        };
        messageValuesBinding.Bindings.Add(new Binding("WarningsVisible"));
        messageValuesBinding.Bindings.Add(new Binding("CurrentPage.Warnings"));
        messageValuesBinding.Bindings.Add(new Binding("CurrentPage.Errors"));

        // The converter receives WarningsVisible and both message lists and returns the collection
        // that is shown. Because the lists themselves are bound, a page change re-evaluates the
        // source.
        messageItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, messageValuesBinding);
        // Each message item must expose a TokenTranslatedValue property. Otherwise the entries
        // render without text.
        messageItemsControl.SetValue(ItemsControl.DisplayMemberPathProperty, "TokenTranslatedValue");
        messageItemsControl.SetBinding(ForegroundProperty,
            new Binding("WarningsVisible") { Converter = _showWarningsToMessageColorConverter });
        messageItemsControl.SetValue(MarginProperty, new Thickness(10, 0, 0, 0));
        messageItemsControl.SetValue(IsTabStopProperty, false);
        var messageScrollViewer = new ScrollViewer();

        messageScrollViewer.SetValue(Grid.ColumnProperty, 1);
        // The height limit comes from MaxHeightErrorsList on the control (default 60). Longer
        // lists scroll inside the area instead of pushing the button bar down.
        messageScrollViewer.SetBinding(MaxHeightProperty,
            new Binding("MaxHeightErrorsList") { Source = wizardControl });
        messageScrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty,
            ScrollBarVisibility.Auto);
        messageScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        messageScrollViewer.SetValue(ContentControl.ContentProperty, messageItemsControl);

        warningsGrid.Children.Add(messageImage);
        warningsGrid.Children.Add(messageScrollViewer);

        rightGrid.Children.Add(warningsGrid);

        // -------------------------------
        // Buttons
        // -------------------------------
        var hasPlugin = wizardContext!.HasPlugin;

        // Columns: 0 for cancel, 1 for previous, 2 as a star spacer that pushes the rest to the
        // right, then one auto column per plugin, then two auto columns for next and finish. With
        // two plugins this gives seven columns, so next lands in column 5 and finish in column 6.
        var buttonsGrid = new Grid();
        buttonsGrid.SetValue(Grid.RowProperty, 2);
        buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition());

        // own column for each plugin
        if (hasPlugin)
            for (var i = 0; i < wizardContext.Plugins.Count; i++)
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // These two auto columns hold next and finish.
        buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        buttonsGrid.SetValue(MarginProperty, new Thickness(10));

        var cancelButton = new NorrorelRoundedButton();
        cancelButton.SetBinding(NorrorelRoundedButton.TranslateTokenProperty, new Binding("CancelButtonText"));
        cancelButton.SetBinding(IsEnabledProperty, new Binding("IsCancelEnabled"));
        cancelButton.SetBinding(ButtonBase.CommandProperty, new Binding("CancelCommand") { Source = wizardControl });
        // Cancel is added even for single-page wizards. Its enabled state comes from
        // IsCancelEnabled on the context, and its action from the control's CancelCommand.
        cancelButton.SetValue(Grid.ColumnProperty, 0);
        buttonsGrid.Children.Add(cancelButton);

        // Single-page wizards get no previous button. Column 1 stays in the grid, but as an empty
        // auto column it takes no width.
        if (!wizardContext.SinglePageWizard)
        {
            var previousButton = new NorrorelRoundedButton();
            previousButton.SetBinding(NorrorelRoundedButton.TranslateTokenProperty, new Binding("PreviousButtonText"));
            previousButton.SetValue(NorrorelRoundedButton.LeftImageProperty, NorrorelImage.MoveLeft_Blue);
            previousButton.SetBinding(IsEnabledProperty, new Binding("IsPreviousEnabled"));
            previousButton.SetBinding(ButtonBase.CommandProperty,
                new Binding("GoToPreviousCommand") { Source = wizardControl });
            previousButton.SetValue(Grid.ColumnProperty, 1);
            buttonsGrid.Children.Add(previousButton);
        }

        // dynamic binding in plugins
        if (hasPlugin)
        {
            // create plugin button style
            var pluginButtonStyle = new Style(typeof(NorrorelRoundedButton),
                wizardControl.FindResource("NorrorelPluginButton") as Style);
            // The plugin style derives from the NorrorelPluginButton resource. FindResource throws
            // if no such resource is reachable from the control, so that resource has to be
            // available whenever a context with plugins is assigned.
            pluginButtonStyle.Setters.Add(new Setter { Property = MarginProperty, Value = new Thickness(5) });
            pluginButtonStyle.Setters.Add(new Setter { Property = HeightProperty, Value = 30D });
            foreach (var norrorelWizardPlugin in wizardContext.Plugins)
            {
                var pluginButton = new NorrorelRoundedButton();
                // The text token is copied once at build time rather than bound, so it is fixed
                // until the next rebuild.
                pluginButton.SetValue(NorrorelRoundedButton.TranslateTokenProperty, norrorelWizardPlugin.ButtonText);
                pluginButton.SetValue(ToolTipProperty, null);
                // Columns 3 and up are the plugin columns, so a plugin with Sequence 1 goes to
                // column 3, the first one after the spacer. The order of buttons follows Sequence,
                // not the order of the Plugins collection.
                pluginButton.SetValue(Grid.ColumnProperty, 2 + norrorelWizardPlugin.Sequence);
                pluginButton.SetValue(StyleProperty, pluginButtonStyle);

                // Each plugin button's visibility follows that plugin's own IsVisible flag,
                // converted to Visible or Collapsed.
                pluginButton.SetBinding(VisibilityProperty,
                    new Binding("IsVisible")
                    {
                        Source = norrorelWizardPlugin, Converter = new BooleanToVisibilityConverter()
                    });

                var pluginCommand = norrorelWizardPlugin.ToCommand(new CommandBuilder());
                // A shortcut is registered only for plugins with a key. The same command object
                // backs both the key gesture and the button, so both trigger the same action.
                if (norrorelWizardPlugin.Key != Key.None)
                {
                    var keyBinding = new KeyBinding(pluginCommand, pluginCommand.ToKeyGesture());
                    wizardControl.InputBindings.Add(keyBinding);
                    wizardControl._pluginKeyBindings.Add(keyBinding);
                }

                pluginButton.SetValue(ButtonBase.CommandProperty, pluginCommand);
                // This local margin takes precedence over the style's Margin setter of 5, so
                // plugin buttons end up with 15 horizontal and 5 vertical spacing.
                pluginButton.SetValue(MarginProperty, new Thickness(15, 5, 15, 5));

                buttonsGrid.Children.Add(pluginButton);
            }
        }

        if (!wizardContext.SinglePageWizard)
        {
            var nextButton = new NorrorelRoundedButton();
            nextButton.SetValue(VisibilityProperty,
                wizardContext.SinglePageWizard ? Visibility.Collapsed : Visibility.Visible);
            nextButton.SetBinding(NorrorelRoundedButton.TranslateTokenProperty, new Binding("NextButtonText"));
            nextButton.SetBinding(IsEnabledProperty, new Binding("IsNextEnabled"));
            nextButton.SetBinding(ButtonBase.CommandProperty,
                new Binding("GoToNextCommand") { Source = wizardControl });
            // Placed just after the plugin columns: column 3 without plugins, or Plugins.Count + 3
            // with them.
            nextButton.SetValue(Grid.ColumnProperty, hasPlugin ? wizardContext.Plugins.Count + 3 : 3);
            // Based on the default NorrorelRoundedButton style found from the control, so the
            // triggers below only adjust colour style and arrow image.
            var nextButtonStyle = new Style(typeof(NorrorelRoundedButton),
                wizardControl.FindResource(typeof(NorrorelRoundedButton)) as Style);
            // Both triggers bind to the context object directly through Source. When the current
            // page is the finisher, the next button turns transparent with a blue arrow; otherwise
            // it uses the gradient look with a white arrow. This is the reverse of the finish
            // button, so exactly one of the two is emphasised at a time.
            var isNotFinisherTrigger = new DataTrigger
            {
                Binding = new Binding("CurrentPage.IsFinisher")
                    { Source = wizardControl.WizardContext },
                Value = true
            };

            isNotFinisherTrigger.Setters.Add(new Setter
            {
                Property = NorrorelRoundedButton.ColorStyleProperty,
                Value = ButtonColorStyle.Transparent
            });

            isNotFinisherTrigger.Setters.Add(new Setter
            {
                Property = NorrorelRoundedButton.RightImageProperty,
                Value = NorrorelImage.MoveRight_Blue
            });

            var isFinisherTrigger = new DataTrigger
            {
                Binding = new Binding("CurrentPage.IsFinisher")
                    { Source = wizardControl.WizardContext },
                Value = false
            };

            isFinisherTrigger.Setters.Add(new Setter
            {
                Property = NorrorelRoundedButton.ColorStyleProperty,
                Value = ButtonColorStyle.Gradient
            });

            isFinisherTrigger.Setters.Add(new Setter
            {
                Property = NorrorelRoundedButton.RightImageProperty,
                Value = NorrorelImage.MoveRight_White
            });

            nextButtonStyle.Triggers.Add(isNotFinisherTrigger);
            nextButtonStyle.Triggers.Add(isFinisherTrigger);
            nextButton.SetValue(StyleProperty, nextButtonStyle);

            buttonsGrid.Children.Add(nextButton);
        }

        var finishButtonStyle = new Style(typeof(NorrorelRoundedButton),
            wizardControl.FindResource(typeof(NorrorelRoundedButton)) as Style);
        var isCompleteTrigger = new DataTrigger
        {
            Binding = new Binding("CurrentPage.IsFinisher") { Source = wizardControl.WizardContext },
            Value = true
        };

        // A Binding used as a setter value is applied as a binding on the button. It resolves
        // against the button's inherited DataContext, so the label follows FinishButtonText on the
        // finisher page.
        isCompleteTrigger.Setters.Add(new Setter
        {
            Property = NorrorelRoundedButton.TranslateTokenProperty,
            Value = new Binding("FinishButtonText")
        });

        isCompleteTrigger.Setters.Add(new Setter
        {
            Property = NorrorelRoundedButton.ColorStyleProperty,
            Value = ButtonColorStyle.Gradient
        });

        var isNotCompleteTrigger = new DataTrigger
        {
            Binding = new Binding("CurrentPage.IsFinisher") { Source = wizardControl.WizardContext },
            Value = false
        };

        // On pages that are not the finisher, the same button shows GoToFinishButtonText in the
        // transparent style.
        isNotCompleteTrigger.Setters.Add(new Setter
        {
            Property = NorrorelRoundedButton.TranslateTokenProperty,
            Value = new Binding("GoToFinishButtonText")
        });

        isNotCompleteTrigger.Setters.Add(new Setter
        {
            Property = NorrorelRoundedButton.ColorStyleProperty,
            Value = ButtonColorStyle.Transparent
        });

        finishButtonStyle.Triggers.Add(isCompleteTrigger);
        finishButtonStyle.Triggers.Add(isNotCompleteTrigger);
        var finishButton = new NorrorelRoundedButton();
        finishButton.SetBinding(ButtonBase.CommandProperty,
            new Binding("FinishCommand") { Source = wizardControl });
        // The last column: 4 without plugins, or Plugins.Count + 4 with them.
        finishButton.SetValue(Grid.ColumnProperty, hasPlugin ? wizardContext.Plugins.Count + 4 : 4);

        var finishIsEnabledBinding = new MultiBinding
        {
            Converter = new ConvertBoolsUsingAnd()
        };
        finishIsEnabledBinding.Bindings.Add(new Binding("CanFinish"));
        finishIsEnabledBinding.Bindings.Add(new Binding("IsFinishEnabled"));
        // The enabled state combines the context's CanFinish and IsFinishEnabled flags through
        // ConvertBoolsUsingAnd. A change to either flag re-evaluates it.
        finishButton.SetBinding(IsEnabledProperty, finishIsEnabledBinding);
        finishButton.SetValue(StyleProperty, finishButtonStyle);
        buttonsGrid.Children.Add(finishButton);

        // ----------------------------------------------------
        // add everything to main grid
        // ----------------------------------------------------
        mainGrid.Children.Add(sidepanelBorder);
        // The button bar goes into row 2 of the right grid, beneath the messages. Its row was set
        // when it was created.
        rightGrid.Children.Add(buttonsGrid);
        mainGrid.Children.Add(rightGrid);

        // put the main grid in the main border and you're all done
        mainBorder.Child = mainGrid;

        // set it as content for the control
        wizardControl.Content = mainBorder;
    }

    /// <summary>
    /// Caps the height of the message list, in device-independent units. The binding is live, so
    /// changing this value takes effect without rebuilding the tree.
    /// </summary>
    public double MaxHeightErrorsList
    {
        get => (double)GetValue(MaxHeightErrorsListProperty);
        set => SetValue(MaxHeightErrorsListProperty, value);
    }

    public static readonly DependencyProperty MaxHeightErrorsListProperty =
        DependencyProperty.Register(nameof(MaxHeightErrorsList), typeof(double), typeof(WizardControl),
            new PropertyMetadata(60D));

    /// <summary>
    /// Bound to the previous button. It is not created when the context reports a single-page
    /// wizard.
    /// </summary>
    public ICommand GoToPreviousCommand
    {
        get => (ICommand)GetValue(GoToPreviousCommandProperty);
        set => SetValue(GoToPreviousCommandProperty, value);
    }

    public static readonly DependencyProperty GoToPreviousCommandProperty =
        DependencyProperty.Register(nameof(GoToPreviousCommand), typeof(ICommand), typeof(WizardControl),
            new PropertyMetadata(null));

    /// <summary>
    /// Bound to the next button. It is not created when the context reports a single-page wizard.
    /// </summary>
    public ICommand GoToNextCommand
    {
        get => (ICommand)GetValue(GoToNextCommandProperty);
        set => SetValue(GoToNextCommandProperty, value);
    }

    public static readonly DependencyProperty GoToNextCommandProperty =
        DependencyProperty.Register(nameof(GoToNextCommand), typeof(ICommand), typeof(WizardControl),
            new PropertyMetadata(null));

    /// <summary>
    /// Bound to the cancel button, which is created for every non-null context.
    /// </summary>
    public ICommand CancelCommand
    {
        get => (ICommand)GetValue(CancelCommandProperty);
        set => SetValue(CancelCommandProperty, value);
    }

    public static readonly DependencyProperty CancelCommandProperty =
        DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(WizardControl),
            new PropertyMetadata(null));

    /// <summary>
    /// Bound to the finish button. The button is enabled only as far as CanFinish and
    /// IsFinishEnabled allow.
    /// </summary>
    public ICommand FinishCommand
    {
        get => (ICommand)GetValue(FinishCommandProperty);
        set => SetValue(FinishCommandProperty, value);
    }

    public static readonly DependencyProperty FinishCommandProperty =
        DependencyProperty.Register(nameof(FinishCommand), typeof(ICommand), typeof(WizardControl),
            new PropertyMetadata(null));

    /// <summary>
    /// Passed on to the side-panel progress bar, which uses it to jump to a page.
    /// </summary>
    public ICommand GoToPageCommand
    {
        get => (ICommand)GetValue(GoToPageCommandProperty);
        set => SetValue(GoToPageCommandProperty, value);
    }

    public static readonly DependencyProperty GoToPageCommandProperty =
        DependencyProperty.Register(nameof(GoToPageCommand), typeof(ICommand), typeof(WizardControl),
            new PropertyMetadata(null));

    /// <summary>
    /// Assigning this property triggers a full rebuild of the visual tree and resets the plugin
    /// shortcuts.
    /// </summary>
    public IWizardContext? WizardContext
    {
        get => (IWizardContext?)GetValue(WizardContextProperty);
        set => SetValue(WizardContextProperty, value);
    }
}
