/*
 * One import or export log entry. Names and keys are kept as strings for serialization. JsonIgnore
 * properties turn them into domain types and translate tokens on demand, and the three Get methods
 * format these into text.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.ImportExport;

public class ImportExportLog
{
    /// <summary>
    /// This field is set only through OverrideToken and is ignored by JSON, so only
    /// OverrideTokenName survives serialization.
    /// </summary>
    [JsonIgnore]
    private NorrorelTranslateToken overrideToken;

    public string DomainTypeName { get; set; }

    [JsonIgnore]
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

    public string DomainKey { get; set; }

    public string SubDomainTypeName { get; set; }

    [JsonIgnore]
    public NorrorelDomainType SubDomainType => NorrorelDomainType.GetByName(SubDomainTypeName);

    /// <summary>
    /// For example, sub-domain type "A", key "7" and token name "T" give "A_7_T".
    /// </summary>
    [JsonIgnore]
    public string Key => $"{SubDomainTypeName}_{SubDomainKey}_{TokenName}";

    public string OverrideTokenName { get; set; }

    [JsonIgnore]
    public NorrorelTranslateToken OverrideToken
    {
        get
        {
            // A non-blank OverrideTokenName takes priority over a token set in code.
            if (OverrideTokenName.IsNotNullOrWhiteSpace())
            {
                return NorrorelTranslateToken.GetByName(OverrideTokenName);
            }

            return overrideToken;
        }
        set { overrideToken = value; }
    }

    public string Exception { get; set; }


    public string OverrideMessage { get; set; }

    [JsonIgnore]
    public NorrorelTranslateToken Token => GetToken();

    /// <summary>
    /// The order is as follows. Exception text comes first, prefixed by the override token's text
    /// and " : " when there is one. Next comes the override token, then the override message, and
    /// otherwise the token named by TokenName.
    /// </summary>
    private NorrorelTranslateToken GetToken()
    {
        if (Exception.IsNotNullOrWhiteSpace())
        {
            return (OverrideToken is null ? Exception : OverrideToken.TokenTranslatedValue + " : " + Exception).AsToken();
        }

        if (OverrideToken is not null)
        {
            return OverrideToken;
        }

        if (OverrideMessage.IsNotNullOrEmpty())
        {
            return OverrideMessage.AsToken();
        }

        return NorrorelTranslateToken.GetByName(TokenName);
    }

    public string TokenName { get; set; }

    public string SubDomainKey { get; set; }

    public List<string> Parameters { get; set; }

    public string PrefixDomainKey { get; set; }

    public string PrefixDomainTypeName { get; set; }

    [JsonIgnore]
    public NorrorelDomainType PrefixDomainType => NorrorelDomainType.GetByName(PrefixDomainTypeName);

    public string GetPrefixDomainLog()
    {
        // Null when the key is null or empty. Otherwise it gives the translated type name, or the
        // raw name if the lookup gives null, then the key in angle brackets and a colon.
        return !PrefixDomainKey.IsNotNullOrEmpty()
            ? null
            : $"{PrefixDomainType?.DisplayToken.TokenTranslatedValue ?? PrefixDomainTypeName} <{PrefixDomainKey}>: ";
    }

    public string GetDomainLog()
    {
        return !DomainKey.IsNotNullOrEmpty() ? null : $"{DomainType?.DisplayToken.TokenTranslatedValue ?? DomainTypeName} <{DomainKey}>: ";
    }

    public string GetTokenLog()
    {
        // With null or empty parameters, the sub-domain type and key form the single token
        // parameter. In both branches the text ends with a newline.
        if (!Parameters.IsNotNullOrEmpty())
        {
            var subDomainkey = $"{SubDomainType?.DisplayToken.TokenTranslatedValue ?? SubDomainTypeName} <{SubDomainKey}>";
            return $"{Token.WithParams(subDomainkey).TokenTranslatedValue}\n";
        }
        else
        {
            return $"{Token.WithParams(Parameters.ToArray()).TokenTranslatedValue}\n";
        }
    }
}
