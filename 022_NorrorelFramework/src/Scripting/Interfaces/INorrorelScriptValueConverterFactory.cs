/*
 * Hands out value converters by converter type for a settable runtime, and offers Unregister.
 */
using Norrorel.Framework.Scripting.Helpers;
using System;

namespace Norrorel.Framework.Scripting.Interfaces
{
    public interface INorrorelScriptValueConverterFactory
    {
        NorrorelScriptRuntime Runtime { get; set; }
        INorrorelScriptValueConverter Get(Type converterType);
        void Unregister();
    }
}
