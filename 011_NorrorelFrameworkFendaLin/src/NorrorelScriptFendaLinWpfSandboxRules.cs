/*
 * Wraps the runtime's sandbox rules for the engine: the wrapped rule's answer allows or denies a
 * type or member, and the engine's default decides only when that answer is null.
 */
using System;
using System.Reflection;
using FendaLin.Basic;

namespace Norrorel.Framework.FendaLin;

public partial class NorrorelScriptFendaLinWpfSandboxRules : SandboxRules
{
    public override bool AllowMember(Type type, MemberInfo memberInfo)
    {
        var allowed = _sandboxRules.AllowMember(type, memberInfo);
        return allowed == null ? base.AllowMember(type, memberInfo) : allowed.Value;
    }

    public override bool AllowType(Type type)
    {
        var allowed = _sandboxRules.AllowType(type);
        return allowed == null ? base.AllowType(type) : allowed.Value;
    }
}
