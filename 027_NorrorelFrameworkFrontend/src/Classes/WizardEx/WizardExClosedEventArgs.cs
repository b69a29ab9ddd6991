/*
 * Event data carrying a boolean dialog result that is fixed at construction.
 */
namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
    public class WizardExClosedEventArgs : EventArgs
    {
        public WizardExClosedEventArgs(bool dialogResult)
        {
            DialogResult = dialogResult;
        }

        public bool DialogResult { get; }
    }
}
