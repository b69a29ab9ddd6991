/*
 * Carries the dialog result with which a wizard was closed.
 */
namespace Norrorel.Framework.Frontend.Classes.Wizard;

public class WizardClosedEventArgs : EventArgs
{
    public WizardClosedEventArgs(bool dialogResult)
    {
        DialogResult = dialogResult;
    }

    public bool DialogResult { get; }
}
