/*
 * Runs user-written C# script expressions against a string through the Roslyn scripting API. Each
 * expression is first screened by ContainsForbiddenSyntax. That check rejects many statement and
 * expression kinds and allows member access and calls only on Code, Math or string. The script
 * gets an ExpressionContext as its globals, so it reads and assigns Code, and the final Code value
 * is the result. Any exception yields an empty string. The instance method compiles a domain
 * Expression once and reuses it by Id, while the static overload compiles on every call.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DomainExpression = Bestmix.Domain.DomainObjects.Expression;

namespace Bestmix.Business.Helpers;

public class RoslynExpressionHelper
{
    /// <summary>
    /// Keyed only by expression Id; the expression text is not part of the key.
    /// </summary>
    private readonly Dictionary<int, Script<object>> _compiledScriptsByExpressionId;

    public RoslynExpressionHelper()
    {
        _compiledScriptsByExpressionId = new Dictionary<int, Script<object>>();
    }

    /// <summary>
    /// For example, code "abc" with expression "Code = Code.ToUpper()" passes the screen and
    /// returns "ABC".
    /// </summary>
    public static async Task<string> RunExpression(string code, string expression)
    {
        if (ContainsForbiddenSyntax(expression))
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(expression))
        {
            return code;
        }
        var scriptOptions = ScriptOptions.Default
            .WithImports("System")
            .WithReferences(typeof(string).Assembly);
        ExpressionContext codeContext = new ExpressionContext(code);
        // Run the expression using Roslyn
        try
        {
            await CSharpScript.RunAsync(expression, scriptOptions, globals: codeContext);
            return codeContext.Code;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Unlike the static overload, an empty expression is checked before screening and returns the
    /// code unchanged.
    /// </summary>
    public async Task<string> RunExpression(string code, DomainExpression expression)
    {
        if (string.IsNullOrEmpty(expression.ExpressionText))
        {
            return code;
        }

        if (ContainsForbiddenSyntax(expression.ExpressionText))
        {
            return string.Empty;
        }

        var codeContext = new ExpressionContext(code);
        if (!_compiledScriptsByExpressionId.TryGetValue(expression.Id, out var script))
        {
            script = CompileAndCacheExpression(expression);
        }

        try
        {
            // A script with compile errors throws when run, and the catch turns that into an empty
            // string.
            await script.RunAsync(codeContext);
            return codeContext.Code;
        }
        catch
        {
            return string.Empty;
        }
    }

    private Script<object> CompileAndCacheExpression(DomainExpression expression)
    {
        var scriptOptions = ScriptOptions.Default
            .WithImports("System")
            .WithReferences(typeof(string).Assembly);

        // Passing ExpressionContext as the globals type lets the script refer to Code directly.
        var script = CSharpScript.Create(expression.ExpressionText, scriptOptions, typeof(ExpressionContext));
        script.Compile();

        _compiledScriptsByExpressionId[expression.Id] = script;
        return script;
    }

    /// <summary>
    /// An empty expression counts as valid. A rejected construct counts as an error. Only
    /// diagnostics of Error severity count, so warnings are ignored.
    /// </summary>
    public bool ExpressionHasCompileErrors(string expression)
    {
        if (string.IsNullOrEmpty(expression))
        {
            return false;
        }

        if (ContainsForbiddenSyntax(expression))
        {
            return true;
        }

        var scriptOptions = ScriptOptions.Default
            .WithImports("System")
            .WithReferences(typeof(string).Assembly);

        // Create script once and check for any compile errors
        var script = CSharpScript.Create(expression, scriptOptions, typeof(ExpressionContext));
        var diagnostics = script.Compile();

        // Return true if there are any errors (severity = Error)
        return diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Any();
    }

    private static bool ContainsForbiddenSyntax(string expression)
    {
        // Parse the expression into a syntax tree
        var tree = CSharpSyntaxTree.ParseText(expression);
        var root = tree.GetRoot();

        // Traverse all nodes and check for forbidden types
        foreach (var node in root.DescendantNodes())
        {
            // Any loop, object creation, lambda, cast, indexer, await, throw, lock,
            // try/catch/finally, query or similar node found anywhere in the tree rejects the
            // whole expression.
            switch (node)
            {
                case WhileStatementSyntax or ForStatementSyntax or ForEachStatementSyntax or DoStatementSyntax or UsingDirectiveSyntax:
                case GotoStatementSyntax or LabeledStatementSyntax:
                case ObjectCreationExpressionSyntax or TypeOfExpressionSyntax or DefaultExpressionSyntax:
                case SimpleLambdaExpressionSyntax or ParenthesizedLambdaExpressionSyntax or StackAllocArrayCreationExpressionSyntax:
                case CastExpressionSyntax or ElementAccessExpressionSyntax or RefTypeSyntax or RefExpressionSyntax or AnonymousMethodExpressionSyntax:
                case AwaitExpressionSyntax or ThrowExpressionSyntax or ThrowStatementSyntax or LockStatementSyntax:
                case LocalFunctionStatementSyntax or FixedStatementSyntax or TryStatementSyntax or CatchClauseSyntax or FinallyClauseSyntax or QueryExpressionSyntax:
                    // Disallowed constructs
                    return true;

                case MemberAccessExpressionSyntax memberAccess:
                    // The left side is compared as exact text. "Code.Length" passes, but
                    // "System.Math.Abs(x)" fails on "System.Math", and "Code.Trim().ToUpper()"
                    // fails on "Code.Trim()".
                    var typeName = memberAccess.Expression.ToString();
                    if (typeName != "Code" && typeName != "Math" && typeName != "string")
                    {
                        return true;
                    }

                    break;

                case InvocationExpressionSyntax invocation:
                    // Only calls made through a member access are checked here. A call by bare
                    // name is not rejected by this case.
                    if (invocation.Expression is MemberAccessExpressionSyntax methodAccess)
                    {
                        var staticTypeName = methodAccess.Expression.ToString();

                        if (staticTypeName != "Code" && staticTypeName != "Math" && staticTypeName != "string")
                        {
                            return true;
                        }
                    }
                    break;
            }
        }

        return false;
    }
}

/// <summary>
/// Context object that holds the code being manipulated by the expression
/// </summary>
public sealed class ExpressionContext
{
    /// <summary>
    /// The script may reassign this property, and callers read it back after the run as the result.
    /// </summary>
    public string Code { get; set; }

    public ExpressionContext(string code)
    {
        Code = code;
    }
}
