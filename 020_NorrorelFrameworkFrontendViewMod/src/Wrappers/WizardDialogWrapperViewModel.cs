/*
 * Shows a wizard context as a dialog with the wizard's image as its icon, closes itself when the
 * context raises CloseWizard, and detaches that handler during cleanup.
 */
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Norrorel.Framework.Frontend.ViewModels.Wrappers;

public class WizardDialogWrapperViewModel : WizardViewModelBase
{
    private IWizardContext _wizardContext;

    public WizardDialogWrapperViewModel(IWizardContext wizard) : base(wizard)
    {
        _wizardContext = wizard;

        Icon = wizard.Image;

        wizard.CloseWizard += CloseWizard;
    }


    private async void CloseWizard(object o, EventArgs e)
    {
        await TryCloseAsync(null);
    }

    protected override Task OnCleanup()
    {
        _wizardContext.CloseWizard -= CloseWizard;

        return base.OnCleanup();
    }
}
