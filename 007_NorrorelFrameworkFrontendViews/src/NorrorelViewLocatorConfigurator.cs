/*
 * Replaces Caliburn.Micro's view lookup so that a model type carrying UseViewFromAttribute reuses
 * the view of another view-model type. Configure must run before any view is located.
 */
using Norrorel.Framework.Frontend.Attributes;
using Caliburn.Micro;

using System.Linq;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.Views
{
    public static class NorrorelViewLocatorConfigurator
    {
        public static void Configure()
        {
            ViewLocator.LocateForModelType = (modelType, displayLocation, context) =>
            {
                // Inherited attributes count, and the first one found wins.
                var viewModelType = modelType.GetCustomAttributes(typeof(UseViewFromAttribute), true)
                                       .Cast<UseViewFromAttribute>()
                                       .FirstOrDefault()?.ViewModelType;

                var viewType = ViewLocator.LocateTypeForModelType(viewModelType ?? modelType, displayLocation, context);

                // A placeholder TextBlock is returned instead of throwing.
                if (viewType is null)
                    return new TextBlock { Text = $"Cannot find view for {modelType}." };

                return ViewLocator.GetOrCreateViewType(viewType);
            };
        }
    }
}
