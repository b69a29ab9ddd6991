namespace Norrorel.Framework.BlobInterfaces
{
    /// <summary>
    /// Anything stored as a blob must give its own JSON form for the database.
    /// </summary>
    public interface IBlob
    {
        /// <summary>
        ///     Used to convert the object to json so that it can be saved to the db
        /// </summary>
        string ToDbJson();
    }
}
