/*
 * Class attribute holding a function name, which Function looks up through
 * NorrorelSharedFunction.GetByName on every read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecutesSharedFunctionAttribute : Attribute
    {
        private readonly string _functionname;

        public bool IsOverride { get; }

        /// <summary>
        /// Resolved on each read rather than once, so whatever GetByName does with an unknown name
        /// happens only when Function is read.
        /// </summary>
        public NorrorelSharedFunction Function => NorrorelSharedFunction.GetByName(_functionname);

        public ExecutesSharedFunctionAttribute(string functionname, bool isOverride = false)
        {
            IsOverride = isOverride;
            Ensure.NotNull(functionname, "functionname != null");
            _functionname = functionname;
        }
    }
}
