/*
 * Create dialog for a DomainObject subtype. CreateNew takes a subtype, nullable template and
 * folder ids, and customer-specific and customer-readonly flags, and Entity exposes the result.
 * Because TEntity is covariant, a dialog for a derived entity fits a base-typed variable.
 */
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IEntityCreateDialogViewModel<out TEntity> : INorrorelViewModel, IPinnable, IScreen, IHasImageWithToolTip, IHasDisplayToken
    where TEntity : DomainObject
{
    Task CreateNew(NorrorelDomainSubType subtype, int? templateId, int? currentFolderId, bool isCustomerSpecific, bool isCustomerReadonly);

    TEntity Entity { get; }
}
