/*
 * Displays a MultiLanguageText through a template built in code: a NorrorelLabel in a star-width
 * column showing MultiLanguageText.Text, and a NorrorelButton in an auto-width column. The label's
 * text, formatting and highlight come from one-way bindings to this control's own properties, and
 * the button is bound to Command. The constructor sets Command to a relay command that awaits the
 * static ShowEditLocaleDialog delegate with this control's settings. The returned text is assigned
 * back to MultiLanguageText, which the label binding then displays. ShowEditLocaleDialog starts as
 * null and has to be assigned before the button is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors.Helpers;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
///     Объект, представляющий собой Label, текст для которой представлен в формате
///     MultiLanguageText:
///     Для отображения: англоязычная версия из шаблона и кнопка для перехода к локализованной версии
///     Для редактирования: поля для редактирования отображаются в виде многострочного TextBox с англоязычной версией и для
///     альтернативных языков
/// </summary>
public class NorrorelMultiLanguageLabel : Control
{
	/// <summary>
	/// Passed to the dialog as its last argument; defaults to true.
	/// </summary>
	public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
		nameof(IsEditable),
		typeof(bool),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( true ) );

	public bool IsEditable
	{
		get => (bool)GetValue( IsEditableProperty );
		set => SetValue( IsEditableProperty, value );
	}

	public NorrorelMultiLanguageLabel()
	{
		Template = CreateControlTemplate();

		var relayCommand = new RelayCommand(
			async o =>
			{
				// Inside a grid the dialog is opened from a dispatcher callback queued at Loaded
				// priority instead of directly. The outer await ends once that async delegate
				// reaches its first await, so MultiLanguageText is assigned later, inside the
				// callback.
				if (IsUsedInGridControl)
				{
					await Dispatcher.BeginInvoke(new Action(async () =>
					{
						// Argument order follows the ShowEditLocaleDialog signature: token,
						// current text, MaxLength widened to int?, footer, rich-text flag,
						// editability. Whatever the delegate returns, including null, replaces
						// MultiLanguageText.
						MultiLanguageText = await ShowEditLocaleDialog(FieldToken, MultiLanguageText, MaxLength,
							FooterText,
							AllowRichTextFormat, IsEditable);
					}), DispatcherPriority.Loaded);
				}
				else
				{
					MultiLanguageText = await ShowEditLocaleDialog(FieldToken, MultiLanguageText, MaxLength,
						FooterText,
						AllowRichTextFormat, IsEditable);
				}
			}
		)
		{
			UseFocusCleanerDuringCommand = false
		};
		Command = relayCommand;
	}

	/// <summary>
	/// Builds the visual tree with FrameworkElementFactory; the template is created per instance in
	/// the constructor, and its bindings use this control as Source.
	/// </summary>
	private ControlTemplate CreateControlTemplate()
	{
		var fef = new FrameworkElementFactory(typeof(Grid));

		// The first column takes all remaining width for the label; the second sizes to the
		// button.
		var cd1 = new FrameworkElementFactory(typeof(ColumnDefinition));
		cd1.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));

		var cd2 = new FrameworkElementFactory(typeof(ColumnDefinition));
		cd2.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Auto));

		fef.AppendChild(cd1);
		fef.AppendChild(cd2);

		var cp = new FrameworkElementFactory(typeof(NorrorelLabel));
		cp.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
		cp.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
		// When MultiLanguageText is null the path cannot resolve and LabelText receives null, so
		// the inner label falls back to its TranslateToken, which stays at its NullToken default
		// here.
		cp.SetBinding(
			NorrorelLabel.LabelTextProperty,
			new Binding
			{
				Path = new PropertyPath( "MultiLanguageText.Text" ),
				Mode = BindingMode.OneWay,
				Source = this
			}
		);
		cp.SetBinding(
			NorrorelLabel.AllowCustomFormattingProperty,
			new Binding
			{
				Path = new PropertyPath( "AllowCustomFormatting" ),
				Mode = BindingMode.OneWay,
				Source = this
			}
		);
		cp.SetBinding(
			NorrorelLabel.TextStyleForCustomFormatProperty,
			new Binding
			{
				Path = new PropertyPath( "TextStyleForCustomFormat" ),
				Mode = BindingMode.OneWay,
				Source = this
			}
		);
		// NorrorelLabel reads highlighting only while building formatted inlines, so this binding
		// has a visible effect only when AllowCustomFormatting is true.
		cp.SetBinding(
			NorrorelLabel.IsHighlightedProperty,
			new Binding
			{
				Path = new PropertyPath( "IsHighlighted" ),
				Mode = BindingMode.OneWay,
				Source = this
			}
		);
		cp.SetValue(MarginProperty, new Thickness( 4, 0, 0, 0 ) );
		cp.SetValue(Grid.ColumnProperty, 0);

		fef.AppendChild(cp);


		var bp = new FrameworkElementFactory(typeof(NorrorelButton));
		// The button runs whatever Command currently holds; replacing Command on this control
		// changes the click action through this one-way binding.
		bp.SetBinding(
			System.Windows.Controls.Primitives.ButtonBase.CommandProperty,
			new Binding
			{
				Path = new PropertyPath( "Command" ),
				Source = this,
				Mode = BindingMode.OneWay
			}
		);
		bp.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
		bp.SetValue(VerticalAlignmentProperty, VerticalAlignment.Stretch);

		bp.SetValue(Grid.ColumnProperty, 1);

		bp.SetValue(BorderThicknessProperty, new Thickness( 0 ) );
		bp.SetValue(PaddingProperty, new Thickness( 2 ) );
		bp.SetValue(NorrorelButton.TranslateTokenProperty, NorrorelTranslateToken.NullToken);
		bp.SetValue(NorrorelButton.ImageProperty, NorrorelImage.Language);
		bp.SetValue(BackgroundProperty, BrushHelper.ToSolidColorBrush( Colors.Transparent ) );
		fef.AppendChild(bp);

		var template = new ControlTemplate { VisualTree = fef };

		return template;
	}

	public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register(
		nameof(IsHighlighted), typeof(bool),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( false )
	);

	public bool IsHighlighted
	{
		get => (bool)GetValue( IsHighlightedProperty );
		set => SetValue( IsHighlightedProperty, value );
	}

	public static readonly DependencyProperty MultiLanguageTextProperty = DependencyProperty.Register(
		nameof(MultiLanguageText),
		typeof(MultiLanguageText),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( null )
	);

	public MultiLanguageText MultiLanguageText
	{
		get => (MultiLanguageText)GetValue( MultiLanguageTextProperty );
		set => SetValue( MultiLanguageTextProperty, value );
	}

	/// <summary>
	/// Defaults to NullToken and is passed to the dialog as its first argument.
	/// </summary>
	public static readonly DependencyProperty FieldTokenProperty = DependencyProperty.Register(
		nameof(FieldToken),
		typeof(NorrorelTranslateToken),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( NorrorelTranslateToken.NullToken ) );

	public NorrorelTranslateToken FieldToken
	{
		get => (NorrorelTranslateToken)GetValue( FieldTokenProperty );
		set => SetValue( FieldTokenProperty, value );
	}

	public static readonly DependencyProperty FooterTextProperty = DependencyProperty.Register(
		nameof(FooterText),
		typeof(string),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( null ) );

	public string FooterText
	{
		get => (string)GetValue( FooterTextProperty );
		set => SetValue( FooterTextProperty, value );
	}

	/// <summary>
	/// When true, the command handler takes the deferred dispatcher path.
	/// </summary>
	public static readonly DependencyProperty IsUsedInGridControlProperty = DependencyProperty.Register(
		nameof(IsUsedInGridControl),
		typeof(bool),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( false ) );

	public bool IsUsedInGridControl
	{
		get => (bool)GetValue( IsUsedInGridControlProperty );
		set => SetValue( IsUsedInGridControlProperty, value );
	}

	public static readonly DependencyProperty ButtonImageProperty = DependencyProperty.Register(
		nameof(ButtonImage),
		typeof(NorrorelImage),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( NorrorelImage.Language ) );

	public NorrorelImage ButtonImage
	{
		get => (NorrorelImage)GetValue( ButtonImageProperty );
		set => SetValue( ButtonImageProperty, value );
	}

	public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
		nameof(Command), typeof(ICommand),
		typeof(NorrorelMultiLanguageLabel), new PropertyMetadata( null ) );

	public ICommand Command
	{
		get => (ICommand)GetValue( CommandProperty );
		set => SetValue( CommandProperty, value );
	}

	/// <summary>
	/// Defaults to 0 and goes to the dialog's int? parameter.
	/// </summary>
	public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register(
		nameof(MaxLength),
		typeof(int),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( 0 ) );

	public int MaxLength
	{
		get => (int)GetValue( MaxLengthProperty );
		set => SetValue( MaxLengthProperty, value );
	}

	public static readonly DependencyProperty TextStyleForCustomFormatProperty = DependencyProperty.Register(
		nameof(TextStyleForCustomFormat),
		typeof(NorrorelTextStyle),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( null ) );


	/// <summary>
	/// Static and shared by every instance. The command invokes it directly, so it must be assigned
	/// before any edit button is pressed, or the call fails on a null delegate.
	/// </summary>
	public static Func<NorrorelTranslateToken, MultiLanguageText, int?, string, bool, bool, Task<MultiLanguageText>> ShowEditLocaleDialog = null;

	public NorrorelTextStyle TextStyleForCustomFormat
	{
		get => (NorrorelTextStyle)GetValue( TextStyleForCustomFormatProperty );
		set => SetValue( TextStyleForCustomFormatProperty, value );
	}

	public static readonly DependencyProperty AllowCustomFormattingProperty = DependencyProperty.Register(
		nameof(AllowCustomFormatting),
		typeof(bool),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( false ) );

	public bool AllowCustomFormatting
	{
		get => (bool)GetValue( AllowCustomFormattingProperty );
		set => SetValue( AllowCustomFormattingProperty, value );
	}

	/// <summary>
	/// Only forwarded to the dialog; formatting of the inner label is governed separately by
	/// AllowCustomFormatting.
	/// </summary>
	public static readonly DependencyProperty AllowRichTextFormatProperty = DependencyProperty.Register(
		nameof(AllowRichTextFormat),
		typeof(bool),
		typeof(NorrorelMultiLanguageLabel),
		new PropertyMetadata( false ) );

	public bool AllowRichTextFormat
	{
		get => (bool)GetValue( AllowRichTextFormatProperty );
		set => SetValue( AllowRichTextFormatProperty, value );
	}
}
