/*
 * Holds a code together with an array of display value strings.
 */
namespace Bestmix.Domain.Dtos.Labeling
{
    public class DisplayValueInfo
    {
        public string Code { get; set; }
        public string[] DisplayValues { get; set; }
    }
}
