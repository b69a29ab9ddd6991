/*
 * Evaluates user-written formulas of the form lhs=rhs over a set of entities and writes each
 * result, with merged overlay modes, into an IExpressionsEntityValue. At construction, each
 * entity's stored expression text is parsed line by line into a dependency map. The map goes from
 * a triggering entity id to the formulas that entity feeds. CalculateExpressions walks this map
 * breadth-first from a changed entity and evaluates each reachable target once.
 * CalculateExpression compiles a right-hand side with Dynamic LINQ and runs it. Parsed entity
 * lists and compiled delegates are cached in concurrent dictionaries and reused across calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Calculation
{
    public abstract class ThreadSafeExpressionsCalculator
    {
        internal readonly DomainExpressionHelper ExpressionDomainHelper;

        /// <summary>
        /// Immutable record of one formula: the target entity id, a ratio flag and the right-hand
        /// side text. Its name hides System.Linq.Expressions.Expression inside this class, which is
        /// why the LINQ parameter factory is written fully qualified further down.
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

        /// <summary>
        /// Keyed by the entity whose value change triggers recalculation, and each list holds the
        /// formulas to rerun. For user expressions the key is the owning entity. The nutrient
        /// subclass keys fixed expressions by every entity used in their right-hand side.
        /// </summary>
        private readonly ConcurrentDictionary<int, List<Expression>> _expressions;
        private readonly ConcurrentDictionary<int, IHasUserExpression> _entitiesWithUserExpressionDic;
        /// <summary>
        /// Entity ids found in a formula text, keyed by that exact text. The list order also fixes
        /// the parameter order of compiled delegates and the argument order when they are invoked.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<int>> _usedEntities = new();
        /// <summary>
        /// Compiled lambdas keyed by result type plus right-hand side text, so the same text with
        /// another result type compiles separately.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<Type, string>, Delegate> _delegates = new();

        protected ThreadSafeExpressionsCalculator(Dictionary<int, IHasUserExpression> entitiesWithUserExpressionDic, DomainExpressionHelper expressionDomainHelper)
        {
            ExpressionDomainHelper = expressionDomainHelper;
            _expressions = new ConcurrentDictionary<int, List<Expression>>();
            
            // The caller's dictionary is copied, so later changes to it are not seen. The tree is
            // built right after, because DetermineExpressionTree reads this copy.
            _entitiesWithUserExpressionDic = entitiesWithUserExpressionDic.ToConcurrentDictionary(i => i.Key, i => i.Value);
            DetermineExpressionTree();
        }

        private void DetermineExpressionTree()
        {
            foreach (var item in _entitiesWithUserExpressionDic.Values)
            {
                if (!string.IsNullOrWhiteSpace(item.UserExpressionInDb))
                {
                    DetermineExpressionTree(item.Id, item.UserExpressionInDb);
                }
            }
        }

        private void DetermineExpressionTree(int entityId, string expressions)
        {
            ProcessExpressions(expressions, (lhsId, rhs) =>

            {
                // A left-hand id of 0 means the owning entity itself. For example, entity 42 with
                // lhs id 0 registers, under key 42, a formula targeting 42. AddExpressionTree
                // returns true in every case, so building never stops early.
                return AddExpressionTree(entityId, ReplaceId0(lhsId, entityId), false,rhs);
            });
        }


        private List<int> UsedEntities(string eq)
        {
            // Concurrent callers may both miss and compute the list. TryAdd keeps the first one
            // stored, and each caller still returns the list it computed.
            List<int> usedEntities = _usedEntities.GetValueForKey(eq);
            if (usedEntities == null)
            {
                usedEntities = ExpressionDomainHelper.UsedEntities(eq).ToList();
                _usedEntities.TryAdd(eq, usedEntities);
            }

            return usedEntities;
        }

        private bool ProcessExpressions(string expressions, Func<int, string, bool>action )
        {
            if (!string.IsNullOrWhiteSpace(expressions))
            {
                // A line must split on '=' into exactly two parts, and its left side must
                // reference exactly one entity; other lines are skipped silently. A false from
                // action stops processing and is returned. Empty or blank text yields true.
                foreach (var equation in expressions.Split('\n'))
                {
                    var tmp = equation.Split('=');
                    if (tmp.Length == 2)
                    {
                        var lhs = tmp[0];
                        var rhs = tmp[1];
                        var usedEntities = UsedEntities(lhs);

                        if (usedEntities.Count == 1)
                        {
                            if (!action(usedEntities[0], rhs))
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
            return id == 0 ? entityId : id;
        }

        internal bool AddExpressionTree(int entityId, int lhsEntityId, bool isRatio, string rhs)
        {
            // The list is created on first use of a key and is only appended to. Duplicate
            // registrations stay in the list, though CalculateExpressions evaluates each target
            // only once per call.
            if (!_expressions.TryGetValue(entityId, out var innerDic))
            {
                innerDic = new List<Expression>();
                _expressions.TryAdd(entityId, innerDic);
            }


            innerDic.Add(new Expression(lhsEntityId, isRatio, rhs));
            return true;
        }


        private List<Expression> GetExpressions(int entityId)
        {
            return _expressions.GetValueForKey(entityId);
        }
        

        /// <summary>
        /// Breadth-first propagation from a changed entity: the formulas of each dequeued entity
        /// are evaluated, and each target is enqueued so that formulas depending on it follow.
        /// Returns the targets computed from real values. With overlay on and the source's current
        /// value null, setNull makes targets be written as null, and none of them is returned.
        /// </summary>
        internal HashSet<int> CalculateExpressions(IExpressionsEntityValue expressionsEntityValue, IHasUserExpression entity, bool overlay)
        {
            bool setNull = false;
            if (overlay)
            {
                setNull = expressionsEntityValue.GetValue(entity.Id)?.Item1 == null;
            }
            Queue<IHasUserExpression> processQueue = new Queue<IHasUserExpression>();
            processQueue.Enqueue(entity);
            HashSet<int> usedInOverlayIds = new HashSet<int>();
            HashSet<int> processedIds = new HashSet<int>();
            processedIds.Add(entity.Id);
            do
            {
                entity = processQueue.Dequeue();
                int entityId = entity.Id;
                List<Expression> expressions = GetExpressions(entityId);
                if (expressions != null)
                {
                    foreach (Expression expression in expressions)
                    {
                        // processedIds starts with the source and rejects any target already seen,
                        // which stops cycles. Example: source 5 has formulas for 7 and 8, and 7
                        // has a formula for 8. Both 7 and 8 are computed from 5, and 8 is skipped
                        // later when 7 is dequeued.
                        if (processedIds.Add(expression.LhsId))
                        {
                            if (entityId != 0 && !setNull)
                            {
                                usedInOverlayIds.Add(expression.LhsId);
                            }
                            CalculateExpression(expressionsEntityValue, entity, expression.LhsId, expression.Rhs, setNull);
                            // The target must be a key of the entity dictionary; otherwise the
                            // indexer throws and the walk stops.
                            processQueue.Enqueue(_entitiesWithUserExpressionDic[expression.LhsId]);
                        }
                    }
                }
            } while (processQueue.Any());
            return usedInOverlayIds;
        }

        /// <summary>
        /// Evaluates one right-hand side for target lhsId and stores the result with SetValue. When
        /// setNull applies to a nonzero entity, no formula runs, and null is stored with EndProduct
        /// modes and no used ids. Any exception, such as a parse failure or an unsupported type,
        /// returns false without calling SetValue.
        /// </summary>
        internal bool CalculateExpression(IExpressionsEntityValue expressionsEntityValue, IHasUserExpression entity, int lhsId, string rhs, bool setNull)
        {
            try
            {
                int entityId = entity != null ? entity.Id : 0;
                object calculationResult = null;

                bool anyNullValues = false;
                AnalysisOverlayMode leftSideValuesOverlayMode = AnalysisOverlayMode.EndProduct;
                AnalysisOverlayMode rightSideValuesOverlayMode = AnalysisOverlayMode.EndProduct;
                AnalysisOverlayMode impactOverlayMode = AnalysisOverlayMode.EndProduct;
                AnalysisOverlayMode targetOverlayMode = AnalysisOverlayMode.EndProduct;

                List<int> usedEntityIds = null;
                if (entityId == 0 || !setNull)
                {
                    // Target id 0 stands for the passed entity. The target's value type becomes
                    // the lambda's return type and is part of the cache key.
                    Type type = expressionsEntityValue.GetValueType(lhsId==0?entity:_entitiesWithUserExpressionDic[lhsId]);
                    if (type == null)
                        throw new Exception("Type not supported");
                    Delegate del = _delegates.GetValueForKey(new Tuple<Type, string>(type, rhs));
                    // Parameters are collected only when no cached delegate exists, because they
                    // are needed just for compiling.
                    List<ParameterExpression> parameterExpressions = del == null ? new List<ParameterExpression>() : null;

                    usedEntityIds = UsedEntities(rhs);

                    bool allNull = true;
                    List<object> rightSideValues = new List<object>();

                    foreach (int usedEntityId in usedEntityIds)
                    {
                        Type entityType = expressionsEntityValue.GetValueType(usedEntityId==0?entity:_entitiesWithUserExpressionDic[usedEntityId]);
                        if (entityType == null)
                            throw new Exception("Type not supported");
                        if (del == null)
                        {
                            parameterExpressions.Add(System.Linq.Expressions.Expression.Parameter(entityType, $"{ExpressionDomainHelper.EntityCode}{usedEntityId}"));
                        }
                        // A missing value is replaced by a default instance of the parameter type
                        // (0 for double), with Item2 false and EndProduct modes, so the formula
                        // still evaluates.
                        var item = expressionsEntityValue.GetValue(ReplaceId0(usedEntityId, entityId)) ?? new Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>(Activator.CreateInstance(entityType), false, AnalysisOverlayMode.EndProduct, AnalysisOverlayMode.EndProduct, AnalysisOverlayMode.EndProduct, AnalysisOverlayMode.EndProduct);
                        rightSideValues.Add(item.Item1);
                        if (item.Item1 != null)
                            allNull = false;
                        anyNullValues |= item.Item2;

                        leftSideValuesOverlayMode = SetOverlayMode(leftSideValuesOverlayMode, item.Item3);
                        rightSideValuesOverlayMode = SetOverlayMode(rightSideValuesOverlayMode, item.Item4);
                        impactOverlayMode = SetOverlayMode(impactOverlayMode, item.Item5);
                        targetOverlayMode = SetOverlayMode(targetOverlayMode, item.Item6);
                    }

                    if (del == null && !string.IsNullOrWhiteSpace(rhs))
                    {
                        // Parameters are named EntityCode plus id so that identifiers in the text
                        // bind to them. Their order follows UsedEntities(rhs), which matches the
                        // order of rightSideValues passed to DynamicInvoke.
                        del = DynamicExpressionParser.ParseLambda(parameterExpressions.ToArray(), type, rhs).Compile();
                        _delegates.TryAdd(new Tuple<Type, string>(type, rhs), del);
                    }

                    calculationResult = del == null ? null : del.DynamicInvoke(rightSideValues.ToArray());
                    // Infinite or NaN doubles, for example from dividing by 0.0, are stored as
                    // null.
                    if (calculationResult is double doubleValue)
                    {
                        if (double.IsInfinity(doubleValue) || double.IsNaN(doubleValue))
                            calculationResult = null;
                    }
                    // A formula whose used entities all hold null yields null. A formula that uses
                    // no entities keeps its constant result.
                    if (usedEntityIds.Count > 0 & allNull)
                    {
                        calculationResult = null;
                    }
                }

                // The fourth argument tells whether the target itself triggers other formulas.
                expressionsEntityValue.SetValue(lhsId, entityId, calculationResult, GetExpressions(lhsId) != null, anyNullValues,
                    leftSideValuesOverlayMode, rightSideValuesOverlayMode, impactOverlayMode, targetOverlayMode, usedEntityIds ?? new List<int>());
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Merges two modes with the precedence EndProduct &lt; Forced &lt; Overlay &lt; Process,
        /// and the incoming mode replaces the current one only if it ranks higher. For example,
        /// EndProduct then Forced gives Forced, then Overlay gives Overlay, then Forced leaves
        /// Overlay.
        /// </summary>
        private AnalysisOverlayMode SetOverlayMode(AnalysisOverlayMode analysisOverlayMode,
            AnalysisOverlayMode analysisOverlayMode1)
        {
            if (analysisOverlayMode1 == AnalysisOverlayMode.Forced && analysisOverlayMode == AnalysisOverlayMode.EndProduct ||
                (analysisOverlayMode1 ==AnalysisOverlayMode.Overlay && (analysisOverlayMode == AnalysisOverlayMode.EndProduct ||
                                                                   analysisOverlayMode == AnalysisOverlayMode.Forced)) ||
                analysisOverlayMode1 == AnalysisOverlayMode.Process)
            {
                analysisOverlayMode = analysisOverlayMode1;
            }

            return analysisOverlayMode;
        }


        /// <summary>
        /// Evaluates each valid line of the given text against entity, without setNull, and writes
        /// each result. Returns false at the first line whose evaluation throws.
        /// </summary>
        internal bool CheckExpressions(IHasUserExpression entity, IExpressionsEntityValue expressionsEntityValue, string expressions)
        {
            return ProcessExpressions(expressions, (lhsId, rhs) =>
            {
                return CalculateExpression(expressionsEntityValue, entity, lhsId, rhs, false);
            });
        }
    }
}
