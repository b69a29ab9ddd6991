using System;
using System.Reflection;

namespace Norrorel.Framework.Scripting.Interfaces
{
    /// <summary>
    /// Supplies per-type and per-member exceptions to the sandbox. Returning null leaves the
    /// default decision unchanged.
    /// </summary>
    public interface INorrorelScriptSandboxRules
    {
        /// <summary>
        /// <para>True - override sandbox rules and allow the method</para>
        /// <para>False - override sandbox rules and deny the method</para>
        /// <para>NULL - don't overrule the sandbox rules.</para>
        /// </summary>
        bool? AllowMember(Type type, MemberInfo memberInfo);

        /// <summary>
        /// <para>True - override sandbox rules and allow the specified type</para>
        /// <para>False - override sandbox rules and disallow the specified type</para>
        /// <para>NULL - don't overrule the sandbox rules.</para>
        /// </summary>
        bool? AllowType(Type type);
    }
}
