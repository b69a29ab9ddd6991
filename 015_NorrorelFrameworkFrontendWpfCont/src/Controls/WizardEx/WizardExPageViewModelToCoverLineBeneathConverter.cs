/*
 * Decides whether the white cover segment over a step's lower line is shown. It is Visible only
 * when the page is not the last one in the wizard context and its step is optional or its view
 * model is a finisher; otherwise it is Collapsed. Only values[0] is read.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Norrorel.Framework.Frontend.Classes.WizardEx;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.WizardEx;

public class WizardExPageViewModelToCoverLineBeneathConverter : IMultiValueConverter
{
    private readonly IWizardExContext _wizardContext;

    public WizardExPageViewModelToCoverLineBeneathConverter(IWizardExContext wizardContext)
    {
        _wizardContext = wizardContext;
    }

    public object? Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        var currentPageViewModel = (IWizardExPage)values[0]!;

        var visibility = Visibility.Collapsed;
        // With 3 pages only indexes 0 and 1 pass this test, so the last page never shows the
        // segment.
        if (currentPageViewModel.PageIndex < _wizardContext.Pages.Count - 1)
        {
            if (!currentPageViewModel.ProgressStep.IsRequired || currentPageViewModel.ViewModel.IsFinisher)
            {
                visibility = Visibility.Visible;
            }
        }

        return visibility;
    }

    public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
