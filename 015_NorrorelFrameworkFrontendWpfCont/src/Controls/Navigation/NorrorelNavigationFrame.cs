/*
 * Creates a DevExpress navigation frame that fades between pages. Its ViewModel property is copied
 * into Caliburn.Micro's View.Model attached property, so Caliburn's view location and binding work
 * on this frame.
 */
using Caliburn.Micro;
using DevExpress.Xpf.WindowsUI;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Navigation
{
    public class NorrorelNavigationFrame : NavigationFrame
    {

        public NorrorelNavigationFrame()
        {
            AnimationType = AnimationType.Fade;
        }

        public object ViewModel
        {
            get { return this.GetValue(ViewModelProperty); }
            set { this.SetValue(ViewModelProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel),
            typeof(object), typeof(NorrorelNavigationFrame),
            new PropertyMetadata(null, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NorrorelNavigationFrame norrorelNavigationFrame = (NorrorelNavigationFrame)d;
            object newViewModel = e.NewValue;

            // Setting View.Model lets Caliburn.Micro locate the view for the model and bind it. A
            // null model is copied through too.
            norrorelNavigationFrame.SetValue(View.ModelProperty, newViewModel);
        }
    }
}
