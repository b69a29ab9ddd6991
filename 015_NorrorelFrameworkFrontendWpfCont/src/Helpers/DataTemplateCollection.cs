/*
 * A DataTemplate-typed subclass of NorrorelObservableCollection that adds no members of its own.
 */
using System.Windows;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public class DataTemplateCollection : NorrorelObservableCollection<DataTemplate>
    {

    }
}
