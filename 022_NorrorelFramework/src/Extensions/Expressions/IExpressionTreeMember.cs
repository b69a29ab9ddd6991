/*
 * Describes an expression tree member as either a property or a method, together with its return
 * type.
 */
using System;

namespace Norrorel.Framework.Extensions.Expressions;

public enum MemberType
{
  Property,
  Method
}

public interface IExpressionTreeMember
{
  MemberType MemberType { get;}
  Type GetReturnType();
}
