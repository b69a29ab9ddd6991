/*
 * Picks the brush for the line above a step circle. It is transparent when the page has no
 * previous page, the disabled brush when its progress step reports the previous step as not
 * accessible, and the highlight brush otherwise. Only values[0] is read; the second bound value
 * just makes WPF run the converter again.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.WizardEx;

public class WizardExPageViewModelToLineAboveColorConverter : IMultiValueConverter
{
    private readonly IWizardExContext _wizardContext;
    private readonly SolidColorBrush _highlightBrush;
    private readonly SolidColorBrush _disabledBrush;

    public WizardExPageViewModelToLineAboveColorConverter(IWizardExContext wizardContext, SolidColorBrush highlightBrush, SolidColorBrush disabledBrush)
    {
        _wizardContext = wizardContext;
        _highlightBrush = highlightBrush;
        _disabledBrush = disabledBrush;
    }

    public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        var currentPageViewModel = (IWizardExPageViewModel)values[0];

        if (!currentPageViewModel.HasPrevious)
        {
            return NorrorelColor.Transparent.ToSolidColorBrush();
        }

        // The step is found by indexing the context's Pages with the view model's PageIndex, so
        // that index must lie within Pages.
        if (!_wizardContext.Pages[currentPageViewModel.PageIndex].ProgressStep.IsPreviousStepAccessible)
        {
            return _disabledBrush;
        }

        return _highlightBrush;
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
