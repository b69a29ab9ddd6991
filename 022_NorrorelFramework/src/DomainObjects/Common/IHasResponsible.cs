/*
 * Exposes the responsible user both by id and as an IUser.
 */
namespace Norrorel.Framework.DomainObjects.Common
{
    public interface IHasResponsible
    {
        int ResponsibleId { get;}
        IUser Responsible { get; }

    }
}
