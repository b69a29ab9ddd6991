/*
 * Translates user-written equations between a stored form and an editable form, validates them and
 * lists the entities they reference. ProcessUserExpression is the core. It finds each ["code"]
 * token in UserExpression, resolves it by normalized code against GetEntities (0 for the entity's
 * own code, null if unknown) and passes the token and id to a callback. ValidateUserExpression,
 * GenerateUserExpression and CalculateUserReferences build on it. ParseUserExpression goes the
 * other way, turning id tokens matched by the domain helper's regex back into code tokens.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using System.Text.RegularExpressions;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Abstract class for expression helper.
/// </summary>
public abstract class ExpressionHelper<T> where T : IHasId, IHasCode
{
    #region Expression
    /// <summary>
    /// Matches a code token such as ["N1"] and captures N1; the code may not contain a double quote
    /// or a square bracket.
    /// </summary>
    const string RegexExpressionCode = "\\[\"([^\"[\\]]+)\"\\]";
    #endregion
    private readonly DomainExpressionHelper _expressionDomainHelper;

    /// <summary>
    /// Enumerated anew by each parse, process or validate call that needs it; its ids and codes
    /// decide which references resolve.
    /// </summary>
    public abstract IEnumerable<T> GetEntities();

    public string EntityCode
    {
        get { return _expressionDomainHelper.EntityCode; }
    }

    protected string _regexId
    {
        get { return _expressionDomainHelper.RegexId; }
    }

    private Regex _regEx
    {
        get { return _expressionDomainHelper.RegEx; }
    }

    public ExpressionHelper(DomainExpressionHelper expressionDomainHelper)
    {
        _expressionDomainHelper = expressionDomainHelper;
    }

    public void ParseUserExpression(IHasUserExpression entity)
    {
        // A null stored expression skips the translation and sets UserExpression to null.
        string expressions = entity.UserExpressionInDb;

        if (expressions is not null)
        {
            MatchCollection matches = _regEx.Matches(expressions);
            var referencedCodeSet = new HashSet<string>();

            foreach (Match match in matches)
            {
                referencedCodeSet.Add(match.Value);
            }

            if (referencedCodeSet.Any())
            {
                // Keyed by the id as text because the captured id group is a string; two entities
                // with the same id would make ToDictionary throw.
                Dictionary<string, string> entities = GetEntities().ToDictionary(x => x.Id.ToString(), x => x.Code);
                foreach (var expressionCode in referencedCodeSet)
                {
                    var id = _regEx.Match(expressionCode).Groups[1].Value;
                    string code = null!;
                    // Id 0 refers to the entity that owns the expression, so its own code is used.
                    if (id == "0")
                    {
                        code = entity.Code;
                    }
                    else
                    {
                        entities.TryGetValue(id, out code!);
                    }

                    // An unknown id leaves the token unchanged; Replace swaps every occurrence of
                    // a known token at once.
                    if (code != null)
                    {
                        string newUseExpressionCode = DomainExpressionHelper.ExpressionWithCode(code);
                        expressions = expressions.Replace(expressionCode, newUseExpressionCode);
                    }
                }
            }
        }

        entity.UserExpression = expressions;
    }

    public void ProcessUserExpression(IHasUserExpression entity, Action<string, int?> process)
    {
        // Blank or whitespace-only expressions are treated as absent, and the callback is then
        // never invoked.
        string expressions = string.IsNullOrWhiteSpace(entity.UserExpression) ? null! : entity.UserExpression;

        if (expressions is not null)
        {
            var regex = new Regex(RegexExpressionCode);
            MatchCollection matches = regex.Matches(expressions);
            var referencedCodeSet = new HashSet<string>();

            foreach (Match match in matches)
            {
                referencedCodeSet.Add(match.Value);
            }

            if (referencedCodeSet.Any())
            {
                // Keys are normalized codes, matching the normalization applied to each token
                // below; two entities whose codes normalize alike make ToDictionary throw
                // ArgumentException.
                Dictionary<string, int?> entities = GetEntities()
                    .ToDictionary(
                        x => x.Code.NormalizeCode(),
                        x => (int?)x.Id);

                foreach (var expressionCode in referencedCodeSet)
                {
                    var code = regex.Match(expressionCode).Groups[1].Value.NormalizeCode();
                    int? entityId = null;
                    // The entity's own code maps to id 0 and takes precedence over any listed
                    // entity with the same code; an unknown code leaves entityId null.
                    if (string.Compare(code, entity.Code, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        entityId = 0;
                    }
                    else
                    {
                        entities.TryGetValue(code, out entityId);
                    }

                    // The callback gets the full token text, e.g. ["N1"], so callers can replace
                    // it in the expression.
                    process.Invoke(expressionCode, entityId);
                }
            }
        }
    }

    public enum ValidateExpression
    {
        Ok = 0,
        UnknownEntity = 1,
        NoAssignment,
        TooManyAssignment,
        LeftEntityIsOwn,
        WrongLeftAssignment,
        InvalidLHS,
    }

    /// <summary>
    /// Validate the user expression using the passed function.
    /// </summary>
    /// <param name="validateLHS">It will be used to validate LHS Func<T, bool>.</param>
    /// <returns>If fails returns false, else true.</returns>
    protected ValidateExpression ValidateUserExpression(IHasUserExpression entity, Func<T, bool>? validateLHS)
    {
        if (!string.IsNullOrWhiteSpace(entity.UserExpression))
        {
            Dictionary<string, T> entities = GetEntities()
                .ToDictionary(x => x.Code.NormalizeCode());

            // Each non-blank line must be a single assignment whose left side is exactly one code
            // token; the first failing line decides the result.
            var equations = entity.UserExpression.Split('\n');
            foreach (var equation in equations)
            {
                if (string.IsNullOrWhiteSpace(equation))
                {
                    continue;
                }

                // Example: ["A"] = ["B"] * 2 splits into two sides and passes, ["A"] alone gives
                // NoAssignment, and a = b = c gives TooManyAssignment.
                var sides = equation.Split('=');
                if (sides.Length < 2)
                {
                    return ValidateExpression.NoAssignment;
                }
                else if (sides.Length > 2)
                {
                    return ValidateExpression.TooManyAssignment;
                }

                // Anchored, unlike RegexExpressionCode, so the trimmed left side must be one token
                // and nothing else.
                var regex = new Regex("^\\[\"([^\"[\\]]+)\"\\]$");
                Match match = regex.Match(sides[0].Trim());
                if (!match.Success)
                {
                    return ValidateExpression.WrongLeftAssignment;
                }

                var code = match.Groups[1].Value.NormalizeCode();
                if (string.Compare(code, entity.Code, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return ValidateExpression.LeftEntityIsOwn;
                }

                if (!entities.TryGetValue(code, out T? entityReference))
                {
                    return ValidateExpression.UnknownEntity;
                }

                // A null validateLHS skips this check.
                if (validateLHS is not null && !validateLHS(entityReference))
                {
                    return ValidateExpression.InvalidLHS;
                }
            }

            var ok = true;
            // The loop above checks only left sides; this pass also rejects unknown codes used on
            // the right-hand sides.
            ProcessUserExpression(entity, (match, id) =>
            {
                if (!id.HasValue)
                {
                    ok = false;
                }
            });

            if (!ok)
            {
                return ValidateExpression.UnknownEntity;
            }
        }

        return ValidateExpression.Ok;
    }

    public string? GenerateUserExpression(IHasUserExpression entity)
    {
        var expressions = string.IsNullOrWhiteSpace(entity.UserExpression) ? null! : entity.UserExpression;

        if (expressions is not null)
        {
            // Each resolved token becomes EntityCode followed by the id, in parentheses, e.g. a
            // token resolving to 7 becomes EntityCode plus 7 wrapped in ( ); unresolved tokens
            // stay as written.
            ProcessUserExpression(entity, (match, id) =>
            {
                if (id.HasValue)
                {
                    var newUseExpressionCode = $"({EntityCode}{id})";
                    expressions = expressions.Replace(match, newUseExpressionCode);
                }
            });

        }

        return expressions;
    }

    /// <summary>
    /// Parses all expressions and returns a hashset with nutrient ID's.
    /// </summary>
    /// <param name="entity">Entity holding the user expression.</param>
    /// <returns>Hashset with existing nutrient ID's.</returns>
    public IEnumerable<int> CalculateUserReferences(IHasUserExpression entity)
    {
        HashSet<int> nutrientIds = [];
        ProcessUserExpression(entity, (match, id) =>
        {
            // References to the owning entity (id 0) and unknown codes are left out.
            if (id.HasValue && id != 0)
            {
                nutrientIds.Add(id.Value);
            }
        });

        return nutrientIds;
    }

    /// <summary>
    /// Return used analyzers in equations.
    /// </summary>
    /// <param name="expression">Equations string.</param>
    /// <returns>List of analyser id's.</returns>
    public List<int> UsedEntities(string expression)
    {
        HashSet<int> analyzerIds = [];

        foreach (Match match in _regEx.Matches(expression))
        {
            // Int32.Parse throws FormatException if the first group of a domain-helper regex match
            // is not an integer.
            int id = Int32.Parse(match.Groups[1].Value);
            analyzerIds.Add(id);
        }

        return analyzerIds.Distinct().ToList();
    }

}
