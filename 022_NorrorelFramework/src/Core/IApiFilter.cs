/*
 * Declares a filter that is a string-to-string dictionary and renders itself as dynamic LINQ text
 * for a type, given generically or as a Type.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.Core;

public interface IApiFilter : IDictionary<string, string>
{
  string ToString();
  string ToDynamicLinqString<T>();
  string ToDynamicLinqString(System.Type t);
}
