using System.Windows.Controls;

namespace Bestmix.Frontend.Views.Startup
{
    /// <summary>
    /// Interaction logic for BackgroundTasksView.xaml
    /// </summary>
    public partial class BackgroundTasksView : UserControl
    {
        /// <summary>
        /// No InitializeComponent call, so content declared in the XAML is not loaded by this
        /// constructor.
        /// </summary>
        public BackgroundTasksView()
        {
        }
    }
}
