using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common
{
    /// <summary>
    /// Interaction logic for LibraryValuesView.xaml
    /// </summary>
    public partial class LibraryValuesView : NorrorelUserControl
    {
        /// <summary>
        /// XAML markup needs this public parameterless constructor to create the view.
        /// </summary>
        public LibraryValuesView()
        {
        }
    }
}
