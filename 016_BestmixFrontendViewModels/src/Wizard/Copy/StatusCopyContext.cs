/*
 * Copy context for Status entities whose constructor forwards everything to the base with
 * defaults: no copy argument, CopyToExisting, customer not changeable, no password, not selective
 * and CustomCopyType.None. It adds a notifying DomainSubTypeName.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

public class StatusCopyContext : CopyContext<Domain.DomainObjects.Status>
{
    public StatusCopyContext(Norrorel.Framework.ListObjects.IListObject sourceEntity, Domain.DomainObjects.Status targetEntity, Norrorel.Framework.DomainObjectInterfaces.ICopyArgument copyArgument = null, CopyMethod copyMethod = CopyMethod.CopyToExisting, bool canChangeCustomer = false, string entityPassword = null, bool isSelectiveCopy = false, Domain.Enums.CustomCopyType customCopyType = Domain.Enums.CustomCopyType.None) : base(sourceEntity, targetEntity, copyArgument, copyMethod, canChangeCustomer, entityPassword, isSelectiveCopy, customCopyType)
    {
    }

    private string _domainSubTypeName;

    public string DomainSubTypeName
    {
        get { return _domainSubTypeName; }
        set
        {
            // The comparison is ordinal and case-sensitive: changing "a" to "A" raises
            // notification, while null to null does not.
            if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal)) return;
            _domainSubTypeName = value;
            OnPropertyChanged();
        }
    }

}
