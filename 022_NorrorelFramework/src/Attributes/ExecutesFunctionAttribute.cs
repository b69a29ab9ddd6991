/*
 * Class attribute holding a function name, which Function looks up through
 * NorrorelApiFunction.GetByName on every read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecutesFunctionAttribute : Attribute
    {
        private readonly string _functionname;

        public bool IsOverride { get; }

        /// <summary>
        /// Resolved on each read rather than once, so whatever GetByName does with an unknown name
        /// happens only when Function is read.
        /// </summary>
        public NorrorelApiFunction Function => NorrorelApiFunction.GetByName(_functionname);

        public ExecutesFunctionAttribute(string functionname, bool isOverride = false)
        {
            IsOverride = isOverride;
            Ensure.NotNull(functionname, "functionname != null");
            _functionname = functionname;
        }
    }
}
