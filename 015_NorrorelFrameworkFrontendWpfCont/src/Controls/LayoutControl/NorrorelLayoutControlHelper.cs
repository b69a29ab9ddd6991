/*
 * Defines two attached properties for element sizers: NorrorelSide, a Side defaulting to
 * Side.None, and IsSideSet. The change callback on IsSideSet copies the sizer's current Side into
 * NorrorelSide. That copy is queued on the dispatcher rather than done inside the callback.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.LayoutControl
{
    public class NorrorelLayoutControlHelper
    {
        public static readonly DependencyProperty NorrorelSideProperty = DependencyProperty.RegisterAttached("NorrorelSide", typeof(Side),
                                                                typeof(NorrorelLayoutControlHelper), new PropertyMetadata(Side.None));

        public static Side GetNorrorelSide(DependencyObject obj)
        {
            return (Side)obj.GetValue(NorrorelSideProperty);
        }

        public static void SetNorrorelSide(DependencyObject obj, Side value)
        {
            obj.SetValue(NorrorelSideProperty, value);
        }


        public static readonly DependencyProperty IsSideSetProperty =
           DependencyProperty.RegisterAttached("IsSideSet", typeof(bool), typeof(NorrorelLayoutControlHelper), new PropertyMetadata(false, OnChanged));

        public static bool GetIsSideSet(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSideSetProperty);
        }
        public static void SetIsSideSet(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSideSetProperty, value);
        }

        /// <summary>
        /// Mirrors an ElementSizer's Side into NorrorelSide whenever IsSideSet changes, in either
        /// direction.
        /// </summary>
        static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is expected to be an ElementSizer; for any other object sz is null.
            var sz = d as ElementSizer;
            // Queued at Input priority on the current thread's dispatcher, so NorrorelSide updates
            // only after already-queued higher-priority work runs; the new IsSideSet value in e is
            // never read.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                var s = sz.Side;
                SetNorrorelSide(sz, s);
            }));
        }
    }
}
