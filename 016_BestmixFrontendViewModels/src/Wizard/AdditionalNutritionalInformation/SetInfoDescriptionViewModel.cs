/*
 * A wizard page for editing a multi-language description that lives in a shared nutritional-info
 * object. The constructor copies the shared description into InfoDescription. OnInitialized then
 * builds a form bound to that property. UpdateState writes the edited value back to the shared
 * object, so other pages using that object see an edit only after UpdateState has run.
 */
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation
{
    public class SetInfoDescriptionViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Stays null until OnInitialized calls BuildDescriptionForm, so a view bound to it has no
        /// form before initialization.
        /// </summary>
        private NorrorelFormContext<SetInfoDescriptionViewModel> _descriptionFormContext;

        private MultiLanguageText _infoDescription;

        public override NorrorelTranslateToken DisplayToken
        {
            get { return NorrorelTranslateToken.Field_Description; }
        }

        protected ISharedNutritionalInfo SharedState { get; }
        public NorrorelFormContext<SetInfoDescriptionViewModel> DescriptionFormContext
        {
            get => _descriptionFormContext;
            set
            {
                if (Equals(_descriptionFormContext, value))
                {
                    return;
                }

                _descriptionFormContext = value;
                OnPropertyChanged();
            }
        }
        
        public MultiLanguageText InfoDescription
        {
            get => _infoDescription;
            set
            {
                if (_infoDescription == value)
                {
                    return;
                }
                _infoDescription = value;
                OnPropertyChanged();
            }
        }

        public SetInfoDescriptionViewModel(ISharedNutritionalInfo sharedState)
        {
            SharedState = sharedState;

            // Seeds the edit field from the shared state. The setter raises a change notification
            // here, but no form exists yet at this point.
            InfoDescription = sharedState.InfoDescription;
            Header = BestmixToken.UiLabel_SetDescription;
        }
        
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            BuildDescriptionForm();
        }

        private void BuildDescriptionForm()
        {
            NorrorelFormContext<SetInfoDescriptionViewModel> formContext =
                new NorrorelFormContext<SetInfoDescriptionViewModel>();
            // The lambda selects InfoDescription, so the form field reads and writes that property
            // on the entity assigned below.
            formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.InfoDescription);
            formContext.Entity = this;

            // Assigning through the property raises a change notification, so a bound view picks
            // up the new form.
            DescriptionFormContext = formContext;
        }

        public override async Task UpdateState()
        {
            await base.UpdateState();

            // Pushes the edited text back into the shared object so other pages holding the same
            // instance read the new value.
            SharedState.InfoDescription = InfoDescription;
        }
    }
}
