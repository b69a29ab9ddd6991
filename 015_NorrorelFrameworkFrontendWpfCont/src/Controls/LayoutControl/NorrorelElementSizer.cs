/*
 * Supplies a layout sizer that hides the resizing handle and paints a light gray background. Its
 * controller only lets resizing proceed while the left button is down and the pointer lies inside
 * the root NorrorelLayoutControl's AbsoluteBounds. NorrorelElementSizers creates these sizers and
 * copies its ItemStyle and SizingAreaWidth onto each one.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.LayoutControl
{
    public class NorrorelElementSizer : ElementSizer
    {
        public NorrorelElementSizer()
        {
            base.ShowResizingHandle = false;
            this.Background = NorrorelColor.LightGray.ToSolidColorBrush();
        }
        protected override ControlControllerBase CreateController() => new NorrorelElementSizerController(this);
    }
    public class NorrorelElementSizerController : ElementSizerController
    {
        public NorrorelElementSizerController(IElementSizer control) :
            base(control)
        { }
        /// <summary>
        /// Every other move is swallowed and base handling never runs: with the button up, outside
        /// the bounds, or when the parent is not a NorrorelLayoutGroup or its Root is not a
        /// NorrorelLayoutControl.
        /// </summary>
        protected override void OnMouseMove(DXMouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                var layoutGroup = this.Control.Parent as NorrorelLayoutGroup;
                if (layoutGroup != null)
                {
                    var control = layoutGroup.Root as NorrorelLayoutControl;
                    if (control != null)
                    {
                        if (control.AbsoluteBounds.Contains(e.GetPosition(null)) == true)
                        {
                            base.OnMouseMove(e);
                        }
                    }
                }
            }
        }
    }

    public class NorrorelElementSizers : ElementSizers
    {
        public NorrorelElementSizers(PanelBase container) : base(container) { }
        protected override ElementSizer CreateItem()
        {
            var sizer = new NorrorelElementSizer();
            // Style is assigned only when ItemStyle is non-null, so a null ItemStyle leaves the
            // sizer's default style in place.
            if (ItemStyle != null)
            {
                sizer.Style = ItemStyle;
            }
            sizer.SizingAreaWidth = SizingAreaWidth;
            return sizer;
        }
    }
}
