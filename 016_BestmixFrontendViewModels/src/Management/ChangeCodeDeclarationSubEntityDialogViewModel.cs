/*
 * A dialog that changes the code of an entity it holds by reference. Confirm skips all checks when
 * the code is unchanged. Otherwise it runs the unicity check and then the data-permission check,
 * and writes NewCode onto the entity only if both pass.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management;

public class ChangeCodeDeclarationSubEntityDialogViewModel<TEntity> : ChangeCodeDialogViewModel<TEntity>, IHasValidity where TEntity : class, IDomainObject, IHasCode, new()
{
    private TEntity _entity
    {
        get { return field; }
        set
        {
            if (Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(_entity)));
        }
    }

    public ChangeCodeDeclarationSubEntityDialogViewModel(TEntity entity, INorrorelViewModel parent, NorrorelImage overrideImage = null) : base(parent, overrideImage)
    {
        _entity = entity;
    }

    public override async Task<bool> Confirm()
    {
        // An unchanged code confirms at once without validating.
        if (OldCode == NewCode)
            return true;

        if (!await ValidateUnicity())
            return false;

        if (!await ValidateDataPermissions())
            return false;

        // The code is assigned last, so a failed check leaves the entity untouched.
        _entity.Code = NewCode;
        return true;
    }

    /// <summary>
    /// Confirm stays disabled while NewCode is null or empty.
    /// </summary>
    public override bool CanConfirm => !string.IsNullOrEmpty(NewCode);
}
