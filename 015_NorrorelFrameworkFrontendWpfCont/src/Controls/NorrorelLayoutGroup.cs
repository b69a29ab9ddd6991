/*
 * Turns a DevExpress layout group into a locked, vertically stacked container whose only user
 * interaction is optional resizing. The constructor sets these defaults. The ResizeMode change
 * callback maps a single enum value onto the base control's attached horizontal and vertical
 * sizing flags. Where vertical sizing is on, it also widens a zero bottom margin. Sizers come from
 * NorrorelElementSizers, as in NorrorelLayoutControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Controls.LayoutControl;
using DevExpress.Xpf.LayoutControl;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelLayoutGroup : LayoutGroup
    {

        /// <summary>
        /// The default is None, and the callback runs only when the value changes, so a group left
        /// at None never has its sizing flags set by this code.
        /// </summary>
        public static readonly DependencyProperty ResizeModeProperty =
            DependencyProperty.Register("ResizeMode", typeof (LayoutGroupResizeMode), typeof (NorrorelLayoutGroup),
                                        new PropertyMetadata(LayoutGroupResizeMode.None, LayoutGroupResizeModeChanged));

        #region [public]

        public NorrorelLayoutGroup()
        {
            View = LayoutGroupView.Group;
            Orientation = Orientation.Vertical;
            //IsLocked = true to disable default drag-'n'-drop feature of devexpress layout controls!
            IsLocked = true;
            AllowBringChildIntoView = false;
            UseLayoutRounding = true;
        }

        protected override ElementSizers CreateItemSizers()
        {
            return new NorrorelElementSizers(this);
        }

        private static void LayoutGroupResizeModeChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
        {
            var norrorelControl = (NorrorelLayoutGroup) dpo;
            if (args.NewValue == null)
                return;
            // Each case sets both flags, so moving between modes clears whichever flag the new
            // mode does not use. For example, going from Both to Vertical turns horizontal sizing
            // off.
            switch ((LayoutGroupResizeMode) args.NewValue)
            {
                case LayoutGroupResizeMode.None:
                    norrorelControl.SetValue(DevExpress.Xpf.LayoutControl.LayoutControl.AllowVerticalSizingProperty, false);
                    norrorelControl.SetValue(DevExpress.Xpf.LayoutControl.LayoutControl.AllowHorizontalSizingProperty, false);
                    break;
                case LayoutGroupResizeMode.Horizontal:
                    norrorelControl.SetValue(DevExpress.Xpf.LayoutControl.LayoutControl.AllowHorizontalSizingProperty, true);
                    norrorelControl.SetValue(DevExpress.Xpf.LayoutControl.LayoutControl.AllowVerticalSizingProperty, false);
                    break;
                case LayoutGroupResizeMode.Vertical:
                    norrorelControl.SetValue(DevExpress.Xpf.LayoutControl.LayoutControl.AllowVerticalSizingProperty, true);
                    // A zero bottom margin becomes 5 when vertical sizing is on, for example
                    // 2,2,2,0 becomes 2,2,2,5. A non-zero bottom margin is kept. Switching back to
                    // None or Horizontal does not restore it to 0.
                    if (norrorelControl.Margin.Bottom == 0)
                        norrorelControl.Margin = new Thickness(norrorelControl.Margin.Left, norrorelControl.Margin.Top, norrorelControl.Margin.Right, 5);
                    norrorelControl.SetValue(DevExpress.Xpf.LayoutControl.LayoutControl.AllowHorizontalSizingProperty, false);
                    break;
                case LayoutGroupResizeMode.Both:
                    norrorelControl.SetValue(DevExpress.Xpf.LayoutControl.LayoutControl.AllowHorizontalSizingProperty, true);
                    norrorelControl.SetValue(DevExpress.Xpf.LayoutControl.LayoutControl.AllowVerticalSizingProperty, true);
                    if (norrorelControl.Margin.Bottom == 0)
                        norrorelControl.Margin = new Thickness(norrorelControl.Margin.Left, norrorelControl.Margin.Top, norrorelControl.Margin.Right, 5);
                    break;
                default:
                    // Reached only for values outside the four named members, such as an integer
                    // cast to the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public LayoutGroupResizeMode ResizeMode
        {
            get => (LayoutGroupResizeMode)GetValue(ResizeModeProperty);
            set => SetValue(ResizeModeProperty, value);
        }

        #endregion
    }
}
