/*
 * Builds a translation token from a token string plus lists of parameters and tooltip parameters.
 * The fluent methods append to those lists and return the same instance. ToTranslateToken turns
 * each string into a token by code. The comparer treats two instances as equal when the token and
 * both lists match.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.Core;

public class TokenWithParameters : IMetaModelObject
{
    public string? Token { get; set; }
    public List<string> Parameters { get; set; } = [];
    public List<string> TooltipParameters { get; set; } = [];

    public TokenWithParameters()
    {
    }
    public TokenWithParameters(string message)
    {
        Token = message;
    }
    public TokenWithParameters(NorrorelTranslateToken token)
    {
        Token = token.Name;
    }

    public TokenWithParameters WithParameter(NorrorelTranslateToken token)
    {
        return WithParameter(token.Name);
    }
    public TokenWithParameters WithParameter(string parameter)
    {
        Parameters.Add(parameter);
        return this;
    }
    public TokenWithParameters WithTooltipParameter(NorrorelTranslateToken token)
    {
        return WithTooltipParameter(token.Name);
    }
    public TokenWithParameters WithTooltipParameter(string parameter)
    {
        TooltipParameters.Add(parameter);
        return this;
    }

    public NorrorelTranslateToken ToTranslateToken()
    {
        // Each parameter string is also read as a code, and the params calls are made only when
        // their lists are non-empty.
        var returnToken = NorrorelTranslateToken.FromCode(Token);
        if (Parameters.Any())
        {
            returnToken = returnToken.WithParams(Parameters.Select(NorrorelTranslateToken.FromCode).Cast<object>().ToArray());
        }
        if (TooltipParameters.Any())
        {
            returnToken = returnToken.WithTooltipParams(TooltipParameters.Select(NorrorelTranslateToken.FromCode).Cast<object>().ToArray());
        }

        return returnToken;
    }

    public static implicit operator NorrorelTranslateToken(TokenWithParameters? failureToken)
    {
        // A null instance converts to a null token.
        return failureToken?.ToTranslateToken();
    }
    
    public override string ToString()
    {
        // Example: token "T" with parameters "a" and "b" gives "T(Parameters: a, b)"; empty lists
        // add nothing.
        var parameters = Parameters.Any() ? "(Parameters: " + Parameters.Aggregate((seed, next) => seed + ", " + next) + ")" : "";
        var tooltipParameters = TooltipParameters.Any() ? "(TooltipParameters: " + TooltipParameters.Aggregate((seed, next) => seed + ", " + next) + ")" : "";
        return Token + parameters + tooltipParameters;
    }
}

public class TokenWithParametersComparer : EqualityComparer<TokenWithParameters>
{
    public override bool Equals(TokenWithParameters? x, TokenWithParameters? y)
    {
        // Any null argument gives false, before the reference check.
        if (x == null || y == null) return false;
        if (ReferenceEquals(x, y)) return true;
        
        if (x.Token != y.Token) return false;
        if (!x.Parameters.IsEqualTo(y.Parameters)) return false;
        if (!x.TooltipParameters.IsEqualTo(y.TooltipParameters)) return false;
        
        return true;
    }

    public override int GetHashCode(TokenWithParameters obj)
    {
        // Hashes only the token, so instances equal under Equals always share a hash. A null token
        // hashes to 0.
        return obj.Token?.GetHashCode() ?? 0;
    }
}
