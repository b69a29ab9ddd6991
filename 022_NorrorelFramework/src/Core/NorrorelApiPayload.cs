/*
 * Bundles what one API call carries: a function argument and response, a working copy id, a JSON
 * entity and a JSON patch.
 */
namespace Norrorel.Framework.Core;

public class NorrorelApiPayload
{
    public FunctionArgument FunctionArgument { get; set; }
    public int WorkingCopyId { get; set; }
    public string JsonEntity { get; set; }
    public string JsonPatch { get; set; }
    public FunctionResponse FunctionResponse { get; set; }
}
