namespace Norrorel.Framework.Backend.Repositories;

/// <summary>
/// Marks a repository that the repository factory resolves by its own interface.
/// </summary>
public interface IRepository
{
}
