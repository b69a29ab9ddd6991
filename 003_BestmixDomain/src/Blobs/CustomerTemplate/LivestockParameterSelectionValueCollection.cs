/*
 * Typed collection of parameter selection values, offering only an empty constructor.
 */
namespace Bestmix.Domain.Blobs.CustomerTemplate;

using Norrorel.Framework.Blobs;

public class LivestockParameterSelectionValueCollection : BlobValueCollection<LivestockParameterSelectionValue>
{

    public LivestockParameterSelectionValueCollection() { }
}
