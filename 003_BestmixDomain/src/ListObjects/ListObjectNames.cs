namespace Bestmix.Domain.ListObjects;

/// <summary>
/// Names of list object types, as User's DatabaseTable attribute gives them (the meta model requires "List" + the
/// domain object's name).
/// </summary>
public static class ListObjectNames
{
    public const string User = nameof(ListUser);
}
