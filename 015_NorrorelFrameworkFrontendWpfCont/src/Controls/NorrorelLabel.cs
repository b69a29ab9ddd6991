/*
 * Shows text either through a plain binding on Text or as styled inlines built from a
 * tag-formatted string. Five properties have change callbacks that all call
 * ApplyAppropriateTextBinding: IsHighlighted, LabelText, TextStyleForCustomFormat,
 * AllowCustomFormatting and TranslateToken. Any change to one of them therefore picks the mode
 * again and, in formatted mode, rebuilds every inline. LabelText takes precedence over the
 * translated value of TranslateToken as the source text. Color only sets Background, and the
 * tooltip is bound once at initialization.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Utilities;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelLabel : TextBlock, Framework.DomainObjectInterfaces.IHasTranslateToken
{
	public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register(nameof(IsHighlighted), typeof(bool),
		typeof(NorrorelLabel), new PropertyMetadata(false, IsHighlightedChanged));

	/// <summary>
	/// Inside this class Text forwards straight to TextBlock.Text; being private, it is skipped by
	/// lookup from outside, where label.Text still reaches the base property.
	/// </summary>
	private string Text
	{
		get { return base.Text; }
		set { base.Text = value; }
	}

	/// <summary>
	/// Change callbacks fire only when a value changes, so a label left at its defaults (LabelText
	/// null, TranslateToken NullToken) would get no text without this explicit call.
	/// </summary>
	protected override void OnInitialized(EventArgs e)
	{
		ApplyAppropriateTextBinding();

		// EnableTooltip has no change callback and is read only here, so turning it on after
		// initialization adds no tooltip.
		if (EnableTooltip) this.BindTo(ToolTipProperty, () => TranslateToken.TokenTranslatedTooltip);
		base.OnInitialized(e);
	}

	public bool IsHighlighted
	{
		get => (bool)GetValue(IsHighlightedProperty);
		set => SetValue(IsHighlightedProperty, value);
	}

	private static void IsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((NorrorelLabel)d).ApplyAppropriateTextBinding();
	}

	public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(
		nameof(LabelText), typeof(string), typeof(NorrorelLabel), new PropertyMetadata(null,
			LabelTextChangedCallback)
	);

	private static void LabelTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((NorrorelLabel)d).ApplyAppropriateTextBinding();
	}

	public string LabelText
	{
		get => (string)GetValue(LabelTextProperty);
		set => SetValue(LabelTextProperty, value);
	}

	public static readonly DependencyProperty TextStyleForCustomFormatProperty = DependencyProperty.Register(
		nameof(TextStyleForCustomFormat), typeof(NorrorelTextStyle), typeof(NorrorelLabel), new PropertyMetadata(NorrorelTextStyle.None,
			TextStyleChangedCallback)
	);

	private static void TextStyleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((NorrorelLabel)d).ApplyAppropriateTextBinding();
	}

	public NorrorelTextStyle TextStyleForCustomFormat
	{
		get => (NorrorelTextStyle)GetValue(TextStyleForCustomFormatProperty);
		set => SetValue(TextStyleForCustomFormatProperty, value);
	}

	public static readonly DependencyProperty AllowCustomFormattingProperty = DependencyProperty.Register(
		nameof(AllowCustomFormatting), typeof(bool), typeof(NorrorelLabel), new PropertyMetadata(false,
			CustomFormattingChanged)
	);

	private static void CustomFormattingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((NorrorelLabel)d).ApplyAppropriateTextBinding();
	}

	public bool AllowCustomFormatting
	{
		get => (bool)GetValue(AllowCustomFormattingProperty);
		set => SetValue(AllowCustomFormattingProperty, value);
	}

	/// <summary>
	/// Picks the source in priority order: custom formatting first, then LabelText, then the
	/// token's translated value. For example, with AllowCustomFormatting false and LabelText
	/// "Save", Text is bound to LabelText; setting LabelText back to null makes the next call
	/// rebind Text to TranslateToken.TokenTranslatedValue.
	/// </summary>
	private void ApplyAppropriateTextBinding()
	{
		if (AllowCustomFormatting)
		{
			// The Text binding is removed before inlines are built, since a later update through
			// it would set Text and replace those inlines.
			this.UnBindFrom(TextProperty);
			BuildFormattedText();
			return;
		}

		if (LabelText == null)
			this.BindTo(TextProperty, () => TranslateToken.TokenTranslatedValue);
		else this.BindTo(TextProperty, () => LabelText);
	}

	private void BuildFormattedText()
	{
		// Rebuilds from scratch on every call, so repeated callbacks never stack duplicate runs;
		// when both text sources are null the label is left empty.
		Inlines.Clear();
		var text = LabelText ?? TranslateToken?.TokenTranslatedValue;
		if (text == null) return;
		
		// The raw text is converted to tag format using TextStyleForCustomFormat, then split into
		// segments, each with a Value and a list of TextStyleNames.
		var finalInlines = RichTextParser.SegmentFormattedString(RichTextParser.ToStyleTagFormat(text, TextStyleForCustomFormat)); 
		
		foreach (var segment in finalInlines)
		{
			var actualRun = new Run { Text = segment.Value };

			Border wrapperBorder = null;
			
			
			// Highlighting bolds each run before its own styles apply, so a highlighted label is
			// bold throughout.
			if (IsHighlighted) actualRun.FontWeight = FontWeights.Bold;
			
			// Style names apply in list order, so a later colour replaces an earlier one; names
			// matched by no case are ignored.
			foreach ( var style in segment.TextStyleNames )
			{
				switch ( style )
				{
					case "Bold":
						actualRun.FontWeight = FontWeights.Bold;
						break;

					case "Italic":
						actualRun.FontStyle = FontStyles.Italic;
						break;

					case "Underline":
						actualRun.TextDecorations = System.Windows.TextDecorations.Underline;
						break;
					case "ColorGray":
						actualRun.Foreground = Brushes.Gray;
						break;
					case "ColorWhite":
						actualRun.Foreground = Brushes.White;
						break;
					// An Inline can have only one parent, so the run is detached from any wrapper
					// made by an earlier rounded style in this segment before the new Border takes
					// it. The last rounded style wins: Red then Yellow leaves a yellow wrapper.
					case "RoundedBackgroundRed":
						(wrapperBorder?.Child as TextBlock)?.Inlines.Remove(actualRun);
						wrapperBorder = new Border
						{
							CornerRadius = new CornerRadius( 5 ),
							Background = NorrorelColor.Red.ToSolidColorBrush(),
							UseLayoutRounding = true,
							Margin = new Thickness(1,1,1,2 )
						};
						var insideTextBlock = new TextBlock { Padding = new Thickness(4,1,1,1)};
						insideTextBlock.Inlines.Add(actualRun);
						wrapperBorder.Child = insideTextBlock;
						break;
					case "RoundedBackgroundYellow":
						(wrapperBorder?.Child as TextBlock)?.Inlines.Remove(actualRun);
						wrapperBorder = new Border
						{
							CornerRadius = new CornerRadius( 5 ),
							Background = NorrorelColor.Yellow.ToSolidColorBrush(),
							UseLayoutRounding = true,
							Margin = new Thickness( 1, 1, 1, 2 )
						};
						var insideTextBlock1 = new TextBlock { Padding = new Thickness( 4, 1, 1, 1 ) };
						insideTextBlock1.Inlines.Add( actualRun );
						wrapperBorder.Child = insideTextBlock1;
						break;
				}
			}
			
			
			// A wrapped segment is hosted as a UI element centred on the text baseline; a plain
			// segment goes in as the run itself.
			if (wrapperBorder != null)
			{
				Inlines.Add(new InlineUIContainer(wrapperBorder) { BaselineAlignment = BaselineAlignment.Center });
			}
			else
			{
				Inlines.Add(actualRun);
			}
			
		}
	}

	public static readonly DependencyProperty EnableTooltipProperty = DependencyProperty.Register(
		nameof(EnableTooltip), typeof(bool), typeof(NorrorelLabel), new PropertyMetadata(false));

	public bool EnableTooltip
	{
		get => (bool)GetValue(EnableTooltipProperty);
		set => SetValue(EnableTooltipProperty, value);
	}

	public static readonly DependencyProperty TranslateTokenProperty = DependencyProperty.Register(
		nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelLabel), new PropertyMetadata(NorrorelTranslateToken.NullToken,
			TokenChangedCallback)
	);

	private static void TokenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((NorrorelLabel)d).ApplyAppropriateTextBinding();
	}

	public NorrorelTranslateToken TranslateToken
	{
		get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
		set => SetValue(TranslateTokenProperty, value);
	}

	public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
		nameof(Color), typeof(NorrorelColor), typeof(NorrorelLabel), new PropertyMetadata(NorrorelColor.Transparent,
			ColorChanged)
	);

	public NorrorelColor Color
	{
		get => (NorrorelColor)GetValue(ColorProperty);
		set => SetValue(ColorProperty, value);
	}

	private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var userControl = (NorrorelLabel)d;
		// A value that is not a NorrorelColor gives null here, and that null is passed on to
		// ToSolidColorBrush.
		var newValue = e.NewValue as NorrorelColor;
		userControl.Background = newValue.ToSolidColorBrush();
	}
}
