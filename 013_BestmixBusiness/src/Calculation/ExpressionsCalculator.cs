/*
 * Evaluates user formulas that set one entity's value from the values of other entities. The
 * constructor parses each entity's formula text into lists of target-and-formula pairs, keyed by
 * the entity that owns the text. CalculateExpressions starts from a changed entity and walks those
 * lists breadth-first, computing each target once and then following that target's own formulas.
 * Each right-hand side is compiled with Dynamic LINQ into a delegate, cached by result type and
 * formula text. Inputs are read through IExpressionsEntityValue, and results go back through it
 * together with merged enzyme and overlay flags.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using System.CodeDom;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Calculation;

public abstract class ExpressionsCalculator
{
    internal readonly DomainExpressionHelper _expressionDomainHelper;

    /// <summary>
    /// Keyed by the id of the entity whose formula text holds the lines; each Expression names the
    /// entity that the line assigns.
    /// </summary>
    private Dictionary<int, List<Expression>> _expressions;
    private Dictionary<int, IHasUserExpression> _entitiesWithUserExpressionDic;
    /// <summary>
    /// Entity ids referenced by a formula string, keyed by the exact string and filled lazily by
    /// UsedEntities; both left and right sides are cached here.
    /// </summary>
    private Dictionary<string, List<int>> _usedEntities;
    /// <summary>
    /// Compiled formulas keyed by result type and right-hand text, so the same text compiled for
    /// two result types is stored twice.
    /// </summary>
    private Dictionary<Tuple<Type, string>, Delegate> _delegates;
    /// <summary>
    /// Double-only wrappers; the first CalculateNutrientExpression call may adopt a caller-supplied
    /// dictionary here instead of a new one.
    /// </summary>
    private Dictionary<Tuple<Type, string>, Func<double[], double>> _doubleTypesDelegates;

    public ExpressionsCalculator(Dictionary<int, IHasUserExpression> entitiesWithUserExpressionDic, DomainExpressionHelper expressionDomainHelper)
    {
        _expressionDomainHelper = expressionDomainHelper;
        _expressions = new Dictionary<int, List<Expression>>();
        _entitiesWithUserExpressionDic = entitiesWithUserExpressionDic;

        // CalculateExpressions reads only _expressions, so the parse must finish before any
        // calculation.
        DetermineExpressionTree();
    }

    private void DetermineExpressionTree()
    {
        foreach (var entity in _entitiesWithUserExpressionDic.Values)
        {
            if (!string.IsNullOrWhiteSpace(entity.UserExpressionInDb))
            {
                DetermineExpressionTree(entity.Id, entity.UserExpressionInDb);
            }
        }
    }

    private void DetermineExpressionTree(int entityId, string expressions)
    {
        ProcessExpressions(expressions, (lhsId, rhs) =>
        {
            // An lhs id of 0 means the owning entity, so a line whose left side references id 0 in
            // entity 7's text targets entity 7.
            var lhsEntityId =  ReplaceId0(lhsId, entityId);
            return AddExpressionTree(entityId, lhsEntityId, false, rhs);
        });
    }

    /// <summary>
    /// Returns the ids referenced in a formula, asking the domain helper only on the first request
    /// for a given string; later calls return the same cached list instance.
    /// </summary>
    private List<int> UsedEntities(string eq)
    {
        if (_usedEntities == null)
        {
            _usedEntities = new Dictionary<string, List<int>>();
        }

        var usedEntityIds = _usedEntities.GetValueForKey(eq);
        if (usedEntityIds == null)
        {
            usedEntityIds = _expressionDomainHelper.UsedEntities(eq).ToList();
            _usedEntities.Add(eq, usedEntityIds);
        }
        return usedEntityIds;
    }


    /// <summary>
    /// Splits formula text into lines and calls action with the single referenced lhs id and the
    /// right-hand text. It returns false as soon as action does, leaving later lines unprocessed,
    /// and returns true for blank text.
    /// </summary>
    private bool ProcessExpressions(string expressions, Func<int, string, bool> action)
    {
        if (!string.IsNullOrWhiteSpace(expressions))
        {
            foreach (var eqLine in expressions.Split('\n'))
            {
                var eqLineSplitted = eqLine.Split('=');
                // A line without '=' or with several is skipped; "a=b=c" splits into three parts
                // and is ignored.
                if (eqLineSplitted.Length == 2)
                {
                    var eqLhs = eqLineSplitted[0];
                    var eqRhs = eqLineSplitted[1];
                    var usedEntityIds = UsedEntities(eqLhs);
                    // Left sides referencing no entity or more than one are skipped without error.
                    if (usedEntityIds.Count == 1)
                    {
                        if (!action(usedEntityIds[0], eqRhs))
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    private int ReplaceId0(int id, int entityId)
    {
        if (id == 0)
        {
            return entityId;
        }

        return id;
    }

    /// <summary>
    /// Appends a parsed line to the owning entity's list, creating the list on first use;
    /// duplicates are kept.
    /// </summary>
    internal bool AddExpressionTree(int entityId, int lhsEntityId, bool isRatio, string rhs)
    {
        List<Expression> expressionsList = null;
        if (!_expressions.TryGetValue(entityId, out expressionsList))
        {
            expressionsList = new List<Expression>();
            _expressions.Add(entityId, expressionsList);
        }

        expressionsList.Add(new Expression(lhsEntityId, isRatio, rhs));
        return true;
    }

    /// <summary>
    /// Immutable parsed line: the assigned entity id, a ratio flag and the unparsed right-hand
    /// text.
    /// </summary>
    internal class Expression
    {
        public Expression(int lhsId, bool isRatio, string rhs)
        {
            LhsId = lhsId;
            IsRatio = isRatio;
            Rhs = rhs;
        }

        public int LhsId { get; private set; }
        public bool IsRatio { get; private set; }
        public string Rhs { get; private set; }
    }

    private List<Expression> GetExpressions(int entityId)
    {
        return _expressions.GetValueForKey(entityId);
    }

    /// <summary>
    /// Recomputes every formula reachable from entity, breadth-first. Each target is computed at
    /// most once per call, and the computed target's own formulas run next. Returns the ids of the
    /// targets that were changed by a real calculation.
    /// </summary>
    internal HashSet<int> CalculateExpressions(IExpressionsEntityValue expressionsEntityValue, IHasUserExpression entity, bool overlay)
    {
        var entityIdBeforeOverlay = false;
        if (overlay)
        {
            // In overlay mode, an entity that currently has no value makes every reached target be
            // written as null instead of calculated.
            entityIdBeforeOverlay = (expressionsEntityValue.GetValue(entity.Id)?.Item1 == null);
        }

        var queue = new Queue<IHasUserExpression>();
        queue.Enqueue(entity);
        var lhsEntityIds = new HashSet<int>();
        var visitedEntityIds = new HashSet<int>();
        // The starting entity counts as visited, so a formula chain leading back to it never
        // overwrites it.
        visitedEntityIds.Add(entity.Id);

        do
        {
            entity = queue.Dequeue();
            var entityId = entity.Id;

            var expressions = GetExpressions(entityId);
            if (expressions != null)
            {
                foreach (var expression in expressions)
                {
                    if (visitedEntityIds.Add(expression.LhsId))
                    {
                        // Targets are reported only when the starting id is nonzero and values
                        // were really calculated, not nulled.
                        if (entityId != 0 && !entityIdBeforeOverlay)
                        {
                            lhsEntityIds.Add(expression.LhsId);
                        }
                        CalculateExpression(expressionsEntityValue, entity, expression.LhsId, expression.Rhs, entityIdBeforeOverlay, out _);
                        // The target must be a key of the entities dictionary, or a
                        // KeyNotFoundException leaves this method.
                        queue.Enqueue(_entitiesWithUserExpressionDic[expression.LhsId]);
                    }
                }
            }

        } while (queue.Any());

        return lhsEntityIds;
    }

    /// <summary>
    /// Evaluates one formula for lhsId and stores the result through SetValue. It returns false on
    /// any exception, including an unsupported type, a parse error or an unknown id.
    /// </summary>
    internal bool CalculateExpression(IExpressionsEntityValue expressionsEntityValue, IHasUserExpression entity, int lhsId, string rhs, bool setNull, out List<int> usedEntityIds)
    {
        usedEntityIds = new List<int>();
        try
        {
            var entityId = entity != null ? entity.Id : 0;
            object value = null;
            var isInfluencedByEnzyme = false;
            var analysisOverlayModeAbsolute = AnalysisOverlayMode.None;
            var analysisOverlayModeOnProduct = AnalysisOverlayMode.None;
            var analysisOverlayModeOnDryMater = AnalysisOverlayMode.None;
            var analysisOverlayModeOnReferenceNutrient = AnalysisOverlayMode.None;

            // With setNull and a nonzero entity, evaluation is skipped and SetValue receives null,
            // default flags and an empty id list.
            if (entityId == 0 || !setNull)
            {
                var lhsType = expressionsEntityValue.GetValueType(lhsId == 0 ? entity : _entitiesWithUserExpressionDic[lhsId]);

                if (lhsType == null)
                {
                    throw new Exception("Type not supported");
                }

                if (_delegates == null)
                {
                    _delegates = new Dictionary<Tuple<Type, string>, Delegate>();
                }

                var d = _delegates.GetValueForKey(new Tuple<Type, string>(lhsType, rhs));
                // Parameters are built only when the formula still has to be compiled.
                List<System.Linq.Expressions.ParameterExpression> parameters = d == null ? new List<System.Linq.Expressions.ParameterExpression>() : null;

                usedEntityIds.AddRange(UsedEntities(rhs));
                var allNull = true;
                List<object> paramValueAsObjects = new List<object>();
                foreach (var id in usedEntityIds)
                {
                    var type = expressionsEntityValue.GetValueType(id == 0 ? entity : _entitiesWithUserExpressionDic[id]);
                    if (type == null)
                    {
                        throw new Exception("Type not supported");
                    }

                    if (d == null)
                    {
                        // Parameter names are EntityCode followed by the id exactly as written in
                        // the formula, so identifiers in the text bind to them. Id 0 is named with
                        // 0, while its value comes from the current entity.
                        parameters.Add(System.Linq.Expressions.Expression.Parameter(type, $"{_expressionDomainHelper.EntityCode}{id}"));
                    }

                    // A missing value tuple falls back to the type's default, such as 0.0 for
                    // double or false for bool; that default is not null, so allNull turns false.
                    var paramTuple = expressionsEntityValue.GetValue(ReplaceId0(id, entityId)) ?? new Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>(Activator.CreateInstance(type), false, AnalysisOverlayMode.None, AnalysisOverlayMode.None, AnalysisOverlayMode.None, AnalysisOverlayMode.None);

                    paramValueAsObjects.Add(paramTuple.Item1);

                    if (paramTuple.Item1 != null)
                    {
                        allNull = false;
                    }
                    isInfluencedByEnzyme = isInfluencedByEnzyme || paramTuple.Item2;
                    // Overlay modes are merged input by input in usedEntityIds order, using
                    // SetOverlayMode's precedence.
                    analysisOverlayModeAbsolute = SetOverlayMode(analysisOverlayModeAbsolute, paramTuple.Item3);
                    analysisOverlayModeOnProduct = SetOverlayMode(analysisOverlayModeOnProduct, paramTuple.Item4);
                    analysisOverlayModeOnDryMater = SetOverlayMode(analysisOverlayModeOnDryMater, paramTuple.Item5);
                    analysisOverlayModeOnReferenceNutrient = SetOverlayMode(analysisOverlayModeOnReferenceNutrient, paramTuple.Item6);
                }

                if (d == null && !string.IsNullOrWhiteSpace(rhs))
                {
                    // The formula is compiled with lhsType as its result type; parse failures
                    // throw and end in the catch returning false.
                    d = System.Linq.Dynamic.Core.DynamicExpressionParser.ParseLambda(parameters.ToArray(), lhsType, rhs).Compile();
                    _delegates.Add(new Tuple<Type, string>(lhsType, rhs), d);
                }

                // Arguments are passed in usedEntityIds order, which matches the parameter order
                // used at compile time because both come from the same cached list.
                value = d == null ? null : d.DynamicInvoke(paramValueAsObjects.ToArray());

                if (value is double dValue)
                {
                    if (double.IsInfinity(dValue) || double.IsNaN(dValue))
                    {
                        value = null;
                    }
                }

                // For example, a formula referencing two entities that both have null values
                // yields null rather than a computed result.
                if (usedEntityIds.Count > 0 & allNull)
                {
                    value = null;
                }
            }

            // hasExpressions tells the store whether the target itself holds formulas of its own.
            expressionsEntityValue.SetValue(lhsId, entityId, value, GetExpressions(lhsId) != null, isInfluencedByEnzyme, analysisOverlayModeAbsolute,
                analysisOverlayModeOnProduct, analysisOverlayModeOnDryMater, analysisOverlayModeOnReferenceNutrient, usedEntityIds);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Double-only version of CalculateExpression. The target and every input must be double, and
    /// the compiled formula is wrapped as Func&lt;double[], double&gt;, so calls use a direct
    /// invoke instead of DynamicInvoke.
    /// </summary>
    internal bool CalculateNutrientExpression(IExpressionsEntityValue expressionsEntityValue, IHasUserExpression entity, int lhsId, string rhs, bool setNull, out List<int> usedEntityIds, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
    {
        usedEntityIds = new List<int>();
        Type paramType = typeof(double);
        Type paramArrayType = typeof(double[]);

        try
        {
            var entityId = entity != null ? entity.Id : 0;
            double? value = null;
            var isInfluencedByEnzyme = false;
            var analysisOverlayModeAbsolute = AnalysisOverlayMode.None;
            var analysisOverlayModeOnProduct = AnalysisOverlayMode.None;
            var analysisOverlayModeOnDryMater = AnalysisOverlayMode.None;
            var analysisOverlayModeOnReferenceNutrient = AnalysisOverlayMode.None;

            if (entityId == 0 || !setNull)
            {
                var lhsType = expressionsEntityValue.GetValueType(lhsId == 0 ? entity : _entitiesWithUserExpressionDic[lhsId]);

                if (lhsType != paramType)
                {
                    throw new Exception("Type not supported");
                }

                if (_doubleTypesDelegates == null)
                {
                    // A supplied cache is adopted only when none exists yet, and later additions
                    // are written into that shared dictionary.
                    _doubleTypesDelegates = doubleTypesDelegates == null ? new Dictionary<Tuple<Type, string>, Func<double[], double>>() : doubleTypesDelegates; ;
                }

                var d = _doubleTypesDelegates.GetValueForKey(new Tuple<Type, string>(lhsType, rhs));
                List<System.Linq.Expressions.ParameterExpression> parameters = d == null ? new List<System.Linq.Expressions.ParameterExpression>() : null;

                usedEntityIds.AddRange(UsedEntities(rhs));
                var allNull = true;
                List<object> paramValueAsObjects = new List<object>();
                foreach (var id in usedEntityIds)
                {
                    var type = expressionsEntityValue.GetValueType(id == 0 ? entity : _entitiesWithUserExpressionDic[id]);
                    if (type != paramType)
                    {
                        throw new Exception("Type not supported");
                    }

                    if (d == null)
                    {
                        parameters.Add(System.Linq.Expressions.Expression.Parameter(type, $"{_expressionDomainHelper.EntityCode}{id}"));
                    }

                    var paramTuple = expressionsEntityValue.GetValue(ReplaceId0(id, entityId)) ?? new Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>(Activator.CreateInstance(type), false, AnalysisOverlayMode.None, AnalysisOverlayMode.None, AnalysisOverlayMode.None, AnalysisOverlayMode.None);

                    paramValueAsObjects.Add(paramTuple.Item1);

                    if (paramTuple.Item1 != null)
                    {
                        allNull = false;
                    }
                    isInfluencedByEnzyme = isInfluencedByEnzyme || paramTuple.Item2;
                    analysisOverlayModeAbsolute = SetOverlayMode(analysisOverlayModeAbsolute, paramTuple.Item3);
                    analysisOverlayModeOnProduct = SetOverlayMode(analysisOverlayModeOnProduct, paramTuple.Item4);
                    analysisOverlayModeOnDryMater = SetOverlayMode(analysisOverlayModeOnDryMater, paramTuple.Item5);
                    analysisOverlayModeOnReferenceNutrient = SetOverlayMode(analysisOverlayModeOnReferenceNutrient, paramTuple.Item6);
                }

                if (d == null && !string.IsNullOrWhiteSpace(rhs))
                {
                    d = CreateWrapperDelegate<Func<double[], double>>(
                       System.Linq.Dynamic.Core.DynamicExpressionParser.ParseLambda(parameters.ToArray(), lhsType, rhs).Compile()
                       , usedEntityIds.Count, paramType, paramArrayType);
                    _doubleTypesDelegates.Add(new Tuple<Type, string>(lhsType, rhs), d);
                }

                // Null inputs become 0 for the call, so [2.5, null] becomes [2.5, 0]. If every
                // input is null, the result is still nulled below.
                double[] valueArray = paramValueAsObjects.Select(o => (o == null) ? 0d : Convert.ToDouble(o)).ToArray();
                value = d == null ? null : d.Invoke(valueArray);

                if (value is double dValue)
                {
                    if (double.IsInfinity(dValue) || double.IsNaN(dValue))
                    {
                        value = null;
                    }
                }

                if (usedEntityIds.Count > 0 & allNull)
                {
                    value = null;
                }
            }

            expressionsEntityValue.SetValue(lhsId, entityId, value, GetExpressions(lhsId) != null, isInfluencedByEnzyme, analysisOverlayModeAbsolute,
                analysisOverlayModeOnProduct, analysisOverlayModeOnDryMater, analysisOverlayModeOnReferenceNutrient, usedEntityIds);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Merges an input's overlay mode into the running mode. OverlayedByFeedPrice always replaces
    /// the running mode, NotOverlayedAbsolute replaces None or OverlayedAbsolute, and
    /// OverlayedAbsolute replaces only None. None, OverlayedAbsolute, NotOverlayedAbsolute then
    /// OverlayedAbsolute ends as NotOverlayedAbsolute.
    /// </summary>
    private AnalysisOverlayMode SetOverlayMode(AnalysisOverlayMode analysisOverlayMode, AnalysisOverlayMode analysisOverlayMode1)
    {
        if ((analysisOverlayMode1 == AnalysisOverlayMode.OverlayedAbsolute && analysisOverlayMode == AnalysisOverlayMode.None)
            || ((analysisOverlayMode1 == AnalysisOverlayMode.NotOverlayedAbsolute) && (analysisOverlayMode == AnalysisOverlayMode.OverlayedAbsolute || analysisOverlayMode == AnalysisOverlayMode.None))
            || (analysisOverlayMode1 == AnalysisOverlayMode.OverlayedByFeedPrice))
        {
            analysisOverlayMode = analysisOverlayMode1;
        }
        return analysisOverlayMode;
    }

    /// <summary>
    /// Evaluates every usable line of the given text against entity without setNull. Each result is
    /// written through expressionsEntityValue, and the method returns false at the first line that
    /// fails.
    /// </summary>
    internal bool CheckExpressions(IHasUserExpression entity, IExpressionsEntityValue expressionsEntityValue, string expressions)
    {
        return ProcessExpressions(expressions, (lhsId, rhs) =>
        {
            return CalculateExpression(expressionsEntityValue, entity, lhsId, rhs, false, out _);
        });
    }

    /// <summary>
    /// Builds args =&gt; compiled.Invoke((T)args[0], …, (T)args[nArgs-1]). nArgs must equal the
    /// compiled delegate's parameter count, or building the call throws.
    /// </summary>
    private static TDelegate CreateWrapperDelegate<TDelegate>(Delegate compiled, int nArgs, Type paramType, Type paramArrayType) where TDelegate : Delegate
    {
        // 1. neuer Parameter: double[] args
        var arg = System.Linq.Expressions.Expression.Parameter(paramArrayType, "args");

        // 2. Construct expressions to use it an argument list.
        var argsValueExprs = new System.Linq.Expressions.Expression[nArgs];
        for (var ix = 0; ix < nArgs; ix++)
        {
            // argsValueExprs[ix] = arrayParamExpr[ix] where arrayParamExpr -> arg
            // The indexer return type (paramType) will match, else Convert is used.
            argsValueExprs[ix] = System.Linq.Expressions.Expression.Convert(
                System.Linq.Expressions.Expression.ArrayIndex(arg, System.Linq.Expressions.Expression.Constant(ix)),
                paramType);
        }

        // 3. Get delegate invoke
        var invokeMethod = compiled.GetType().GetMethod("Invoke")!;

        // 4. Call method with args.
        var callExpr = System.Linq.Expressions.Expression.Call(
            System.Linq.Expressions.Expression.Constant(compiled),
            invokeMethod,
            argsValueExprs);

        // 5. Danach neue Lambda bauen
        var wrapperLambda = System.Linq.Expressions.Expression.Lambda<TDelegate>(callExpr, arg);

        // With two referenced entities, the wrapper reads args[0] and args[1] and passes them in
        // that order.
        return wrapperLambda.Compile();
    }
}
