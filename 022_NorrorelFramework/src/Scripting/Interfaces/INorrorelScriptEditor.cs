/*
 * Script editor contract: it gets or sets the code, validates it into script errors, inserts
 * snippets, registers intellisense values for indexers and for method parameters of given types,
 * and can shut down or disconnect.
 */
using Norrorel.Framework.Scripting.Helpers;
using System.Collections.Generic;

namespace Norrorel.Framework.Scripting.Interfaces;

public interface INorrorelScriptEditor
{
    IEnumerable<NorrorelScriptError> ValidateScript();
    string Code { get; set; }
    void InsertCodeSnippet(string codeSnippet);
    void AddIndexerIntellisense(System.Type type, ICollection<string> values);
    void AddIndexerIntellisense(ICollection<System.Type> types, ICollection<string> values);
    void AddMethodIntellisense(System.Type type, string methodName, ICollection<string> values);
    void AddMethodIntellisense(ICollection<System.Type> types, string methodName, ICollection<string> values);
    /// <summary>
    /// Overloads with overloadNumber and parameterNumber aim their values at one parameter of one
    /// overload; the shorter forms take only the method name.
    /// </summary>
    void AddMethodIntellisense(System.Type type, string methodName, int overloadNumber, int parameterNumber, ICollection<string> values);
    void AddMethodIntellisense(ICollection<System.Type> types, string methodName, int overloadNumber, int parameterNumber, ICollection<string> values);
    /// <summary>
    /// The string overloads take values already joined, such as the output of
    /// GetIntellisenseValueString.
    /// </summary>
    void AddMethodIntellisense(System.Type type, string methodName, string values);
    void AddMethodIntellisense(System.Type type, string methodName, int overloadNumber, int parameterNumber, string values);
    /// <summary>
    /// Insert a collection of strings into the intellisense as a single string seperated with <see cref="GetIntellisenseValueSeperator"/>
    /// </summary>
    string GetIntellisenseValueString(ICollection<string> values);
    char GetIntellisenseValueSeperator { get; }
    /// <summary>
    /// Shutdown returns an int and Disconnect returns a bool, so callers receive a result from
    /// each.
    /// </summary>
    int Shutdown();
    bool Disconnect();
}
