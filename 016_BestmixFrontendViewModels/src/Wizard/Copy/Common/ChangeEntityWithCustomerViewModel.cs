/*
 * Builds the copy wizard's finishing page for entities that carry a customer, where the user sees
 * or picks the customer for the copy. The constructor sets the header from the copy method.
 * OnInitialized builds the form, and OnActivated rebuilds it only when there are pending changes.
 * CreateFormContext starts from the shared header form and widens the Code field when it is long.
 * It then adds the customer either as read-only text or as a lookup filled by GetCustomers, and
 * binds the form to the copy target.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Linq.Expressions;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainMetaModel;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    /// <summary>
    /// Copy methods:
    /// Copy To New
    ///   Not customer specific - no customer assignment
    ///   Customer specific Customer assigned
    /// Copy to Existing
    /// </summary>
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    public class ChangeEntityWithCustomerViewModel<TDomain> : CopyWizardFinisherPageViewModelBase<TDomain>
        where TDomain: class, IDomainObject, IHasCustomer, new()
    {
        /// <summary>
        /// Created once in the constructor from the client context; CreateFormContext reads its
        /// CustomerId to decide how the customer field is shown.
        /// </summary>
        private readonly WorkingDataSet _wds;

        public ChangeEntityWithCustomerViewModel(CopyContext<TDomain> copyContext) : base(copyContext)
        {
            _wds = new WorkingDataSet(ClientContext);
            // CopyToNew gets the new-entity label and CopyToExisting the existing-entity label;
            // any other method, such as CopyToNewCustomerSpecific, leaves Header null.
            Header = copyContext.CopyMethod == CopyMethod.CopyToNew ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken)
                        : (copyContext.CopyMethod == CopyMethod.CopyToExisting ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken) : null);
        }

        /// <summary>
        /// Copied from CopyContext.IsCustomerSpecific on each form build and used as the customer
        /// field's visibility.
        /// </summary>
        private bool _isCustomerSpecific;

        private INorrorelFormContext _formContext;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            set
            {
                // Skips the change notification when the same form is assigned again, so the view
                // is not refreshed for nothing.
                if (Equals(_formContext, value))
                {
                    return;
                }
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the source entity does not implement
        /// IMapsToDomainType.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken =>
            ((IMapsToDomainType) CopyContext.SourceEntity).GetMappedDomainType().TranslateToken;

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            FormContext = await CreateFormContext();
        }

        public override async Task OnActivated()
        {
            // Returning to the page with no pending changes keeps the existing form and its state.
            if (HasPendingChanges)
            {
                FormContext = await CreateFormContext();
            }
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            _isCustomerSpecific = CopyContext.IsCustomerSpecific;
            var c = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);

            var propertyInfo = NorrorelMetaModel.GetClassInfo(CopyContext.TargetEntity)?.GetFieldInfo("Code");
            // A Code limit of 50 or more gets double width, while 40 keeps the builder's default;
            // with no class or field info the width is untouched.
            if (propertyInfo != null && propertyInfo.MaxLength >= 50)
            {
                c.GetField(x => ((IHasCode)x).Code).DisplayWidth = DisplayWidth.Double;
            }

            // Shows the customer as read-only text for plain new or existing copies, and for
            // customer-specific copies when the working data set's CustomerId is above -1 (for
            // example 0 or 12); only a customer-specific copy with CustomerId -1 or lower gets an
            // editable lookup.
            if (CopyContext.CopyMethod == CopyMethod.CopyToNew || CopyContext.CopyMethod == CopyMethod.CopyToExisting
                || (CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific && _wds.CustomerId > -1)
                )
            {
                c.AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth.Regular)
                    .WithIsReadOnly(true)
                    .WithIsOneWayBinding(true)
                    .WithIsVisible(_isCustomerSpecific);
            }
            else
            {
                // The lookup is reached only for CopyToNewCustomerSpecific, so entries with Id -1
                // are always excluded from it.
                var customerFilter = CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific
                    ? new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.NotEqual, -1)
                    : null;

                var items = await GetCustomers();
                c
                    .AddFieldForeignKeyLookup(CopyContext, this, BestmixToken.Field_Customer, x => x.Customer, items,
                        customerFilter)
                    .WithIsVisible(_isCustomerSpecific);
            }

            // A lambda so the form reads whichever target entity the copy context holds at the
            // time.
            c.DynamicEntity = () => CopyContext.TargetEntity;
            return c;
        }

        private async Task<IEnumerable<ListCustomer>> GetCustomers()
        {
            var items = await ApiClient.GetListObjects<ListCustomer>();
            // Only samples copied as customer-specific have the list narrowed, via Permissions, by
            // the Create check on the Sample domain type's CustomerId security property with the
            // given permission version; every other case returns the full list.
            if (CopyContext.SourceEntity is ListSample && CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
            {
                return Permissions.FilterForGivenDomainTypeSecurityProperty<ListCustomer>(items,
                                            Bestmix.Domain.DomainTypes.BestmixDomainType.Sample,
                                            "CustomerId",
                                            Norrorel.Framework.Enums.EntityPermission.Create,
                                            new HashSet<string> { Bestmix.Domain.NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.Customer.Name }, true);
            }
            return items;
        }
    }
}
