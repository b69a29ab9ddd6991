/*
 * Wraps a HiddenMessage for display, marks it hidden and fills its format placeholders with Item1,
 * Item2 and so on. For example, "Copied {0} to {1}" becomes "Copied Item1 to Item2", and
 * string.Format ignores the extra argument.
 */
using System.Linq;
using System.Text;

namespace Bestmix.Domain.Dtos;

public class HiddenMessageRow
{
    public HiddenMessage HiddenMessage { get; }
    public bool Hidden { get; set; }
    public string Message { get; set; }
    public string Location { get; set; }

    public HiddenMessageRow(HiddenMessage hiddenMessage)
    {
        HiddenMessage = hiddenMessage;
        Hidden = true;
        Message = HiddenMessage.Message;
        Location = HiddenMessage.Location;
        var numArgs = CompositeFormat.Parse(HiddenMessage.Message).MinimumArgumentCount;
        var arr = Enumerable.Range(1, numArgs+1)
            .Select(i => $"Item{i}")
            .ToArray();
        Message = string.Format(Message, arr);
    }
}
