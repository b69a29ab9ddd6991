/*
 * Holds shared JsonSerializerSettings instances, one per serialization mode. CreateSettings builds
 * each one from a contract resolver plus flags for nulls and non-finite floats, and adds the same
 * two multi-language text converters to every instance. GetSettingsForMode maps a NorrorelJsonMode
 * to one of these instances. Because the fields are static and shared, changing a settings object
 * at runtime affects every caller using it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.JsonDiffPatch;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization;

public class NorrorelJsonSettings
{
    /// <summary>
    /// A null resolver makes Newtonsoft fall back to its default resolver, so the Serializable
    /// flags set by NorrorelDefaultContractResolver do not apply here.
    /// </summary>
    public static JsonSerializerSettings Default = CreateSettings(null!, false);

    public static JsonSerializerSettings LlblGenEntity = CreateSettings(new NorrorelDefaultContractResolver(),false);

    public static JsonSerializerSettings OnlyDatabaseFieldsAndParticatesInChanges = CreateSettings(new NorrorelViewModelContractResolver(), false);

    public static JsonSerializerSettings OnlyDatabaseFieldsAndFilterEmptyBlobValues = CreateSettings(new NorrorelBlobConvertContractResolver(true), false);

    /// <summary>
    /// Uses the same resolver as the field above, but NaN and Infinity are written as the type's
    /// default value instead of as strings.
    /// </summary>
    public static JsonSerializerSettings OnlyDatabaseFieldsAndFilterEmptyBlobValuesAndRemoveNaN = CreateSettings(new NorrorelBlobConvertContractResolver(true), false, true);

    public static JsonSerializerSettings IgnoreDoNotSendToClientFields = CreateSettings(new NorrorelWebApiContractResolver(), false);
    public static JsonSerializerSettings IgnoreDoNotSendToServerFields = CreateSettings(new NorrorelClientToServerContractResolver(), false);

    /// <summary>
    /// Only the two fields built with includeNulls true write null and default-valued members.
    /// </summary>
    public static JsonSerializerSettings IncludeNulls = CreateSettings(new NorrorelDefaultContractResolver(), true);
    public static JsonSerializerSettings IncludeInGetCodeRequest = CreateSettings(new NorrorelGetCodeContractResolver(), true);


    /// <summary>
    /// Default and SkipDefaultValues both map to Default.
    /// OnlyDatabaseFieldsAndFilterEmptyBlobValuesAndRemoveNaN, IgnoreDoNotSendToServerFields and
    /// IncludeInGetCodeRequest have no case here and are reachable only through their fields.
    /// </summary>
    internal static JsonSerializerSettings GetSettingsForMode(NorrorelJsonMode mode)
    {
        switch (mode)
        {
            case NorrorelJsonMode.Default:
            case NorrorelJsonMode.SkipDefaultValues:
                return Default;
            case NorrorelJsonMode.LlblGenEntity:
                return LlblGenEntity;
            case NorrorelJsonMode.OnlyDatabaseFieldsAndParticatesInChanges:
                return OnlyDatabaseFieldsAndParticatesInChanges;
            case NorrorelJsonMode.OnlyDatabaseFieldsAndFilterEmptyBlobValues:
                return OnlyDatabaseFieldsAndFilterEmptyBlobValues;
            case NorrorelJsonMode.IgnoreDoNotSendToClientFields:
                return IgnoreDoNotSendToClientFields;
            case NorrorelJsonMode.IncludeNulls:
                return IncludeNulls;


        }

        // Any mode without a case ends here with a NorrorelException carrying the DomainException
        // code.
        throw new NorrorelException(NorrorelExceptionCode.DomainException, $"Unhandled NorrorelJsonMode '{mode}'");
    }

    private static JsonSerializerSettings CreateSettings(IContractResolver resolver, bool includeNulls, bool excludeNaNOrInfinity=false)
    {
        // With includeNulls false, nulls and members equal to their type's default, such as 0 or
        // false, are omitted on write. TypeNameHandling.None and PreserveReferencesHandling.None
        // mean no type names or reference ids are emitted.
        var NorrorelSerializerSettings = new JsonSerializerSettings()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = includeNulls ? NullValueHandling.Include : NullValueHandling.Ignore,
            DefaultValueHandling = includeNulls ? DefaultValueHandling.Include : DefaultValueHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            PreserveReferencesHandling = PreserveReferencesHandling.None,
            ContractResolver = resolver,
            FloatFormatHandling = excludeNaNOrInfinity ?  FloatFormatHandling.DefaultValue : FloatFormatHandling.String
        };

        var converters = GetDefaultConverters();
        NorrorelSerializerSettings.Converters.AddRange(converters);

        return NorrorelSerializerSettings;
    }

    /// <summary>
    /// Returns new converter instances on each call, so every settings object gets its own.
    /// </summary>
    public static List<JsonConverter> GetDefaultConverters()
    {
        return new List<JsonConverter>
        {
            new MultiLanguageTextDtoJsonConverter(),
            new MultiLanguageTextJsonConverter()
        };
    }

}
