/*
 * Shows an extended wizard context as a dialog with its image as icon. It closes itself when the
 * context raises CloseWizard and unsubscribes during cleanup so the context no longer reaches it.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.WizardEx;


namespace Norrorel.Framework.Frontend.ViewModels.Wrappers;

public class WizardExDialogWrapperViewModel : WizardExViewModelBase
{
    private IWizardExContext _wizardContext;

    public WizardExDialogWrapperViewModel(IWizardExContext wizard) : base(wizard)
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
