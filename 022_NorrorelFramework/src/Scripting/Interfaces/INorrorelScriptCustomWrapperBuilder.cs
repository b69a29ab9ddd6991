using System;

namespace Norrorel.Framework.Scripting.Interfaces
{
    /// <summary>
    /// Allows ScriptObjects to build a custom object wrapper for some data object.
    /// Helps with decoupling when the *Model* is not known to the script runtime directly
    /// </summary>
    public interface INorrorelScriptCustomWrapperBuilder
    {
        /// <summary>
        /// objectFetcher is called to get the wrapped value, so the value is read when it is used
        /// rather than when the wrapper is created. overrideTypeName may be null.
        /// </summary>
        INorrorelScriptObject CreateDynamicWrapper(string scriptPropName, Type origType, Func<object> objectFetcher, string overrideTypeName = null);
    }
}
