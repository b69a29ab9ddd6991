/*
 * Renders the wizard's steps as a single-column vertical list, where each item shows a connecting
 * line, a step circle and a clickable title. The static constructor builds the shared brushes,
 * converters, circle templates and title style once. Each instance then builds its own item
 * template, because the item bindings capture that instance and its wizard context. Clicking the
 * circle or the title runs GoToPageCommand with the item's PageIndex. Line colours and the white
 * cover segments are recomputed through the three multi-value converters whenever the wizard's
 * IsDirty value changes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.WizardEx;

public class WizardExProgressBar : Selector
{
    /// <summary>
    /// Shared by every instance; it is built once in the static constructor and sealed, so no
    /// instance can change it.
    /// </summary>
    private static readonly ItemsPanelTemplate ItemsPanelTemplate;
    private static readonly SolidColorBrush HighlightBrush;
    private static readonly SolidColorBrush ShadowBrush;
    private static readonly SolidColorBrush DisabledBrush;
    /// <summary>
    /// Factor-based converters that the line bindings apply to the ActualHeight of each item's
    /// inner Grid to place line endpoints; the factors are set in the static constructor.
    /// </summary>
    private static readonly IValueConverter ToHalveValueConverter;
    private static readonly IValueConverter LineAboveEndValueConverter;
    private static readonly IValueConverter LineAboveStartValueConverter;
    private static readonly IValueConverter LineBelowEndValueConverter;
    private static readonly IValueConverter LineBelowStartValueConverter;
    private static readonly IValueConverter BoolToVisibilityConverter;
    private static readonly IValueConverter BoolToVisibilityInverseConverter;
    /// <summary>
    /// Maps a step's State to one of the three circle templates (unaccessible, accessible,
    /// fulfilled) created in the static constructor.
    /// </summary>
    private static readonly IValueConverter ProgressStepToTemplateConverter;
    /// <summary>
    /// Underlines and bolds the current page's title; ClickableTextTemplate reads it, so it must
    /// exist before that template is built.
    /// </summary>
    private static readonly Style DynamicTextUnderlineStyle;
    private static readonly ControlTemplate ClickableTextTemplate;

    /// <summary>
    /// Command run by both the circle and the title of an item, with the item's PageIndex as
    /// parameter; it is registered without metadata, so it defaults to null.
    /// </summary>
    public static readonly DependencyProperty GoToPageCommandProperty = DependencyProperty.Register(nameof(GoToPageCommand),
        typeof(ICommand), typeof(WizardExProgressBar));

    /// <summary>
    /// Enables the circle tooltips; it is separate from the context's IsProgressBarCollapsed, which
    /// drives the title column's width.
    /// </summary>
    public static readonly DependencyProperty IsProgressBarCollapsedProperty = DependencyProperty.Register(nameof(IsProgressBarCollapsed),
        typeof(bool), typeof(WizardExProgressBar), new PropertyMetadata(false));

    /// <summary>
    /// Order matters here: the Create helpers read the static brushes, and
    /// CreateClickableTextTemplate reads DynamicTextUnderlineStyle, so both must be assigned first
    /// or the templates would capture null.
    /// </summary>
    static WizardExProgressBar()
    {
        ItemsPanelTemplate = GetItemsPanelTemplate();
        HighlightBrush = NorrorelColor.Wizard_Highlight.ToSolidColorBrush();
        ShadowBrush = NorrorelColor.Wizard_Shadow.ToSolidColorBrush();
        DisabledBrush = NorrorelColor.Wizard_UnavailableItem.ToSolidColorBrush();
        BoolToVisibilityConverter = new ConvertBoolToVisibilityWithHidden();
        BoolToVisibilityInverseConverter = new ConvertBoolToVisibilityInverse();

        // These factors act as fractions of the row height: 0.5 splits the connecting line at the
        // circle's centre, 0.1 to 0.225 bounds the white cover segment above it, and 0.775 to 0.9
        // bounds the one below.
        ToHalveValueConverter = new ConvertDoubleToMultiple(0.5);
        LineAboveStartValueConverter = new ConvertDoubleToMultiple(0.1);
        LineAboveEndValueConverter = new ConvertDoubleToMultiple(0.225);
        LineBelowStartValueConverter = new ConvertDoubleToMultiple(0.775);
        LineBelowEndValueConverter = new ConvertDoubleToMultiple(0.9);

        var unaccessibleTemplate = CreateUnaccessibleItemTemplate();
        var accessibleTemplate = CreateAccessibleItemTemplate();
        var fulfilledTemplate = CreateFulfilledItemTemplate();
        ProgressStepToTemplateConverter = new WizardExProgressStepToTemplateConverter(unaccessibleTemplate, accessibleTemplate, fulfilledTemplate);

        // Underline offset 4 and thickness 2, drawn in the shadow brush.
        DynamicTextUnderlineStyle = CreateDynamicUnderlineStyle(ShadowBrush, 4, 2);
        ClickableTextTemplate = CreateClickableTextTemplate();
    }

    /// <summary>
    /// The panel template is shared, but the item template is rebuilt for each instance, because
    /// its command and tooltip bindings use this control as source and its converters hold
    /// wizardContext.
    /// </summary>
    public WizardExProgressBar(IWizardExContext wizardContext)
    {
        ItemsPanel = ItemsPanelTemplate;
        ItemTemplate = GetWizardItemTemplate(this, wizardContext);
    }

    // Having one column with only a UniformGrid panel in it mimics the behaviour of a vertical control (alike a vertical tabcontrol)
    private static ItemsPanelTemplate GetItemsPanelTemplate()
    {
        // IsItemsHost makes this UniformGrid receive the generated item containers, and
        // UniformGrid gives every row the same height, so each step gets equal space.
        var uniformGridPanel = new FrameworkElementFactory(typeof(UniformGrid));
        uniformGridPanel.SetValue(Panel.IsItemsHostProperty, true);
        uniformGridPanel.SetValue(UniformGrid.ColumnsProperty, 1);

        var itemsPanelTemplate = new ItemsPanelTemplate
        {
            VisualTree = uniformGridPanel
        };
        // Sealing makes the template read-only, so the single static instance can be shared by all
        // progress bars.
        itemsPanelTemplate.Seal();
        return itemsPanelTemplate;
    }

    /// <summary>
    /// Builds the per-item visual: a Grid whose column 0 holds stacked lines, a halo ellipse and
    /// the step button, and whose column 1 holds the title button. Bindings without a Source
    /// resolve against the item through paths such as ViewModel and ProgressStep.
    /// </summary>
    private static DataTemplate GetWizardItemTemplate(WizardExProgressBar progressBar, IWizardExContext wizardContext)
    {
        var dataTemplate = new DataTemplate(typeof(IWizardExPageViewModel));

        var mainContainer = new FrameworkElementFactory(typeof(Grid));

        // For primary example 2 columns: 1) lines and circles 2) clickable text
        var wizardButtonColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
        wizardButtonColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1.0, GridUnitType.Auto));
        mainContainer.AppendChild(wizardButtonColumn);

        var clickableTextColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
        // The title column's width follows the context's IsProgressBarCollapsed through
        // ConvertBoolToGridLength.
        clickableTextColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding(nameof(IWizardExContext.IsProgressBarCollapsed))
        {
            Source = wizardContext,
            Converter = new ConvertBoolToGridLength()
        });
        mainContainer.AppendChild(clickableTextColumn);

        // Children of this grid overlap in one cell and are drawn in append order: the lines
        // first, then the cover segments, then the halo ellipse, and the button on top.
        var lineButtonContainer = new FrameworkElementFactory(typeof(Grid));
        lineButtonContainer.SetValue(Grid.ColumnProperty, 0);

        // Upper half of the connecting line. X at 2.5 with thickness 5 makes the stroke span 0 to
        // 5 horizontally, and it runs from 0 to half the row height.
        var lineAbove1 = new FrameworkElementFactory(typeof(Line));
        lineAbove1.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        lineAbove1.SetValue(Shape.StrokeThicknessProperty, 5.0);
        lineAbove1.SetValue(Line.X1Property, 2.5);
        lineAbove1.SetValue(Line.X2Property, 2.5);
        lineAbove1.SetValue(Line.Y1Property, 0.0);
        // FindAncestor at level 1 resolves to lineButtonContainer, the nearest Grid above the
        // Line.
        lineAbove1.SetBinding(Line.Y2Property, new Binding(nameof(ActualHeight))
        {
            Converter = ToHalveValueConverter,
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(Grid),
                AncestorLevel = 1
            }
        });
        // The colour depends only on the view model; the IsDirty binding is passed in so WPF runs
        // the converter again whenever that flag changes.
        var lineGridColor1 = new MultiBinding();
        lineGridColor1.Bindings.Add(new Binding(nameof(IWizardExPage.ViewModel)));
        lineGridColor1.Bindings.Add(new Binding($"{nameof(IWizardExPage.ViewModel)}.{nameof(IWizardExPageViewModel.Wizard)}.{nameof(IWizardExPageViewModel.Wizard.IsDirty)}"));
        lineGridColor1.Converter = new WizardExPageViewModelToLineAboveColorConverter(wizardContext, HighlightBrush, DisabledBrush);
        lineAbove1.SetBinding(Shape.StrokeProperty, lineGridColor1);
        lineButtonContainer.AppendChild(lineAbove1);

        // A white segment 7 wide laid over the 5-wide line hides a piece of it; its visibility
        // comes from the inverse converter applied to the step's IsRequired.
        var lineAbove2 = new FrameworkElementFactory(typeof(Line));
        lineAbove2.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        lineAbove2.SetValue(Shape.StrokeThicknessProperty, 7.0);
        lineAbove2.SetValue(Line.X1Property, 2.5);
        lineAbove2.SetValue(Line.X2Property, 2.5);
        lineAbove2.SetBinding(Line.Y1Property, new Binding(nameof(ActualHeight))
        {
            Converter = LineAboveStartValueConverter,
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(Grid),
                AncestorLevel = 1
            }
        });
        lineAbove2.SetBinding(Line.Y2Property, new Binding(nameof(ActualHeight))
        {
            Converter = LineAboveEndValueConverter,
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(Grid),
                AncestorLevel = 1
            }
        });
        lineAbove2.SetValue(Shape.StrokeProperty, Brushes.White);
        lineAbove2.SetBinding(UIElement.VisibilityProperty, new Binding($"{nameof(IWizardExPage.ProgressStep)}.{nameof(IWizardExPage.ProgressStep.IsRequired)}")
        {
            Converter = BoolToVisibilityInverseConverter
        });
        lineButtonContainer.AppendChild(lineAbove2);

        // Lower half of the connecting line, from half the row height to the full height.
        var lineBelow1 = new FrameworkElementFactory(typeof(Line));
        lineBelow1.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        lineBelow1.SetValue(Shape.StrokeThicknessProperty, 5.0);
        lineBelow1.SetValue(Line.X1Property, 2.5);
        lineBelow1.SetValue(Line.X2Property, 2.5);
        lineBelow1.SetBinding(Line.Y1Property, new Binding(nameof(ActualHeight))
        {
            Converter = ToHalveValueConverter,
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(Grid),
                AncestorLevel = 1
            }
        });
        // With no converter, Y2 takes the Grid's full ActualHeight, so the line reaches the row's
        // bottom edge.
        lineBelow1.SetBinding(Line.Y2Property, new Binding(nameof(ActualHeight))
        {
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(Grid),
                AncestorLevel = 1
            }
        });
        // Same pattern as the upper line, but with the beneath-colour converter, which checks
        // HasNext and IsNextStepAccessible.
        var lineGridColor2 = new MultiBinding();
        lineGridColor2.Bindings.Add(new Binding($"{nameof(IWizardExPage.ViewModel)}"));
        lineGridColor2.Bindings.Add(new Binding($"{nameof(IWizardExPage.ViewModel)}.{nameof(IWizardExPageViewModel.Wizard)}.{nameof(IWizardExPageViewModel.Wizard.IsDirty)}"));
        lineGridColor2.Converter = new WizardExPageViewModelToLineBeneathColorConverter(wizardContext, HighlightBrush, DisabledBrush);
        lineBelow1.SetBinding(Shape.StrokeProperty, lineGridColor2);
        lineButtonContainer.AppendChild(lineBelow1);

        // White cover segment for the lower line, running from 0.775 to 0.9 of the row height.
        var lineBelow2 = new FrameworkElementFactory(typeof(Line));
        lineBelow2.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        lineBelow2.SetValue(Shape.StrokeThicknessProperty, 7.0);
        lineBelow2.SetValue(Line.X1Property, 2.5);
        lineBelow2.SetValue(Line.X2Property, 2.5);
        lineBelow2.SetBinding(Line.Y1Property, new Binding(nameof(ActualHeight))
        {
            Converter = LineBelowStartValueConverter,
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(Grid),
                AncestorLevel = 1
            }
        });
        lineBelow2.SetBinding(Line.Y2Property, new Binding(nameof(ActualHeight))
        {
            Converter = LineBelowEndValueConverter,
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(Grid),
                AncestorLevel = 1
            }
        });
        lineBelow2.SetValue(Shape.StrokeProperty, Brushes.White);
        // The empty Binding passes the item itself, which
        // WizardExPageViewModelToCoverLineBeneathConverter casts to IWizardExPage; the IsDirty
        // binding again only forces re-evaluation.
        var progressBarLineBelowVisibility = new MultiBinding();
        progressBarLineBelowVisibility.Bindings.Add(new Binding());
        progressBarLineBelowVisibility.Bindings.Add(new Binding($"{nameof(IWizardExPage.ViewModel)}.{nameof(IWizardExPageViewModel.Wizard)}.{nameof(IWizardExPageViewModel.Wizard.IsDirty)}"));
        progressBarLineBelowVisibility.Converter = new WizardExPageViewModelToCoverLineBeneathConverter(wizardContext);
        lineBelow2.SetBinding(UIElement.VisibilityProperty, progressBarLineBelowVisibility);
        lineButtonContainer.AppendChild(lineBelow2);

        // A 36-wide shadow halo behind the 24-wide button, shown through
        // ConvertBoolToVisibilityWithHidden from the view model's IsCurrentPage.
        var ellipse = new FrameworkElementFactory(typeof(Ellipse));
        ellipse.SetValue(Shape.StrokeProperty, Brushes.Transparent);
        ellipse.SetValue(Shape.FillProperty, ShadowBrush);
        ellipse.SetValue(OpacityProperty, 0.7);
        ellipse.SetValue(HeightProperty, 36.0);
        ellipse.SetValue(WidthProperty, 36.0);
        ellipse.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        ellipse.SetBinding(VisibilityProperty, new Binding($"{nameof(IWizardExPage.ViewModel)}.{nameof(IWizardExPageViewModel.IsCurrentPage)}")
        {
            Converter = BoolToVisibilityConverter
        });
        lineButtonContainer.AppendChild(ellipse);

        // The 24-by-24 step circle is centred vertically, so it sits over the point where the two
        // line halves meet.
        var button = new FrameworkElementFactory(typeof(Button));
        button.SetValue(HeightProperty, 24.0);
        button.SetValue(WidthProperty, 24.0);
        button.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        // The template is selected by the step's State, so the circle redraws whenever State
        // changes.
        button.SetValue(TemplateProperty, new Binding($"{nameof(IWizardExPage.ProgressStep)}.{nameof(IWizardExPage.ProgressStep.State)}")
        {
            Converter = ProgressStepToTemplateConverter
        });
        // The Source is the progress bar captured when the template was built, not the item, which
        // is why each instance needs its own template.
        button.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(GoToPageCommand))
        {
            Source = progressBar
        });
        button.SetBinding(ButtonBase.CommandParameterProperty, new Binding(nameof(IWizardExPageViewModel.PageIndex)));
        button.SetValue(ToolTipService.ShowOnDisabledProperty, true);
        // The tooltip (the page's DisplayName) appears only while this control's
        // IsProgressBarCollapsed is true; ShowOnDisabled keeps it working when the command
        // disables the button.
        button.SetBinding(ToolTipService.IsEnabledProperty, new Binding(nameof(IsProgressBarCollapsed))
        {
            Source = progressBar
        });
        button.SetBinding(FrameworkElement.ToolTipProperty, new Binding($"{nameof(IWizardExPage.ViewModel)}.{nameof(IWizardExPage.ViewModel.DisplayName)}"));
        // Both item buttons are skipped by Tab navigation.
        button.SetValue(IsTabStopProperty, false);
        lineButtonContainer.AppendChild(button);

        // The page title is a button, so a click runs the same GoToPageCommand as the circle.
        var clickableText = new FrameworkElementFactory(typeof(Button));
        clickableText.SetValue(TemplateProperty, ClickableTextTemplate);
        clickableText.SetValue(Grid.ColumnProperty, 1);
        clickableText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        // A 5-pixel gap separates the circle column from the title.
        clickableText.SetValue(MarginProperty, new Thickness(5, 0, 0, 0));
        clickableText.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(GoToPageCommand))
        {
            Source = progressBar
        });
        clickableText.SetBinding(ButtonBase.CommandParameterProperty, new Binding(nameof(IWizardExPageViewModel.PageIndex)));
        clickableText.SetValue(IsTabStopProperty, false);

        mainContainer.AppendChild(lineButtonContainer);
        mainContainer.AppendChild(clickableText);

        dataTemplate.VisualTree = mainContainer;
        // Sealed before it is assigned as ItemTemplate; a sealed template can no longer be
        // modified.
        dataTemplate.Seal();
        return dataTemplate;
    }

    /// <summary>
    /// Circle for a step that cannot be reached: a white fill with a 3-wide ring in the disabled
    /// colour.
    /// </summary>
    private static ControlTemplate CreateUnaccessibleItemTemplate()
    {
        var buttonTemplate = new ControlTemplate(typeof(Button));

        var ellipse = new FrameworkElementFactory(typeof(Ellipse));
        ellipse.SetValue(Shape.StrokeThicknessProperty, 3.0);
        ellipse.SetValue(Shape.StrokeProperty, DisabledBrush);
        ellipse.SetValue(Shape.FillProperty, Brushes.White);

        buttonTemplate.VisualTree = ellipse;
        buttonTemplate.Seal();
        return buttonTemplate;
    }

    /// <summary>
    /// The same ring in the highlight colour, for a step that can be reached.
    /// </summary>
    private static ControlTemplate CreateAccessibleItemTemplate()
    {
        var buttonTemplate = new ControlTemplate(typeof(Button));

        var ellipse = new FrameworkElementFactory(typeof(Ellipse));
        ellipse.SetValue(Shape.StrokeThicknessProperty, 3.0);
        ellipse.SetValue(Shape.StrokeProperty, HighlightBrush);
        ellipse.SetValue(Shape.FillProperty, Brushes.White);

        buttonTemplate.VisualTree = ellipse;
        buttonTemplate.Seal();
        return buttonTemplate;
    }

    /// <summary>
    /// A completed step is a filled highlight circle with a 16-by-16 checkmark; the image is
    /// appended last, so it draws on top of the circle.
    /// </summary>
    private static ControlTemplate CreateFulfilledItemTemplate()
    {
        var buttonTemplate = new ControlTemplate(typeof(Button));

        var grid = new FrameworkElementFactory(typeof(Grid));

        var ellipse = new FrameworkElementFactory(typeof(Ellipse));
        ellipse.SetValue(Shape.StrokeProperty, Brushes.Transparent);
        ellipse.SetValue(Shape.FillProperty, HighlightBrush);

        var checkmark = new FrameworkElementFactory(typeof(Image));
        checkmark.SetValue(HeightProperty, 16.0);
        checkmark.SetValue(WidthProperty, 16.0);
        checkmark.SetValue(Image.SourceProperty, NorrorelImage.Checkmark.ToImageSource(NorrorelImageSize._16));

        grid.AppendChild(ellipse);
        grid.AppendChild(checkmark);

        buttonTemplate.VisualTree = grid;
        buttonTemplate.Seal();
        return buttonTemplate;
    }

    /// <summary>
    /// Title template: a TextBlock bound to the page's DisplayName, using the current-page
    /// underline style.
    /// </summary>
    private static ControlTemplate CreateClickableTextTemplate()
    {
        var buttonTemplate = new ControlTemplate(typeof(Button));

        var clickableText = new FrameworkElementFactory(typeof(TextBlock));
        clickableText.SetBinding(TextBlock.TextProperty, new Binding($"{nameof(IWizardExPage.ViewModel)}.{nameof(IWizardExPage.ViewModel.DisplayName)}"));
        clickableText.SetValue(StyleProperty, DynamicTextUnderlineStyle);
        clickableText.SetValue(TextBlock.FontSizeProperty, 14.0);
        // A transparent background, rather than none, makes the padding area hit-testable, so
        // clicks near the text still reach the button.
        clickableText.SetValue(TextBlock.BackgroundProperty, Brushes.Transparent);
        // The padding enlarges the clickable area, mostly above and below the text.
        clickableText.SetValue(TextBlock.PaddingProperty, new Thickness(15, 15, 5, 15));

        buttonTemplate.VisualTree = clickableText;
        buttonTemplate.Seal();
        return buttonTemplate;
    }

    /// <summary>
    /// A DataTrigger on ViewModel.IsCurrentPage underlines and bolds the title of the current page;
    /// other titles keep the default text appearance.
    /// </summary>
    private static Style CreateDynamicUnderlineStyle(SolidColorBrush brush, double textUnderlineOffset, double textUnderlineThickness)
    {
        var textUnderlineDecoration = CreateUnderlineDecorations(brush, textUnderlineOffset, textUnderlineThickness);

        var dynamicUnderlineStyle = new Style(typeof(TextBlock));
        dynamicUnderlineStyle.Triggers.Add(new DataTrigger
        {
            Binding = new Binding($"{nameof(IWizardExPage.ViewModel)}.{nameof(IWizardExPageViewModel.IsCurrentPage)}"),
            Value = true,
            Setters =
            {
                new Setter
                {
                    Property = TextBlock.TextDecorationsProperty,
                    Value = textUnderlineDecoration
                },
                new Setter()
                {
                    Property = TextBlock.FontWeightProperty,
                    Value = FontWeights.Bold
                }
            }
        });
        return dynamicUnderlineStyle;
    }

    /// <summary>
    /// Clone is needed because TextDecorations.Underline is a shared frozen collection that cannot
    /// be changed; the copy's single decoration then gets the offset and a pen of the given brush
    /// and thickness.
    /// </summary>
    private static TextDecorationCollection CreateUnderlineDecorations(System.Windows.Media.Brush brush, double textUnderlineOffset, double textUnderlineThickness)
    {
        var underlineDecorations = TextDecorations.Underline.Clone();
        underlineDecorations.First().PenOffset = textUnderlineOffset;
        var pen = new Pen(brush, textUnderlineThickness);
        underlineDecorations.First().Pen = pen;
        return underlineDecorations;
    }

    /// <summary>
    /// CLR wrapper over GoToPageCommandProperty; the item buttons bind to it with the progress bar
    /// as source.
    /// </summary>
    public ICommand GoToPageCommand
    {
        get => (ICommand)GetValue(GoToPageCommandProperty);
        set => SetValue(GoToPageCommandProperty, value);
    }

    /// <summary>
    /// CLR wrapper; each circle's ToolTipService.IsEnabled binds to it.
    /// </summary>
    public bool IsProgressBarCollapsed
    {
        get => (bool)GetValue(IsProgressBarCollapsedProperty);
        set => SetValue(IsProgressBarCollapsedProperty, value);
    }
}
