/*
 * Provides a resize grip that changes the Width and Height of another element, ResizeTarget, while
 * the user drags it. A class handler for DragDelta, registered once in the static constructor,
 * applies each drag step to the target for every instance. ThumbPosition names the corner the grip
 * sits in: it sets the grip's alignment on initialization and on each change, and decides which
 * drag directions shrink the target. The cursor over the grip follows the allowed resize
 * directions and is restored when the mouse leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Norrorel.Framework.Frontend.Enums.Thumb;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelThumb : Thumb
    {

        public static readonly DependencyProperty ThumbPositionProperty;
        public static readonly DependencyProperty ResizeTargetProperty;
        public static readonly DependencyProperty AllowHorizontalResizeProperty;
        public static readonly DependencyProperty AllowVerticalResizeProperty;

        /// <summary>
        /// Cursor in effect before the mouse entered, put back in OnMouseLeave.
        /// </summary>
        private Cursor _cursor;

        #region Constructors

        static NorrorelThumb()
        {
            ThumbPositionProperty = DependencyProperty.Register("ThumbPosition", typeof(NorrorelThumbPosition), typeof(NorrorelThumb),
                new PropertyMetadata(NorrorelThumbPosition.BottomRight, ThumbPositionChangedCallback));
            ResizeTargetProperty = DependencyProperty.Register("ResizeTarget", typeof(FrameworkElement), typeof(NorrorelThumb), new PropertyMetadata(default(FrameworkElement)));
            AllowHorizontalResizeProperty = DependencyProperty.Register("AllowHorizontalResize", typeof(bool), typeof(NorrorelThumb), new PropertyMetadata(true));
            AllowVerticalResizeProperty = DependencyProperty.Register("AllowVerticalResize", typeof(bool), typeof(NorrorelThumb), new PropertyMetadata(true));

            // A class handler runs for every NorrorelThumb without any per-instance subscription.
            EventManager.RegisterClassHandler(typeof(NorrorelThumb), DragDeltaEvent, new DragDeltaEventHandler(NorrorelThumb_DragDelta));
        }

        /// <summary>
        /// Each axis is handled on its own and only when allowed. Example for a BottomLeft grip:
        /// ActualWidth 200 and HorizontalChange 10 give a width of 190, while the same drag on a
        /// BottomRight grip gives 210.
        /// </summary>
        private static void NorrorelThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            NorrorelThumb thumb = (NorrorelThumb)sender;
            if (thumb.ResizeTarget is null)
            {
                return;
            }

            if (thumb.AllowHorizontalResize)
            {
                // The new size is the current rendered size plus the drag delta (negated for a left
                // grip), so it does not depend on a Width that is still NaN (auto).
                double width = thumb.ResizeTarget.ActualWidth + (thumb.ThumbPosition == NorrorelThumbPosition.TopLeft || thumb.ThumbPosition == NorrorelThumbPosition.BottomLeft ? -e.HorizontalChange : e.HorizontalChange);
                // An unset or infinite MinWidth counts as 0. The new width is applied only when it
                // is strictly above both 0 and the minimum, so a drag that would reach MinWidth
                // leaves the last width in place.
                double minWidth = double.IsNaN(thumb.ResizeTarget.MinWidth) || double.IsInfinity(thumb.ResizeTarget.MinWidth) ? 0 : thumb.ResizeTarget.MinWidth;
                if (width > 0 && width > minWidth)
                {
                    thumb.ResizeTarget.Width = width;
                }
            }

            if (thumb.AllowVerticalResize)
            {
                // Top grips negate the vertical change: dragging a TopRight grip up by 10
                // (VerticalChange -10) on a target 100 high gives 110.
                double height = thumb.ResizeTarget.ActualHeight + (thumb.ThumbPosition == NorrorelThumbPosition.TopLeft || thumb.ThumbPosition == NorrorelThumbPosition.TopRight ? -e.VerticalChange : e.VerticalChange);
                double minHeight = double.IsNaN(thumb.ResizeTarget.MinHeight) || double.IsInfinity(thumb.ResizeTarget.MinHeight) ? 0 : thumb.ResizeTarget.MinHeight;
                if (height > 0 && height > minHeight)
                {
                    thumb.ResizeTarget.Height = height;
                }
            }
        }


        public NorrorelThumb()
            : base()
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// With both axes allowed the diagonal cursor is used whatever the corner; with neither
        /// allowed the cursor stays as it was.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this._cursor = this.Cursor;

            if (this.AllowHorizontalResize && this.AllowVerticalResize)
            {
                this.Cursor = Cursors.SizeNWSE;
            }
            else if (this.AllowHorizontalResize)
            {
                this.Cursor = Cursors.SizeWE;
            }
            else if (this.AllowVerticalResize)
            {
                this.Cursor = Cursors.SizeNS;
            }
        }


        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this.Cursor = _cursor;
        }

        /// <summary>
        /// The change callback fires only on changes, so without this call the default BottomRight
        /// would never set the alignment.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ApplyThumbPosition();
        }

        /// <summary>
        /// Pins the grip to the chosen corner of its container through its alignment; a value
        /// outside the four corners throws.
        /// </summary>
        protected void ApplyThumbPosition()
        {
            switch (ThumbPosition)
            {
                case NorrorelThumbPosition.TopLeft:
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Top;
                    break;
                case NorrorelThumbPosition.TopRight:
                    HorizontalAlignment = HorizontalAlignment.Right;
                    VerticalAlignment = VerticalAlignment.Top;
                    break;
                case NorrorelThumbPosition.BottomRight:
                    HorizontalAlignment = HorizontalAlignment.Right;
                    VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case NorrorelThumbPosition.BottomLeft:
                    HorizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static void ThumbPositionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelThumb control = (NorrorelThumb)d;
            if (e.NewValue is NorrorelThumbPosition)
            {
                control.ApplyThumbPosition();
            }
        }

        #endregion

        #region Properties

        public NorrorelThumbPosition ThumbPosition
        {
            get => (NorrorelThumbPosition)GetValue(ThumbPositionProperty);
            set => SetValue(ThumbPositionProperty, value);
        }

        /// <summary>
        /// Element resized by drags; while it is null, drags do nothing.
        /// </summary>
        public FrameworkElement ResizeTarget
        {
            get => (FrameworkElement)GetValue(ResizeTargetProperty);
            set => SetValue(ResizeTargetProperty, value);
        }

        public bool AllowHorizontalResize
        {
            get => (bool)GetValue(AllowHorizontalResizeProperty);
            set => SetValue(AllowHorizontalResizeProperty, value);
        }

        public bool AllowVerticalResize
        {
            get => (bool)GetValue(AllowVerticalResizeProperty);
            set => SetValue(AllowVerticalResizeProperty, value);
        }

        #endregion
    }
}
