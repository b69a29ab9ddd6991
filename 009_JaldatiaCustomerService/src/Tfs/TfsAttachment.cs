/*
 * Pairs the name an uploaded file gets on the work item with the local path its bytes are read
 * from.
 */
namespace Jaldatia.CustomerService.Tfs
{
    public class TfsAttachment
    {
        public TfsAttachment(string fileName, string filePath)
        {
            FileName = fileName;
            FilePath = filePath;
        }

        public string FileName { get; private set; }

        public string FilePath { get; private set; }
    }
}
