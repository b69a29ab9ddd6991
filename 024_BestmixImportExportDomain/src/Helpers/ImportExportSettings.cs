/*
 * Holds two shared Newtonsoft settings. EntitySettings writes and reads a $type name on objects
 * and omits null and default values. ExportSettings writes no type names, keeps default values,
 * filters properties through ExportResolver, and formats doubles and dates through converters.
 */
using Norrorel.Framework.Serialization;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Bestmix.ImportExport.Domain.Helpers;

public class ImportExportSettings
{
    /// <summary>
    /// With TypeNameHandling.Objects, the type names written must resolve to the same types when
    /// read back; the field is static and shared by every caller.
    /// </summary>
    public static JsonSerializerSettings EntitySettings = new()
    {
        MissingMemberHandling = MissingMemberHandling.Ignore,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Ignore,
        TypeNameHandling = TypeNameHandling.Objects,
        PreserveReferencesHandling = PreserveReferencesHandling.None,
        ContractResolver = new NorrorelDefaultContractResolver()
    };

    /// <summary>
    /// Defaults such as 0 and false are written, but null properties are still dropped; times are
    /// written as HH:mm:ss followed by an offset such as +01:00.
    /// </summary>
    public static JsonSerializerSettings ExportSettings = new()
    {
        MissingMemberHandling = MissingMemberHandling.Ignore,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Include,
        TypeNameHandling = TypeNameHandling.None,
        PreserveReferencesHandling = PreserveReferencesHandling.None,
        ContractResolver = new ExportResolver(), //ignorerer properties markeret med ExportExcludeFromJson
        Converters = new List<Newtonsoft.Json.JsonConverter>
        {
            new DoubleConverter(), // skriver double som decimal, meget små tal som 0
            new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:sszzz" } // PowerShell kompatibel datoformat jfr. https://devblogs.microsoft.com/scripting/powertip-convert-json-date-to-datetime/
        }
    };
}
