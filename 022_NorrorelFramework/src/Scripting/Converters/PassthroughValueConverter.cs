/*
 * A converter that returns every value unchanged in both directions, and a factory that hands one
 * out for any requested type, passing on the factory's runtime. Unregister clears that runtime
 * link.
 */
using System;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.Scripting.Converters
{
    public class PassthroughValueConverter : NorrorelScriptValueConverter<object, object> 
    {
        public override object ConvertGet(object parent, string propname, object propvalue, Action<string> appendToOutputLog)
        {
            return propvalue;
        }

        public override object ConvertSet(object parent, string propname, object propvalue, Action<string> appendToOutputLog)
        {
            return propvalue;
        }
    }

    public class PassthroughValueConverterFactory : INorrorelScriptValueConverterFactory
    {
        public NorrorelScriptRuntime Runtime { get; set; }
        /// <summary>
        /// converterType is ignored; each call builds a new converter carrying whatever Runtime the
        /// factory holds at that moment.
        /// </summary>
        public INorrorelScriptValueConverter Get( Type converterType)
        {
            return new PassthroughValueConverter { Runtime = this.Runtime };
        }

        public void Unregister()
        {
            this.Runtime = null;
        }
    }


}
