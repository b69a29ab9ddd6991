/*
 * Argument naming an import configuration by code and composed type name, and carrying the JSON
 * payload as a plain string that is not checked here.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ImportExport;

public class ImportServiceArg : CustomFunctionArgument
{
    public ImportServiceArg(string configurationCode, string configurationComposedTypeName, string json)
    {
        ConfigurationCode = configurationCode;
        ConfigurationComposedTypeName = configurationComposedTypeName;
        Json = json;
    }

    public string ConfigurationCode { get; set; }

    public string ConfigurationComposedTypeName { get; set; }

    public string Json { get; set; }
}
