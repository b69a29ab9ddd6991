/*
 * Shares Newtonsoft settings that write type names only where an object's runtime type differs
 * from its declared type.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.FlashReport
{
    public class FlashReportSettings
    {
        public FlashReportSettings()
        {
        }

        public static JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };
    }
}
