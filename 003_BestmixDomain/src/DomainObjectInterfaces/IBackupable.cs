/*
 * CreateBackup returns an IBackup whose only member is Restore.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IBackup
{
    void Restore();
}

public interface IBackupable
{
    IBackup CreateBackup();
}
