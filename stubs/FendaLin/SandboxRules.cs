// Stand-in for the FendaLin Basic engine's SandboxRules: the per-type and per-member decisions the
// engine asks for while a sandboxed script reaches into .NET objects.
using System;
using System.Reflection;

namespace FendaLin.Basic
{
    public class SandboxRules
    {
        /// <summary>
        /// The stand-in exposes only objects that were added as extension objects, so by default it
        /// allows their types; a derived class narrows this.
        /// </summary>
        public virtual bool AllowType(Type type)
        {
            return true;
        }

        public virtual bool AllowMember(Type type, MemberInfo memberInfo)
        {
            return true;
        }
    }
}
