/*
 * Renders a wizard's pages as a vertical column of step markers: a WPF Selector whose items each
 * show a connecting line segment, a round state button and a clickable page name. The static
 * constructor builds the brushes, converters, sealed templates and underline style once, and every
 * instance shares them. Each instance then adds an item template bound to the IWizardContext it
 * was given. Both buttons of an item run GoToPageCommand with the item's PageIndex. The static
 * setup must run in its written order, because later templates read brushes and styles assigned by
 * earlier steps.
 */
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows.Shapes;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Wizard
{
    /// <summary>
    /// Selector that lays its items out top to bottom and draws each one with the template from
    /// GetWizardItemTemplate. The shared static parts are not tied to any wizard context.
    /// </summary>
    public class WizardProgressBar : Selector
    {
        /// <summary>
        /// Single-column UniformGrid panel shared by every instance. The item template itself is
        /// built per instance, not stored here.
        /// </summary>
        private static readonly ItemsPanelTemplate ItemsPanelTemplate;
        private static readonly SolidColorBrush HighlightBrush;
        private static readonly SolidColorBrush ShadowBrush;
        private static readonly SolidColorBrush DisabledBrush;
        /// <summary>
        /// The five multiplier converters turn the lines grid's ActualHeight into line endpoints,
        /// so the marker geometry scales with the item height.
        /// </summary>
        private static readonly IValueConverter ToHalveValueConverter;
        private static readonly IValueConverter LineAboveEndValueConverter;
        private static readonly IValueConverter LineAboveStartValueConverter;
        private static readonly IValueConverter LineBelowEndValueConverter;
        private static readonly IValueConverter LineBelowStartValueConverter;
        private static readonly IValueConverter BoolToVisibilityConverter;
        private static readonly IValueConverter BoolToVisibilityInverseConverter;
        /// <summary>
        /// Maps ProgressStep.State to one of the three sealed button templates built in the static
        /// constructor.
        /// </summary>
        private static readonly IValueConverter ProgressStepToTemplateConverter;
        private static readonly Style DynamicTextUnderlineStyle;
        private static readonly ControlTemplate ClickableTextTemplate;

        public static readonly DependencyProperty GoToPageCommandProperty;
        public static readonly DependencyProperty IsProgressBarCollapsedProperty;

        /// <summary>
        /// The brushes are assigned before the Create*Template calls because those methods read
        /// HighlightBrush and DisabledBrush from the static fields. Calling them earlier would bake
        /// null strokes into the sealed templates.
        /// </summary>
        static WizardProgressBar()
        {
            GoToPageCommandProperty = DependencyProperty.Register("GoToPageCommand",
                typeof(ICommand),
                typeof(WizardProgressBar),
                new PropertyMetadata(null));

            IsProgressBarCollapsedProperty = DependencyProperty.Register("IsProgressBarCollapsed",
                typeof(bool),
                typeof(WizardProgressBar),
                new PropertyMetadata(false));

            ItemsPanelTemplate = GetItemsPanelTemplate();
            HighlightBrush = NorrorelColor.Wizard_Highlight.ToSolidColorBrush();
            ShadowBrush = NorrorelColor.Wizard_Shadow.ToSolidColorBrush();
            DisabledBrush = NorrorelColor.Wizard_UnavailableItem.ToSolidColorBrush();
            BoolToVisibilityConverter = new ConvertBoolToVisibilityWithHidden();
            BoolToVisibilityInverseConverter = new ConvertBoolToVisibilityInverse();
            // Factors as fractions of item height. If each converter multiplies its input by its
            // factor, an 80-unit item puts the split point at 40, the upper white cover from 8 to
            // 18, and the lower cover from 62 to 72.
            ToHalveValueConverter = new ConvertDoubleToMultiple(0.5);
            LineAboveStartValueConverter = new ConvertDoubleToMultiple(0.1);
            LineAboveEndValueConverter = new ConvertDoubleToMultiple(0.225);
            LineBelowStartValueConverter = new ConvertDoubleToMultiple(0.775);
            LineBelowEndValueConverter = new ConvertDoubleToMultiple(0.9);

            // The templates are passed in the order unaccessible, accessible, fulfilled, and the
            // converter receives them in that order.
            var unaccessibleItemTemplate = CreateUnaccessibleItemTemplate();
            var accessibleItemTemplate = CreateAccessibleItemTemplate();
            var fulfilledItemTemplate = CreateFulfilledItemTemplate();
            ProgressStepToTemplateConverter = new WizardProgressStepToTemplateConverter(unaccessibleItemTemplate,
                accessibleItemTemplate,
                fulfilledItemTemplate);

            // Underline drawn in the shadow brush, offset 4 below the text and 2 thick. It must be
            // created before ClickableTextTemplate, which stores this style in its sealed
            // TextBlock factory.
            DynamicTextUnderlineStyle = CreateDynamicUnderlineStyle(ShadowBrush,
                4.0,
                2.0);

            ClickableTextTemplate = CreateClickableTextTemplate();
        }

        /// <summary>
        /// Each instance builds its own item template. The converters capture wizardContext, and
        /// the command and tooltip bindings point at this instance, so one template cannot serve
        /// two controls.
        /// </summary>
        public WizardProgressBar(IWizardContext wizardContext)
        {
            ItemsPanel = ItemsPanelTemplate;
            ItemTemplate = GetWizardItemTemplate(this, wizardContext);
        }

        /// <summary>
        /// One column forces a vertical stack in which every row gets the same height. Adjacent
        /// items' line segments therefore meet end to end. IsItemsHost marks the grid as the panel
        /// that receives the generated items.
        /// </summary>
        private static ItemsPanelTemplate GetItemsPanelTemplate()
        {
            var elementFactory = new FrameworkElementFactory(typeof(UniformGrid));
            elementFactory.SetValue(Panel.IsItemsHostProperty, true);
            elementFactory.SetValue(UniformGrid.ColumnsProperty, 1);
            var template = new ItemsPanelTemplate { VisualTree = elementFactory };
            template.Seal();
            return template;
        }

        /// <summary>
        /// Builds a two-column Grid per item. Column 0 holds overlapping children whose append
        /// order sets the z-order: colored upper line, white cover, colored lower line, white
        /// cover, current-page circle, then the state button on top. Column 1 holds the text
        /// button. Bindings without an explicit source resolve against the item's ViewModel,
        /// ProgressStep and PageIndex properties.
        /// </summary>
        private static DataTemplate GetWizardItemTemplate(WizardProgressBar progressBar, IWizardContext wizardContext)
        {
            var itemTemplate = new DataTemplate(typeof(IWizardPageViewModel));

            var wizardTemplate = new FrameworkElementFactory(typeof(Grid));

            // Auto width lets the widest child of the lines grid size the column. That child is
            // the 36-unit circle.
            var firstColumnDef = new FrameworkElementFactory(typeof(ColumnDefinition));
            firstColumnDef.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Auto));
            wizardTemplate.AppendChild(firstColumnDef);

            var secondColumnDef = new FrameworkElementFactory(typeof(ColumnDefinition));
            // This column's width follows the context's IsProgressBarCollapsed through
            // ConvertBoolToGridLength. The tooltip further down instead reads this control's own
            // IsProgressBarCollapsed.
            var binding1 = new Binding("IsProgressBarCollapsed")
            {
                Source = wizardContext,
                Converter = new ConvertBoolToGridLength()
            };
            secondColumnDef.SetBinding(ColumnDefinition.WidthProperty, binding1);
            wizardTemplate.AppendChild(secondColumnDef);


            // Every line and the button share this single cell. FindAncestor with level 1 in the
            // bindings below therefore resolves to this grid, whose height is the row height set
            // by the UniformGrid.
            var lines = new FrameworkElementFactory(typeof(Grid));
            lines.SetValue(Grid.ColumnProperty, 0);

            // Upper colored segment, running from the top edge to mid-height. X stays at 2.5, so
            // the 5-thick stroke covers 0 to 5 horizontally.
            var line2 = new FrameworkElementFactory(typeof(Line));
            line2.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            line2.SetValue(Shape.StrokeThicknessProperty, 5.0);
            line2.SetValue(Line.X1Property, 2.5);
            line2.SetValue(Line.X2Property, 2.5);
            line2.SetValue(Line.Y1Property, 0.0);

            var y2Binding2 = new Binding("ActualHeight")
            {
                Converter = ToHalveValueConverter,
                RelativeSource = new RelativeSource
                {
                    Mode = RelativeSourceMode.FindAncestor,
                    AncestorType = typeof(Grid),
                    AncestorLevel = 1
                }
            };
            line2.SetBinding(Line.Y2Property, y2Binding2);

            // IsDirty is bound alongside ViewModel so the converter runs again whenever the
            // wizard's dirty flag changes. A single binding on ViewModel would not refresh then.
            var strokeMultiBinding = new MultiBinding();
            strokeMultiBinding.Bindings.Add(new Binding("ViewModel"));
            strokeMultiBinding.Bindings.Add(new Binding("ViewModel.Wizard.IsDirty"));
            strokeMultiBinding.Converter = new WizardPageViewModelToLineAboveColorConverter(
                wizardContext,
                HighlightBrush,
                DisabledBrush);
            line2.SetBinding(Shape.StrokeProperty, strokeMultiBinding);
            lines.AppendChild(line2);

            // White cover drawn over the upper segment. It is 7 thick against 5, so it fully hides
            // the colored stroke between 0.1 and 0.225 of the height and leaves a visible gap.
            var line1 = new FrameworkElementFactory(typeof(Line));
            line1.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            line1.SetValue(Shape.StrokeThicknessProperty, 7.0);
            line1.SetValue(Line.X1Property, 2.5);
            line1.SetValue(Line.X2Property, 2.5);
            var y1Binding = new Binding("ActualHeight")
            {
                Converter = LineAboveStartValueConverter,
                RelativeSource = new RelativeSource
                {
                    Mode = RelativeSourceMode.FindAncestor,
                    AncestorType = typeof(Grid),
                    AncestorLevel = 1
                }
            };
            line1.SetBinding(Line.Y1Property, y1Binding);

            var y2Binding = new Binding("ActualHeight")
            {
                Converter = LineAboveEndValueConverter,
                RelativeSource = new RelativeSource
                {
                    Mode = RelativeSourceMode.FindAncestor,
                    AncestorType = typeof(Grid),
                    AncestorLevel = 1
                }
            };
            line1.SetBinding(Line.Y2Property, y2Binding);
            line1.SetValue(Shape.StrokeProperty, Brushes.White);

            // The gap appears or disappears with ProgressStep.IsRequired, passed through the
            // inverse converter.
            var visibilityBinding = new Binding("ProgressStep.IsRequired")
            {
                Converter = BoolToVisibilityInverseConverter
            };
            line1.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            lines.AppendChild(line1);

            // Lower colored segment, from mid-height to the bottom edge. Its end binding has no
            // converter, so it uses the full ActualHeight.
            var line3 = new FrameworkElementFactory(typeof(Line));
            line3.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            line3.SetValue(Shape.StrokeThicknessProperty, 5.0);
            line3.SetValue(Line.X1Property, 2.5);
            line3.SetValue(Line.X2Property, 2.5);

            var y1Binding2 = new Binding("ActualHeight")
            {
                Converter = ToHalveValueConverter,
                RelativeSource = new RelativeSource
                {
                    Mode = RelativeSourceMode.FindAncestor,
                    AncestorType = typeof(Grid),
                    AncestorLevel = 1
                }
            };
            line3.SetBinding(Line.Y1Property, y1Binding2);

            var y2Binding3 = new Binding("ActualHeight")
            {
                RelativeSource = new RelativeSource
                {
                    Mode = RelativeSourceMode.FindAncestor,
                    AncestorType = typeof(Grid),
                    AncestorLevel = 1
                }
            };
            line3.SetBinding(Line.Y2Property, y2Binding3);

            var strokeMultiBinding2 = new MultiBinding();
            strokeMultiBinding2.Bindings.Add(new Binding("ViewModel"));
            strokeMultiBinding2.Bindings.Add(new Binding("ViewModel.Wizard.IsDirty"));
            // The stroke color comes from the "beneath" converter. It gets the same ViewModel and
            // IsDirty inputs as the upper line.
            strokeMultiBinding2.Converter = new WizardPageViewModelToLineBeneathColorConverter(
                wizardContext, HighlightBrush, DisabledBrush);
            line3.SetBinding(Shape.StrokeProperty, strokeMultiBinding2);
            lines.AppendChild(line3);

            // White cover for the lower segment, spanning 0.775 to 0.9 of the height, mirroring
            // line1.
            var line4 = new FrameworkElementFactory(typeof(Line));
            line4.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            line4.SetValue(Shape.StrokeThicknessProperty, 7.0);
            line4.SetValue(Line.X1Property, 2.5);
            line4.SetValue(Line.X2Property, 2.5);
            var y1Binding3 = new Binding("ActualHeight")
            {
                Converter = LineBelowStartValueConverter,
                RelativeSource = new RelativeSource
                {
                    Mode = RelativeSourceMode.FindAncestor,
                    AncestorType = typeof(Grid),
                    AncestorLevel = 1
                }
            };
            line4.SetBinding(Line.Y1Property, y1Binding3);

            var y2Binding4 = new Binding("ActualHeight")
            {
                Converter = LineBelowEndValueConverter,
                RelativeSource = new RelativeSource
                {
                    Mode = RelativeSourceMode.FindAncestor,
                    AncestorType = typeof(Grid),
                    AncestorLevel = 1
                }
            };
            line4.SetBinding(Line.Y2Property, y2Binding4);
            line4.SetValue(Shape.StrokeProperty, Brushes.White);

            // Unlike the stroke bindings, the first input here is the whole item (an empty path
            // binding), not its ViewModel.
            var visibilityMultiBinding = new MultiBinding();
            visibilityMultiBinding.Bindings.Add(new Binding());
            visibilityMultiBinding.Bindings.Add(new Binding("ViewModel.Wizard.IsDirty"));
            visibilityMultiBinding.Converter = new WizardPageViewModelToCoverLineBeneathConverter(wizardContext);
            line4.SetBinding(UIElement.VisibilityProperty, visibilityMultiBinding);
            lines.AppendChild(line4);

            // A 36-unit translucent shadow disc centered behind the 24-unit button. It frames the
            // current page, and ViewModel.IsCurrentPage drives its visibility.
            var circle = new FrameworkElementFactory(typeof(Ellipse));
            circle.SetValue(Shape.StrokeProperty, Brushes.Transparent);
            circle.SetValue(Shape.FillProperty, ShadowBrush);
            circle.SetValue(OpacityProperty, 0.7);
            circle.SetValue(HeightProperty, 36.0);
            circle.SetValue(WidthProperty, 36.0);
            circle.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            var circleBinding = new Binding("ViewModel.IsCurrentPage")
            {
                Converter = BoolToVisibilityConverter
            };
            circle.SetBinding(UIElement.VisibilityProperty, circleBinding);
            lines.AppendChild(circle);

            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(HeightProperty, 24.0);
            button.SetValue(WidthProperty, 24.0);
            button.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            // The button's look is chosen from ProgressStep.State through the converter built with
            // the three state templates.
            var templateBinding = new Binding("ProgressStep.State")
            {
                Converter = ProgressStepToTemplateConverter
            };
            button.SetValue(TemplateProperty, templateBinding);

            // The source is the progress bar itself, so the command comes from the control rather
            // than from the item. The same binding object is reused for the text button.
            var goToPageCommandBinding = new Binding("GoToPageCommand")
            {
                Source = progressBar
            };
            button.SetBinding(ButtonBase.CommandProperty, goToPageCommandBinding);

            var commandParameterBinding = new Binding("PageIndex");
            button.SetBinding(ButtonBase.CommandParameterProperty, commandParameterBinding);

            // Keeps the page name tooltip visible even when the command reports it cannot execute
            // and the button is disabled.
            button.SetValue(ToolTipService.ShowOnDisabledProperty, true);

            // The tooltip is enabled only while this control's IsProgressBarCollapsed is true.
            var toolTipEnabledBinding = new Binding("IsProgressBarCollapsed")
            {
                Source = progressBar
            };
            button.SetBinding(ToolTipService.IsEnabledProperty, toolTipEnabledBinding);

            var toolTipBinding = new Binding("ViewModel.DisplayName");
            button.SetBinding(ToolTipProperty, toolTipBinding);

            // Both buttons are left out of keyboard tab order, so they respond only to the mouse.
            button.SetValue(IsTabStopProperty, false);
            lines.AppendChild(button);

            // The page name sits in the second column, with a 5-unit gap from the marker. It runs
            // the same command and parameter as the round button.
            var textButton = new FrameworkElementFactory(typeof(Button));
            textButton.SetValue(TemplateProperty, ClickableTextTemplate);
            textButton.SetValue(Grid.ColumnProperty, 1);
            textButton.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            textButton.SetValue(MarginProperty, new Thickness(5, 0, 0, 0));
            textButton.SetBinding(ButtonBase.CommandProperty, goToPageCommandBinding);
            textButton.SetBinding(ButtonBase.CommandParameterProperty, commandParameterBinding);
            textButton.SetValue(IsTabStopProperty, false);

            wizardTemplate.AppendChild(lines);
            wizardTemplate.AppendChild(textButton);

            // Sealing makes the template immutable, so it can be assigned to ItemTemplate and
            // shared by every item the control generates.
            itemTemplate.VisualTree = wizardTemplate;
            itemTemplate.Seal();
            return itemTemplate;
        }

        /// <summary>
        /// Hollow marker: a white disc with a 3-thick ring in the disabled brush. The ring fills
        /// the button's 24x24 size.
        /// </summary>
        private static ControlTemplate CreateUnaccessibleItemTemplate()
        {
            var template = new ControlTemplate(typeof(Button));
            var elementFactory = new FrameworkElementFactory(typeof(Ellipse));
            elementFactory.SetValue(Shape.StrokeThicknessProperty, 3.0);
            elementFactory.SetValue(Shape.StrokeProperty, DisabledBrush);
            elementFactory.SetValue(Shape.FillProperty, Brushes.White);
            template.VisualTree = elementFactory;
            template.Seal();
            return template;
        }

        /// <summary>
        /// Same shape as the unaccessible marker, but the ring uses the highlight brush.
        /// </summary>
        private static ControlTemplate CreateAccessibleItemTemplate()
        {
            var template = new ControlTemplate(typeof(Button));
            var elementFactory = new FrameworkElementFactory(typeof(Ellipse));
            elementFactory.SetValue(Shape.StrokeThicknessProperty, 3.0);
            elementFactory.SetValue(Shape.StrokeProperty, HighlightBrush);
            elementFactory.SetValue(Shape.FillProperty, Brushes.White);
            template.VisualTree = elementFactory;
            template.Seal();
            return template;
        }

        /// <summary>
        /// Solid highlight disc with a 16x16 checkmark image drawn over it. The grid stacks both
        /// children in one cell, so the image is centered on the disc.
        /// </summary>
        private static ControlTemplate CreateFulfilledItemTemplate()
        {
            var template = new ControlTemplate(typeof(Button));
            var gridFactory = new FrameworkElementFactory(typeof(Grid));
            var ellipseFactory = new FrameworkElementFactory(typeof(Ellipse));
            ellipseFactory.SetValue(Shape.StrokeProperty, Brushes.Transparent);
            ellipseFactory.SetValue(Shape.FillProperty, HighlightBrush);
            var imageFactory = new FrameworkElementFactory(typeof(Image));
            imageFactory.SetValue(HeightProperty, 16.0);
            imageFactory.SetValue(WidthProperty, 16.0);
            imageFactory.SetValue(Image.SourceProperty, NorrorelImage.Checkmark.ToImageSource(NorrorelImageSize.printFile));
            gridFactory.AppendChild(ellipseFactory);
            gridFactory.AppendChild(imageFactory);
            template.VisualTree = gridFactory;
            template.Seal();
            return template;
        }

        /// <summary>
        /// Template that makes the button look like plain text. Inside the template the TextBlock
        /// inherits the item as DataContext, which is why the ViewModel.DisplayName path resolves.
        /// </summary>
        private static ControlTemplate CreateClickableTextTemplate()
        {
            var template = new ControlTemplate(typeof(Button));
            var elementFactory = new FrameworkElementFactory(typeof(TextBlock));
            elementFactory.SetBinding(TextBlock.TextProperty, new Binding("ViewModel.DisplayName"));
            elementFactory.SetValue(StyleProperty, DynamicTextUnderlineStyle);
            elementFactory.SetValue(TextBlock.FontSizeProperty, 14.0);
            // A transparent background, unlike a null one, is hit-testable. Clicks on the 15-unit
            // padding therefore reach the button too, which enlarges the click target around the
            // text.
            elementFactory.SetValue(TextBlock.BackgroundProperty, Brushes.Transparent);
            elementFactory.SetValue(TextBlock.PaddingProperty, new Thickness(15, 15, 5, 15));
            template.VisualTree = elementFactory;
            template.Seal();
            return template;
        }

        /// <summary>
        /// Trigger-only style: the text turns bold and gets the custom underline only while
        /// ViewModel.IsCurrentPage is true. Every other page shows the default weight with no
        /// decoration.
        /// </summary>
        private static Style CreateDynamicUnderlineStyle(SolidColorBrush brush,
            double textUnderlineOffset,
            double textUnderlineThickness)
        {
            var decorations = CreateUnderlineDecorations(brush, textUnderlineOffset, textUnderlineThickness);

            var style = new Style(typeof(TextBlock));
            var trigger = new DataTrigger
            {
                Binding = new Binding("ViewModel.IsCurrentPage"),
                Value = true
            };
            trigger.Setters.Add(new Setter
            {
                Property = TextBlock.TextDecorationsProperty,
                Value = decorations
            });

            trigger.Setters.Add(new Setter
            {
                Property = TextBlock.FontWeightProperty,
                Value = FontWeights.Bold
            });

            style.Triggers.Add(trigger);

            return style;
        }

        /// <summary>
        /// TextDecorations.Underline is a frozen shared collection. It is cloned before its single
        /// decoration's offset and pen are changed, because changing it in place would throw.
        /// </summary>
        private static TextDecorationCollection CreateUnderlineDecorations(Brush brush,
            double textUnderlineOffset,
            double textUnderlineThickness)
        {
            var decorations = TextDecorations.Underline.Clone();
            decorations.First().PenOffset = textUnderlineOffset;
            var pen = new Pen(brush, textUnderlineThickness);
            decorations.First().Pen = pen;
            return decorations;
        }

        /// <summary>
        /// Both buttons of every item execute this command with that item's PageIndex as the
        /// parameter. While it is null, clicks do nothing.
        /// </summary>
        public ICommand GoToPageCommand
        {
            get => (ICommand)GetValue(GoToPageCommandProperty);
            set => SetValue(GoToPageCommandProperty, value);
        }

        /// <summary>
        /// In this class the flag only enables the buttons' tooltips. Column width follows the
        /// wizard context's flag of the same name instead.
        /// </summary>
        public bool IsProgressBarCollapsed
        {
            get => (bool)GetValue(IsProgressBarCollapsedProperty);
            set => SetValue(IsProgressBarCollapsedProperty, value);
        }
    }
}
