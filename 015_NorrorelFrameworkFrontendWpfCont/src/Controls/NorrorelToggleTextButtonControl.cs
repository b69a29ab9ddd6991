/*
 * Turns a label into a clickable text toggle. An unselected item is underlined and clicking it
 * runs its command, while a selected item has no underline and its command is not run. The control
 * never changes IsSelected itself; callers set it, for example from
 * MouseLeftButtonDownAdditionalAction, which runs after the command on every allowed click.
 * CanClickDynamic, when set, is asked on each click whether to allow it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelToggleTextButtonControl : NorrorelLabel
    {
        public const string NorrorelToggleTextButtonColor = "#797979";

        private bool _isSelected;

        public NorrorelToggleTextButtonControl() { }

        public NorrorelToggleTextButtonControl(NorrorelTranslateToken translateToken, ICommand buttonClickedCommand, Func<bool>? canClickDynamic = null, bool isSelected = false)
        {
            TranslateToken = translateToken;
            MouseLeftButtonDownCommand = buttonClickedCommand;

            VerticalAlignment = VerticalAlignment.Center;
            Margin = new Thickness(5, 0, 0, 0);
            Foreground = NorrorelColor.FromHexValueOrName(NorrorelToggleTextButtonColor).ToSolidColorBrush();

            if (buttonClickedCommand != null)
            {
                Cursor = Cursors.Hand;
            }

            // InvokeCommand runs while _isSelected is still false, so a control created as
            // selected executes its command once; setting IsSelected first would block that call.
            // CanClickDynamic is not yet set and so not consulted.
            if (isSelected)
            {
                InvokeCommand();
            }

            IsSelected = isSelected;
            CanClickDynamic = canClickDynamic;
        }

        public ICommand MouseLeftButtonDownCommand { get; }
        public Action<NorrorelToggleTextButtonControl>? MouseLeftButtonDownAdditionalAction { get; set; }
        public Func<bool>? CanClickDynamic { get; set; }


        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                _isSelected = value;
                ApplyTextDecoration();
            }
        }

        private void ApplyTextDecoration()
        {
            if (_isSelected)
            {
                TextDecorations.Clear();
            }
            else
            {
                TextDecorations.Add(System.Windows.TextDecorations.Underline);
            }
        }

        /// <summary>
        /// Marked handled so the press stops bubbling to parents; a missing CanClickDynamic counts
        /// as allowed, and the additional action runs even when the command is skipped.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
            if (CanClickDynamic?.Invoke() ?? true)
            {
                InvokeCommand();
                MouseLeftButtonDownAdditionalAction?.Invoke(this);
            }
        }

        /// <summary>
        /// Executes with a null parameter, and only when CanExecute allows it.
        /// </summary>
        private void InvokeCommand()
        {
            if (MouseLeftButtonDownCommand == null || _isSelected) return;

            if (MouseLeftButtonDownCommand.CanExecute(null))
            {
                MouseLeftButtonDownCommand.Execute(null);
            }
        }
    }
}
