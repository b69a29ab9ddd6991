namespace Norrorel.Framework.ListObjects
{
    /// <summary>
    /// A list object that is kept (without its data) when the user has no access to it.
    /// </summary>
    public interface IPermissionNoneAllowed
    {
        void ConvertToObjectWithoutPermissions(bool forRetrievalById = false);
    }
}
