/*
 * Runs the copy wizard's first step when the copy starts from an open entity's view model. The
 * owner's entity decides whether copy-to-new-customer is allowed, and it also decides whether that
 * entity travels with the copy arguments. Copy closes the dialog and copies through CopyFactory
 * with the CopyFromEntity type. It then passes the result to an optional callback together with
 * the stored argument. It opens no tabs and asks for no passwords.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{


    /// <summary>
    /// Shares the view of the overview-based dialog.
    /// </summary>
    [UseViewFrom(typeof(SelectCopyMethodDialogViewModel<>))]
    public class SelectCopyMethodFromEntityDialogViewModel<TViewModel> : SelectCopyMethodBaseDialogViewModel where TViewModel : ViewModelBase, IHasEntity
    {
        private readonly TViewModel _owner;
        private readonly Norrorel.Framework.ListObjects.IListObject _sourceEntity;
        /// <summary>
        /// Optional; when null, nothing happens after the copy.
        /// </summary>
        private readonly Func<IDomainObject, IAfterEntityCopiedArg, Task> _onAfterEntityCopied;
        private IAfterEntityCopiedArg _afterEntityCopiedArg;

        private IAfterEntityCopiedArg AfterEntityCopiedArg
        {
            get => _afterEntityCopiedArg;
            set
            {
                if (Equals(_afterEntityCopiedArg, value))
                {
                    return;
                }

                _afterEntityCopiedArg = value;
                OnPropertyChanged(nameof(AfterEntityCopiedArg));
            }
        }

        public override NorrorelTranslateToken DisplayToken { get; }

        /// <summary>
        /// Copy-to-new-customer is allowed only when the owner's entity is IHasCustomer with a
        /// CustomerId above 0; CustomerId 0 or a non-customer entity gives false.
        /// </summary>
        public SelectCopyMethodFromEntityDialogViewModel(TViewModel owner, Norrorel.Framework.ListObjects.IListObject sourceEntity, bool canCopyToNew, bool canCopyToNewCustomerSpecific, bool canCopyToExisting, bool allowCopyToNew, bool allowCopyToExisting, Func<IDomainObject, IAfterEntityCopiedArg, Task> onAfterEntityCopied = null, IAfterEntityCopiedArg afterEntityCopiedArg = null) : base(sourceEntity.GetMappedDomainType(), canCopyToNew, canCopyToNewCustomerSpecific, canCopyToExisting, allowCopyToNew, ((owner.Entity as IHasCustomer)?.CustomerId ?? 0) > 0, allowCopyToExisting)
        {
            _owner = owner;
            _sourceEntity = sourceEntity;
            _onAfterEntityCopied = onAfterEntityCopied;
            AfterEntityCopiedArg = afterEntityCopiedArg;

            DisplayToken = BestmixToken.UiLabel_CopyEntity.WithParamsToLower(_sourceEntity.GetMappedDomainType().TranslateToken.TokenTranslatedValue);
        }



        protected override async Task Copy(CopyMethod copyMethod)
        {
            // Closing comes first, unconditionally, before any copying.
            await TryCloseAsync();


            // The owner's entity is attached only for CopyToNewCustomerSpecific or CopyToExisting
            // with a CustomerId above 0; a null CustomerId compares false and takes the plain
            // argument.
            var copyArg = copyMethod is CopyMethod.CopyToNewCustomerSpecific or CopyMethod.CopyToExisting &&
                (_owner.Entity as IHasCustomer)?.CustomerId > 0
                ? new CopyArg(copyMethod, null, IsSelectiveCopy, CustomCopyType.CopyFromEntity, fromEntity: _owner.Entity)
                : new CopyArg(copyMethod, null, IsSelectiveCopy, CustomCopyType.CopyFromEntity);

            var copyEntity = await CopyFactory.Copy(_owner, _sourceEntity, copyArg);

            // The callback runs only for a non-null copy.
            if (copyEntity != null && _onAfterEntityCopied != null)
            {
                await _onAfterEntityCopied(copyEntity, AfterEntityCopiedArg);
            }
        }
    }
}
