/*
 * Tracks which of several named finisher pages is active and swaps one for another inside a
 * wizard. The constructor and the string overload of SwitchActiveFinisher both resolve a finisher
 * through the subclass's DetermineActiveFinisher. A swap marks every known finisher as switching,
 * registers the new one as a page and as the finisher, lets the subclass unregister the old one,
 * and then clears the switching mark.
 */
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
    public abstract class WizardDynamicFinisherManager : IWizardDynamicFinisherManager
    {
        protected Dictionary<string, IWizardDynamicFinisher> DynamicFinishersByName { get; set; }
        public IWizardDynamicFinisher ActiveFinisher { get; protected set; }

        public WizardDynamicFinisherManager(Dictionary<string, IWizardDynamicFinisher> dynamicFinishersByName, string defaultPageEnumValue)
        {
            DynamicFinishersByName = dynamicFinishersByName;
            // The dictionary is assigned first, so DetermineActiveFinisher can already look
            // finishers up in it here.
            ActiveFinisher = DetermineActiveFinisher(defaultPageEnumValue);
        }

        public virtual async Task SwitchActiveFinisher(string enumValue, IWizardPageContext wizard)
        {
            var newFinisher = DetermineActiveFinisher(enumValue);
            await SwitchActiveFinisher(newFinisher, wizard);
        }

        protected virtual async Task SwitchActiveFinisher(IWizardDynamicFinisher newFinisher, IWizardPageContext wizard)
        {
            var oldFinisher = ActiveFinisher;

            // Interface-typed operands compare by reference, so re-selecting the same instance
            // returns without touching any flags.
            if (newFinisher == oldFinisher) return;

            ToggleSwitchingState(true);

            // activate new finisher
            ActiveFinisher = newFinisher;
            // The index is read before RegisterFinisher runs; if the wizard's finisher sits at
            // index 3, the new finisher is registered at 4.
            await wizard.RegisterPage(ActiveFinisher, wizard.Finisher.PageIndex + 1);
            wizard.RegisterFinisher(ActiveFinisher);

            // deactivate old finisher
            await UnregisterOldFinisher(oldFinisher, wizard);
            ToggleSwitchingState(false);
        }

        protected abstract Task UnregisterOldFinisher(IWizardDynamicFinisher oldFinisher, IWizardPageContext wizard);

        protected abstract IWizardDynamicFinisher DetermineActiveFinisher(string enumValue);


        protected void ToggleSwitchingState(bool isSwitching)
        {
            // Sets the flag on every finisher in the dictionary, not only the old and new ones.
            DynamicFinishersByName.Values.ForEach(x => x.IsSwitchingFinisher = isSwitching);
        }
    }
}
