
/*
 * Scope guard for busy work in a wizard: creating it disables Previous, Next and Finish and starts
 * a wait cursor, and Dispose re-enables them and ends the cursor, which suits a using block.
 */
namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
    public class WizardExButtonDisabler : IDisposable
    {
        private readonly IWizardExPageContext _wizard;
        private readonly Norrorel.Framework.Frontend.Interfaces.Other.IWaitCursor _waitCursor;

        public WizardExButtonDisabler(IWizardExPageViewModel page)
        {
            // With a null page, _wizard stays null, so SetButtonState and Dispose change nothing.
            if (page == null) return;

            _wizard = page.Wizard;
            _waitCursor = page.WaitCursor?.CreateWaitCursor();

            SetButtonState(false);
        }

        public WizardExButtonDisabler(IWizardExPageContext wizardContext, bool disableCancelButton = false)
        {
            if (wizardContext == null) return;

            _wizard = wizardContext;
            _waitCursor = wizardContext.CurrentPage?.WaitCursor?.CreateWaitCursor();

            SetButtonState(false, disableCancelButton);
        }

        public void Dispose()
        {
            SetButtonState(true);
            _waitCursor?.Dispose();
        }

        private void SetButtonState(bool enabled, bool disableCancelButton = false)
        {
            if (_wizard == null) return;

            _wizard.IsPreviousEnabled = enabled;
            _wizard.IsNextEnabled = enabled;
            _wizard.IsFinishEnabled = enabled;
            // Cancel is set to the inverse of the flag, so the page constructor and Dispose, which
            // pass the default false, leave Cancel enabled.
            _wizard.IsCancelEnabled = !disableCancelButton;
        }
    }
}
