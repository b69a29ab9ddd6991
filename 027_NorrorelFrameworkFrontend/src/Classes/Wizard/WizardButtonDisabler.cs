/*
 * Disables a wizard's Previous, Next and Finish buttons and shows a wait cursor for as long as an
 * instance lives. Disposing it enables all three buttons again, whatever state they had before,
 * and disposes the cursor. With a null page or context, both construction and Dispose do nothing.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;

namespace Norrorel.Framework.Frontend.Classes.Wizard;

public class WizardButtonDisabler : IDisposable
{
    private readonly IWizardPageContext _wizard;
    private readonly IWaitCursor _waitCursor;

    public WizardButtonDisabler(IWizardPageViewModel page)
    {
        if (page is null)
            return;

        _wizard = page.Wizard;
        _waitCursor = page.WaitCursor?.CreateWaitCursor(false);

        SetButtonState(false);
    }

    public WizardButtonDisabler(IWizardPageContext wizardContext)
    {
        if (wizardContext is null)
            return;

        _wizard = wizardContext;
        _waitCursor = wizardContext.CurrentPage?.WaitCursor?.CreateWaitCursor(false);

        SetButtonState(false);
    }

    public void Dispose()
    {
        SetButtonState(true);
        _waitCursor?.Dispose();
    }

    private void SetButtonState(bool enabled)
    {
        if (_wizard is null)
            return;

        _wizard.IsPreviousEnabled = enabled;
        _wizard.IsNextEnabled = enabled;
        _wizard.IsFinishEnabled = enabled;
    }
}
