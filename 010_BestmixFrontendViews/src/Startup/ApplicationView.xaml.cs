using System.Windows;
using System.Windows.Controls;
using Bestmix.Frontend.Reporting;
using Bestmix.Frontend.ViewModels;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Bestmix.Frontend.Views.Startup
{
    /// <summary>
    /// Interaction logic for ApplicationView.xaml
    /// </summary>
    public partial class ApplicationView : NorrorelWindow
    {
    }
}
