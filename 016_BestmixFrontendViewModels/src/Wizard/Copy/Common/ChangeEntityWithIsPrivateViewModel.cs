/*
 * Provides a copy-wizard finishing page that shows a header form for the copy target plus a public
 * checkbox. The form is built on initialization and stored in FormContext, which raises a change
 * notification. Toggling the checkbox runs the SetPrivate API function on the target entity with
 * the inverted value. Whether the box is editable is re-evaluated from the target's state, the
 * caller's permission and the copy method.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    [UseViewFromAttribute(typeof(ChangeEntityFieldsViewModel<>))]
    public class ChangeEntityWithIsPrivateViewModel<TDomain> : CopyWizardFinisherPageViewModelBase<TDomain>
        where TDomain : class, IDomainObject, IHasIsPrivate, new()
    {
        public bool CanCreatePublicEntity { get; }

        /// <summary>
        /// Read-only when the target is already public, when the create-public permission is
        /// missing, or when copying into an existing entity; a null target fails only the first
        /// test, because null == true is false.
        /// </summary>
        public bool IsPublicReadonly => ((IHasIsPrivate)CopyContext.TargetEntity)?.IsPublic == true ||
                                        !CanCreatePublicEntity || CopyContext.CopyMethod == CopyMethod.CopyToExisting;


        public ChangeEntityWithIsPrivateViewModel(CopyContext<TDomain> copyContext, NorrorelFunctionPermission functionPermissionForCreatePublicItem) :
            base(copyContext)
        {
            // Checked once at construction; passing false makes a missing permission yield false
            // instead of an exception.
            CanCreatePublicEntity = Permissions.HasFunctionPermission(functionPermissionForCreatePublicItem, throwExceptionIfNoPermission: false);

            // Only CopyToNew and CopyToExisting get a label, built with the display token in lower
            // case; any other copy method leaves Header null.
            Header = copyContext.CopyMethod == CopyMethod.CopyToNew
                ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken)
                : copyContext.CopyMethod == CopyMethod.CopyToExisting
                    ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken)
                    : null;
        }

        private INorrorelFormContext formContext;
        public INorrorelFormContext FormContext
        {
            get => formContext;
            set
            {
                // Assigning the same context again raises no notification.
                if (Equals(formContext, value))
                    return;
                formContext = value;
                OnPropertyChanged();
            }
        }

        public override NorrorelTranslateToken DisplayToken
        {
            get
            {
                // The source entity must implement IMapsToDomainType, or this cast throws.
                return ((IMapsToDomainType)this.CopyContext.SourceEntity).GetMappedDomainType().TranslateToken;
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            FormContext = await CreateFormContext();
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var headerForm = await new HeaderFormContextBuilder().CreateHeaderForm
                (CopyContext, 
                this, 
                this);
            // With one-way binding the checkbox only displays IsPublic, and changes go through
            // IsPublicChanged; the read-only lambda lets the box follow IsPublicReadonly as it
            // changes.
            headerForm.AddFieldCheckBox(
                                NorrorelTranslateToken.Field_Public,
                                x => x.IsPublic,
                                IsPublicChanged
                                ).WithIsOneWayBinding(true).WithDynamicIsReadOnly(() => IsPublicReadonly);
            // A lambda, so the form reads the current target each time instead of the one present
            // at build time.
            headerForm.DynamicEntity = () => CopyContext.TargetEntity;
            return headerForm;
        }

        private Task IsPublicChanged(bool isPublic)
        {
            // The checkbox means public while SetPrivate takes a private flag, so ticking the box
            // passes false.
            return ExecuteFunction(ApiFunction.SetPrivate, CopyContext.TargetEntity, new FunctionArgument().WithBool(!isPublic));
        }

    }
}
