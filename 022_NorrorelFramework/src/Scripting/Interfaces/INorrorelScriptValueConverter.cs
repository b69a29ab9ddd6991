using Norrorel.Framework.Scripting.Helpers;
using System;

namespace Norrorel.Framework.Scripting.Interfaces
{
    /// <summary>
    /// Converts property values as scripts read them (ConvertGetObj) and write them
    /// (ConvertSetObj).
    /// </summary>
    public interface INorrorelScriptValueConverter
    {
        NorrorelScriptRuntime Runtime { get; set; }

        /// <summary>
        /// If specified, each return type from a map call will be changed to the specified type.
        /// This is used if the converter is returning a new object type that the rest of the framework does not know about ie. a ScriptObject wrapper.
        /// </summary>
        Type DynamicPropertyTypeOverride { get; }
        /// <summary>
        /// Messages passed to appendToOutputLog appear in the script output.
        /// </summary>
        object ConvertGetObj(object parent, string propname, object propvalue, Action<string> appendToOutputLog);
        object ConvertSetObj(object parent, string propname, object propvalue, Action<string> appendToOutputLog);
    }
}
