/*
 * Holds a list of file paths and formats their bare file names. One format joins them with commas;
 * the other quotes each name and joins them with spaces. FirstFileName is null when the array is
 * empty.
 */
using System.IO;
using System.Linq;

namespace Norrorel.Framework.Helpers
{
    public class MultiFileEditCollection
    {
        public string FirstFileName { get; set; }
        public string[] Files { get; set; }

        public MultiFileEditCollection(string[] files)
        {
            Files = files;
            FirstFileName = Files.ElementAtOrDefault(0);
        }

        public override string ToString()
        {
            return string.Join(", ", Files.Select(Path.GetFileName));
        }
        
        public string ToOpenDialogFilesFormat()
        {
            return string.Join(" ", Files.Select(file => $"\"{Path.GetFileName(file)}\"").ToArray());
        }
    }
}
