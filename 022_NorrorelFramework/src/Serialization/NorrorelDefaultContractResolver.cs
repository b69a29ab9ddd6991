/*
 * Makes ISerializable or [Serializable] types serialize from their members like plain objects; the
 * other resolvers here derive from it.
 */
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization;

public class NorrorelDefaultContractResolver : DefaultContractResolver
{
    public NorrorelDefaultContractResolver()
    {
        this.IgnoreSerializableInterface = true;
        this.IgnoreSerializableAttribute = true;
    }
}
