/*
 * Adds up to two extra buttons to a command editor: a cancel-glyph clear button and an image
 * select-from-list button. Each runs the command bound to it and receives the editor's
 * CommandParameter. A button is added only when its command is set and the editor is not
 * read-only. Adding is tried on load, whenever either command changes and whenever read-only
 * changes. Each button is a single instance that is added once and never removed; read-only only
 * hides it.
 */
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
	public class NorrorelMultiSelect : NorrorelCommandEdit
	{
		/// <summary>
		/// Single instances for the editor's lifetime; the Contains checks depend on this identity.
		/// </summary>
		private readonly ButtonInfo _clearButton = new ButtonInfo();
		private readonly ButtonInfo _selectFromListButton = new ButtonInfo();

		public NorrorelMultiSelect() : base(false)
		{
		}

		/// <summary>
		/// Adds buttons for commands that were set before the control loaded.
		/// </summary>
		protected override void OnLoadedInternal()
		{
			base.OnLoadedInternal();

			AddClearButtonIfNeeded();
			AddSelectFromListButtonIfNeeded();
		}

		public static readonly DependencyProperty SelectFromListCommandProperty = DependencyProperty.Register(
			nameof(SelectFromListCommand), typeof(ICommand), typeof(NorrorelMultiSelect),
			new PropertyMetadata(default(ICommand),
				(d, e) =>
				{
					var control = (NorrorelMultiSelect)d;
					control.AddSelectFromListButtonIfNeeded();
				}));

		public ICommand SelectFromListCommand
		{
			get => (ICommand)GetValue(SelectFromListCommandProperty);
			set => SetValue(SelectFromListCommandProperty, value);
		}

		public static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register(
			nameof(ClearCommand), typeof(ICommand), typeof(NorrorelMultiSelect),
			new PropertyMetadata(default(ICommand),
				(d, e) =>
				{
					var control = (NorrorelMultiSelect)d;
					control.AddClearButtonIfNeeded();
				}));

		public ICommand ClearCommand
		{
			get => (ICommand)GetValue(ClearCommandProperty);
			set => SetValue(ClearCommandProperty, value);
		}

		/// <summary>
		/// Adding runs first, so switching read-only off can add buttons whose commands were set
		/// earlier. Hidden rather than Collapsed keeps their layout space.
		/// </summary>
		protected override void OnIsReadOnlyChanged()
		{
			base.OnIsReadOnlyChanged();

			AddClearButtonIfNeeded();
			AddSelectFromListButtonIfNeeded();

			_clearButton.Visibility = IsReadOnly ? Visibility.Hidden : Visibility.Visible;
			_selectFromListButton.Visibility = IsReadOnly ? Visibility.Hidden : Visibility.Visible;
		}

		private void AddSelectFromListButtonIfNeeded()
		{
			// The Contains check makes repeated calls from load and property callbacks add the
			// button at most once. A command set while read-only adds nothing until load,
			// another command change or read-only being switched off.
			if(SelectFromListCommand != null && !IsReadOnly && !Buttons.Contains(_selectFromListButton))
			{
				// Content is set before the button is added so it appears with its image.
				ApplySelectFromListButtonContent();
				
				// Both the command and its parameter come from this editor's properties rather
				// than being fixed copies.
				_selectFromListButton.BindTo(CommandButtonInfo.CommandProperty, () => SelectFromListCommand);
				_selectFromListButton.BindTo(CommandButtonInfo.CommandParameterProperty, () => CommandParameter);
				Buttons.Add(_selectFromListButton);
			}
		}

		private void AddClearButtonIfNeeded()
		{
			if(ClearCommand != null && !IsReadOnly && !Buttons.Contains(_clearButton))
			{
				// Uses the built-in cancel glyph with no image.
				_clearButton.GlyphKind = GlyphKind.Cancel;

				_clearButton.BindTo(CommandButtonInfo.CommandProperty, () => ClearCommand);
				_clearButton.BindTo(CommandButtonInfo.CommandParameterProperty, () => CommandParameter);
				Buttons.Add(_clearButton);
			}
		}
		
        /// <summary>
        /// Builds a 16×16 small image from ListSelectionImage and turns the glyph off so only the
        /// image shows.
        /// </summary>
        private void ApplySelectFromListButtonContent()
        {
            Image image = new Image() { Source = ListSelectionImage.ToImageSource(NorrorelImageSize.Small) };
            image.Width = image.Height = 16;
            _selectFromListButton.Content = image;
            _selectFromListButton.GlyphKind = GlyphKind.None;
        }
        
		public void ApplyListSelectionImage()
		{
		    ApplySelectFromListButtonContent();
		}
        
		/// <summary>
		/// Can run before the button is added; the content is then already in place when it is
		/// added.
		/// </summary>
		private static void ListSelectionImageChangedCallback(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			var multiSelectControl = (NorrorelMultiSelect)d;

			if(e.NewValue is NorrorelImage)
				multiSelectControl.ApplyListSelectionImage();
		}

		/// <summary>
		/// Default SelectFromList.
		/// </summary>
		public static readonly DependencyProperty ListSelectionImageProperty = DependencyProperty.Register(
			nameof(ListSelectionImage), typeof(NorrorelImage), typeof(NorrorelMultiSelect),
			new PropertyMetadata(NorrorelImage.SelectFromList, ListSelectionImageChangedCallback));

		public NorrorelImage ListSelectionImage
		{
			get => (NorrorelImage)GetValue(ListSelectionImageProperty);
			set => SetValue(ListSelectionImageProperty, value);
		}
	}
}
