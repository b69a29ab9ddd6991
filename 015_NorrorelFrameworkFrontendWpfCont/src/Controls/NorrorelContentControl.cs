using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Caliburn.Micro;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Represents a content control specifically designed for Norrorel applications, which binds to a ViewModel.
    /// </summary>
    public class NorrorelContentControl : ContentControl
    {
        /// <summary>
        /// Gets or sets the ViewModel associated with this content control.
        /// </summary>
        /// <remarks>
        /// This property allows you to bind a custom ViewModel to the content control, facilitating the MVVM pattern
        /// and enabling two-way data binding between the View and ViewModel.
        /// </remarks>
        public object ViewModel
        {
            get { return GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Callback method that is triggered when the ViewModel property changes.
        /// </summary>
        /// <param name="d">The dependency object that is changing.</param>
        /// <param name="e">The event data for the property change, containing the old and new values of the ViewModel property.</param>
        internal static async void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ContentControl userControl)
            {
                return;
            }

            // Only INorrorelViewModel values are hosted; null or other objects leave the current
            // view unchanged.
            if (e.NewValue is not INorrorelViewModel ourViewModel)
            {
                return;
            }

            // Caliburn.Micro finds and shows the view for the model. The parent comes from this
            // control's DataContext, so DataContext must already be set to the hosting view model.
            View.SetModel(userControl, ourViewModel);

            if (userControl.DataContext is INorrorelViewModel norrorelViewModel)
            {
                ourViewModel.SetParentConductor(norrorelViewModel);

                // A child is activated only when its parent is already active; otherwise
                // activation is left to the parent.
                if (norrorelViewModel.IsActive)
                {
                    await ourViewModel.ActivateAsync(CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Identifies the <see cref="ViewModel"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(object), typeof(NorrorelContentControl), new PropertyMetadata(null, OnViewModelChanged));
    }
}
