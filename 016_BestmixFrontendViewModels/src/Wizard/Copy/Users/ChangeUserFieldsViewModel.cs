/*
 * Final page of the user copy wizard. On initialisation it builds the header form, replaces the
 * base validator with the user validator, and creates a SubscriptionViewModel over the shared
 * UserCopyContext, loading the target into it at once for CopyToNew. OnActivated reloads the
 * subscription data when HasPendingChanges is set. OnFinish replaces the base flow: it checks
 * plan, seats, entity fields and options in that order, then runs SaveCopy, CreateOrEditUser and
 * SetUserOptions.
 */
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.User.ASM;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.User;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Users
{
    public class ChangeUserFieldsViewModel : CopyWizardFinisherPageViewModelBase<Domain.DomainObjects.User>
    {
        public Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext FormContext
        {
            get;
            private set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public override Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken DisplayToken => BestmixDomainType.User.TranslateToken;

        public Bestmix.Frontend.ViewModels.Management.SubscriptionViewModel SubscriptionViewModel
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public override async Task OnActivated()
        {
            // Runs only when changes are pending and the subscription view model exists. The flag
            // is then reset, so later activations skip the reload until it is set again.
            if (HasPendingChanges && SubscriptionViewModel != null)
            {
                SubscriptionViewModel.UpdateEntity(CopyContext.TargetEntity);
                await SubscriptionViewModel.AfterEntityOpen();

                HasPendingChanges = false;
            }
        }

        private readonly UserCopyContext _userCopyContext;
        
        public ChangeUserFieldsViewModel(UserCopyContext copyContext):base(copyContext)
        {
            _userCopyContext = copyContext;
            // The header uses the translated User name, lowercased, as the parameter of the
            // new-entity label.
            Header = BestmixToken.UILabel_NewEntity.WithParamsToLower(BestmixDomainType.User.TranslateToken.TokenTranslatedValue);
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            FormContext = await CreateFormContext();
            // From here on, property-change validation and ValidateEntity use the user rules in
            // place of the default rules set up by the base constructor.
            Validator = new Business.Validators.UserValidator(this);
            Validator.Subscribe(CopyContext.TargetEntity, Norrorel.Framework.Validation.SubscriptionMode.AfterPropertyChanged);
            SubscriptionViewModel = new SubscriptionViewModel(_userCopyContext);

            // Only CopyToNew loads the target into the subscription view at once; other copy
            // methods wait for OnActivated with HasPendingChanges set.
            if (_userCopyContext.CopyMethod == CopyMethod.CopyToNew)
            {
                SubscriptionViewModel?.UpdateEntity(CopyContext.TargetEntity);
                await SubscriptionViewModel?.AfterEntityOpen();
            }
        }

        public async Task<Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext> CreateFormContext()
        {
            var form = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);
            // The Code field is relabelled as the login field and widened on this form.
            var f = form.GetField(x => x.Code);
            f.TranslateToken = BestmixToken.Field_Login;
            f.DisplayWidth = Norrorel.Framework.Enums.DisplayWidth.Width600;
            // The lambda reads CopyContext.TargetEntity each time it is called, so the form
            // follows the context's current target.
            form.DynamicEntity = () => CopyContext.TargetEntity;
            return form;
        }

        private bool ValidateOptions()
        {
            // A single incompatible option blocks finishing, and one general message is added.
            if (SubscriptionViewModel.GetInvalidOptions().Any())
            {
                Errors.Add(BestmixToken.MsgBox_OptionsNotCompatibleGeneral);
                return false;
            }

            return true;
        }

        private bool ValidatePlan()
        {
            // A null or empty plan code counts as missing.
            if (string.IsNullOrEmpty(SubscriptionViewModel.Entity.SubscriptionPlanCode))
            {
                Errors.Add(BestmixToken.MsgBox_UserHasNoSubscriptionPlan);
                return false;
            }

            return true;
        }

        private bool ValidateSeats()
        {
            // Every full plan or option is reported before returning. For example, a full plan
            // plus two full options add three messages and return false.
            var result = true;

            var plan = SubscriptionViewModel.GetUserPlan();
            if (plan.IsFull)
            {
                Errors.Add(BestmixToken.MsgBox_NoUserSeatsAvailable.WithParams(plan.Description));
                result = false;
            }

            foreach (var option in SubscriptionViewModel.UserOptions)
            {
                if (option.IsFull)
                {
                    Errors.Add(BestmixToken.MsgBox_NoUserSeatsAvailable.WithParams(option.Description));
                    result = false;
                }
            }

            return result;
        }

        public override async Task<bool> OnFinish()
        {
            // ValidateEntity clears Errors again, but the plan and seat checks return before it is
            // reached, so their messages are kept.
            Errors.Clear();
            await Validator.Validate(CopyContext.TargetEntity);

            // The checks stop at the first group that fails, so only that group's messages are
            // shown.
            if (!ValidatePlan())
            {
                return false;
            }

            if (!ValidateSeats())
            {
                return false;
            }

            if (!await ValidateEntity())
            {
                return false;
            }

            if (!ValidateOptions())
            {
                return false;
            }

            var copyResult = await ExecuteCopy();
            if (!copyResult.Success)
            {
                Errors.Add(copyResult.ReasonFailure);
                return false;
            }

            // After a successful copy, subscription state is written into the target before
            // CreateOrEditUser sends it.
            SubscriptionViewModel?.UpdateEntity(CopyContext.TargetEntity);
            await ExecuteFunction(ApiFunction.CreateOrEditUser, CopyContext.TargetEntity);

            // Only the codes of the current user options are sent; the second list is always empty
            // here.
            var arg = new UserOptionsArg(SubscriptionViewModel.UserOptions.Select(x => x.Code).ToList(), new List<string>());
            await ExecuteFunction(ApiFunction.SetUserOptions, CopyContext.TargetEntity, arg);

            // The result reflects SaveCopy only; the responses from CreateOrEditUser and
            // SetUserOptions are not inspected.
            return copyResult.Success;
        }
    }
}
