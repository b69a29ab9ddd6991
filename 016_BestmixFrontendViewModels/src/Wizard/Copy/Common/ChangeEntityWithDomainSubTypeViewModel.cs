/*
 * Builds the copy wizard's finishing page for entities with a domain sub type, showing that sub
 * type without letting the user change it. The constructor picks the header from the copy method.
 * OnInitialized builds the form from the shared header form plus a read-only type field, and binds
 * it to the copy target. Unlike the customer page, this class defines no OnActivated rebuild.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Linq.Expressions;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    [UseViewFrom( typeof(ChangeEntityFieldsViewModel<>))]
    internal class ChangeEntityWithDomainSubTypeViewModel<TDomain> : CopyWizardFinisherPageViewModelBase<TDomain>
        where TDomain: class, IDomainObject, IHasDomainSubType, new()
    {
        public ChangeEntityWithDomainSubTypeViewModel(CopyContext<TDomain> copyContext) : base(copyContext)
        {
            // Same rule as the customer page: a label for CopyToNew or CopyToExisting, and null
            // for any other copy method.
            Header = copyContext.CopyMethod == CopyMethod.CopyToNew ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken)
                : (copyContext.CopyMethod == CopyMethod.CopyToExisting ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken) : null);
        }

        private INorrorelFormContext _formContext;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            set
            {
                // Assigning the same form again raises no PropertyChanged event.
                if (Equals(_formContext, value))
                {
                    return;
                }
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the source entity does not implement IMapsToDomainType.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken =>
            ((IMapsToDomainType) CopyContext.SourceEntity).GetMappedDomainType().TranslateToken;

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            FormContext = await CreateFormContext();
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var c = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);

            // Read-only with one-way binding, so it shows the sub type's DisplayValue but edits
            // can never write back to the target entity.
            c.AddFieldText(NorrorelTranslateToken.Field_Type, n => (n.DomainSubType).DisplayValue
                , DisplayWidth.Regular)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true);

            // Evaluated on demand, so the form always uses the copy context's current target
            // entity.
            c.DynamicEntity = () => CopyContext.TargetEntity;
            return c;
        }
    }
}
