/*
 * Sandbox rules that allow System.Array as a type and all of its members; for any other type they
 * return null, giving no ruling of their own.
 */
using System;
using System.Reflection;
using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.Scripting.Helpers
{
    public class NorrorelScriptSandboxRules : INorrorelScriptSandboxRules
    {
        /// <summary>
        /// Only the type is checked, never memberInfo, so every member of Array is allowed.
        /// </summary>
        public bool? AllowMember(Type type, MemberInfo memberInfo)
        {
            if (type == typeof(Array))
            {
                return true;
            }
            return null;
        }

        public bool? AllowType(Type type)
        {
            if (type == typeof(Array))
            {
                return true;
            }
            return null;
        }
    }
}
