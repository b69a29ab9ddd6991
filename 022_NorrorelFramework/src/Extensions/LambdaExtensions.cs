/*
 * Extracts information from lambda expressions and builds or rewrites them. PropertyPath walks a
 * lambda body from its end back toward its root, collecting property names and indexer arguments
 * into a dotted path and optionally evaluating the root to get the owning object.
 * GetExpressionTree walks a Func<TEntity, TResult> body the same way into an ExpressionTree, from
 * which PropertyInfo and MethodInfo read the last entry. The remaining helpers create
 * property-access lambdas from names, swap a lambda's parameter type to and from object through
 * ExpressionReplacer, and read or write properties by lambda or by name through reflection.
 */
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Extensions.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Norrorel.Framework.Extensions
{
    public static class LambdaExtensions
    {
        #region PropertyPath
        /// <summary>
        /// Get full property path from lambda expression
        /// PropertyPath((() => viewModel.Send.ToAddress)) will produce a string containing "Send.ToAddress"
        /// </summary>
        public static string PropertyPath<T>(this Expression<Func<T>> lambda, out object sourceObject)
        {
            // Only this overload asks for the root to be evaluated, so it is the one that compiles
            // a delegate when the root is not a constant.
            Tuple<object, string> pInfo = GetSourceAndPath(lambda.Body, true);
            sourceObject = pInfo.Item1;
            return pInfo.Item2;
        }

        /// <summary>
        /// Get full property path from lambda expression
        /// PropertyPath((() => viewModel.Send.ToAddress)) will produce a string containing "Send.ToAddress"
        /// </summary>
        public static string PropertyPath<T>(this Expression<Func<T>> lambda)
        {
            Tuple<object, string> pInfo = GetSourceAndPath(lambda.Body, false);
            return pInfo.Item2;
        }

        /// <summary>
        /// Get full property path from lambda expression
        /// PropertyPath((viewModel => viewModel.Send.ToAddress)) will produce a string containing "Send.ToAddress"
        /// </summary>
        public static string PropertyPath<T1, T2>(this Expression<Func<T1, T2>> lambda, out T1 sourceObject) where T1 : class
        {
            Tuple<object, string> pInfo = GetSourceAndPath(lambda.Body);
            sourceObject = pInfo.Item1 as T1;
            return pInfo.Item2;
        }

        /// <summary>
        /// Get full property path from lambda expression
        /// PropertyPath((viewModel => viewModel.Send.ToAddress)) will produce a string containing "Send.ToAddress"
        /// </summary>
        public static string PropertyPath<T1, T2>(this Expression<Func<T1, T2>> lambda)
        {
            Tuple<object, string> pInfo = GetSourceAndPath(lambda.Body);
            return pInfo.Item2;
        }
        #endregion PropertyPath

        #region ExpressionTree

        #region PropertyInfo
        public static PropertyInfo PropertyInfo<TEntity>(this Expression<Func<TEntity, object>> lambda) => PropertyInfo<TEntity, object>(lambda);

        public static PropertyInfo PropertyInfo<TEntity, TResult>(this Expression<Func<TEntity, TResult>> lambda)
        {
            ExpressionTree expressionTree = lambda.GetExpressionTree();
            // Members are added with AddFirst while the walk runs from the body inward, so for x
            // => x.A.B the last entry is B; null is returned if that entry is not a property.
            return expressionTree.Last() is ExpressionTreeProperty property ? property.PropertyInfo : null;
        }
        #endregion PropertyInfo

        #region MethodInfo
        public static MethodInfo MethodInfo<TEntity>(this Expression<Func<TEntity, object>> lambda) => MethodInfo<TEntity, object>(lambda);

        /// <summary>
        /// Get the <see cref="System.Reflection.MethodInfo"/> of the last item in the expression tree. This last item should be a method.
        /// </summary>
        /// <typeparam name="TEntity">Typically, the object containing the method info.</typeparam>
        /// <typeparam name="TResult">The return type of the method.</typeparam>
        /// <param name="lambda">The lambda expression.</param>
        /// <returns>The <see cref="System.Reflection.MethodInfo"/> of the last item in the expression tree, if this expression tree does not consist of a method, null.</returns>
        public static MethodInfo MethodInfo<TEntity, TResult>(this Expression<Func<TEntity, TResult>> lambda)
        {
            ExpressionTree expressionTree = lambda.GetExpressionTree();
            // If the lambda ends in a property access instead of a call, the last entry is not an
            // ExpressionTreeMethod and null is returned.
            return expressionTree.Last() is ExpressionTreeMethod method ? method.MethodInfo : null;
        }
        #endregion MethodInfo

        #region GetExpressionTree
        public static ExpressionTree GetExpressionTree<TEntity>(this Expression<Func<TEntity, object>> lambda) => lambda.GetExpressionTree<TEntity, object>();

        public static ExpressionTree GetExpressionTree<TEntity, TResult>(this Expression<Func<TEntity, TResult>> lambda) => TraverseExpressionTreeRecursive(lambda.Body);

        /// <summary>
        /// Get the expression tree by recursively disassembling the lamba expression.
        /// </summary>
        /// <param name="expression">The lambda to disassemble</param>
        private static ExpressionTree TraverseExpressionTreeRecursive(Expression expression, ExpressionTree expressionTree = null, IList<Expression> indexes = null)
        {
            // The top-level call starts a fresh tree and index list; recursive calls pass the
            // shared tree so every level adds to the same one.
            expressionTree = expressionTree ?? new ExpressionTree();
            indexes = indexes ?? new List<Expression>();

            if (expression == null)
                return expressionTree;

            switch (expression.NodeType)
            {
                case ExpressionType.MemberAccess:
                    MemberExpression me = (MemberExpression)expression;
                    // Only property members are accepted: a field access throws
                    // InvalidCastException here. The pending array indexes belong to this
                    // property, and the recursion gets no index list so they are not reused for
                    // outer members.
                    expressionTree.AddFirst((PropertyInfo)me.Member, indexes);
                    _ = TraverseExpressionTreeRecursive(me.Expression, expressionTree);
                    break;
                case ExpressionType.Call:
                    MethodCallExpression mc = (MethodCallExpression)expression;
                    // The method and its argument expressions are recorded, then the walk
                    // continues on the instance; for a static call mc.Object is null and the walk
                    // ends.
                    expressionTree.AddFirst(mc.Method, mc.Arguments, indexes);
                    _ = TraverseExpressionTreeRecursive(mc.Object, expressionTree);
                    break;
                case ExpressionType.Convert:
                    // Casts, such as the boxing to object in Func<TEntity, object>, are skipped
                    // while pending indexes are kept.
                    _ = TraverseExpressionTreeRecursive(((UnaryExpression)expression).Operand, expressionTree, indexes);
                    break;
                case ExpressionType.ArrayIndex: // For array indexes.
                    BinaryExpression be = (BinaryExpression)expression;
                    // Indexes are inserted at the front so they end up in source order: x =>
                    // x.A[1][2] first records 2, then 1, giving [1, 2] for A.
                    indexes.Insert(0, be.Right);
                    _ = TraverseExpressionTreeRecursive(be.Left, expressionTree, indexes);
                    break;
                case ExpressionType.Parameter:
                    // The lambda parameter is the root, so the walk stops here.
                    return expressionTree;
                default:
                    // Anything else, for example a constant or an arithmetic node, is rejected.
                    throw new NotSupportedException($"Expressions of type '{expression.NodeType}' is not supported");
            }

            return expressionTree;
        }
        #endregion GetExpressionTree
        #endregion ExpressionTree

        #region LambdaCreator

        public static Expression<Func<TEntity, object>> CreateLambda<TEntity>(this string propertyName)
        {
            // Builds x => (object)x.Prop for TEntity; an unknown name makes GetProperty return
            // null and Expression.Property then throws.
            ParameterExpression paramEntity = Expression.Parameter(typeof(TEntity));
            return Expression.Lambda<Func<TEntity, object>>(
                Expression.Convert(Expression.Property(paramEntity, typeof(TEntity).GetProperty(propertyName)), typeof(object)), paramEntity);
        }

        public static Expression<Func<object>> CreateLambda(this string property, object parentObj)
        {
            // Builds () => (object)parentObj.Prop with parentObj embedded as a constant;
            // Expression.Property throws ArgumentException if its runtime type has no such
            // property.
            return Expression.Lambda<Func<object>>(Expression.Convert(Expression.Property(
                Expression.Constant(parentObj), property), typeof(object)));
        }
        #endregion LambdaCreator

        #region Help functions
        /// <summary>
        /// If memberexpression, compile it and invoke it to return current value. Else, return memberexpression.
        /// </summary>
        private static object GetExpressionValue(object memberExpression)
        {
            // Compiling and invoking reads a captured variable's current value, for example the
            // loop variable i in Lines[i].
            return memberExpression is MemberExpression
                ? Expression.Lambda<Func<object>>(Expression.Convert((MemberExpression)memberExpression, typeof(object))).Compile().Invoke()
                : memberExpression;
        }


        private static Tuple<object, string> GetSourceAndPath(Expression expr, bool getSourceObject = false)
        {
            List<string> res = new List<string>();

            while (true)
            {
                // A Convert is unwrapped once per pass, which removes the boxing cast around
                // value-type properties.
                if (expr != null && expr.NodeType == ExpressionType.Convert)
                {
                    expr = ((UnaryExpression)expr).Operand;
                }

                // Example: () => vm.Send.ToAddress prepends ToAddress, then Send, and stops at vm,
                // a captured local that is a field access, giving "Send.ToAddress".
                if (expr is MemberExpression memberExpression && memberExpression.Member.MemberType == MemberTypes.Property)
                {
                    res.Insert(0, memberExpression.Member.Name);
                    expr = memberExpression.Expression;
                }
                else if (expr is MethodCallExpression callExpression && callExpression.Method.Name == "get_Item")
                {
                    // Support viewModel => viewModel.Unpacking.Lines[i], i can be any int, and must be extracted via a lambda
                    // If i is a "literal constant", Expression <Func<object>> conversion cannot be avoided...
                    object index = GetExpressionValue(callExpression.Arguments[0]); // if var this will itself be a MemberExpression, if constant it will be the object
                    // If the indexer's target is not a property access, nothing is added for this
                    // step and the loop continues from that target.
                    expr = callExpression.Object;

                    if (expr is MemberExpression callExpressionMember)
                    {
                        if (callExpressionMember.Member.MemberType == MemberTypes.Property)
                        {
                            res.Insert(0, callExpressionMember.Member.Name + "[" + index + "]");
                            expr = callExpressionMember.Expression;
                        }
                    }
                }
                else
                {
                    // Any other node, such as a parameter, a constant or a field access, ends the
                    // path.
                    break;
                }
            }

            object propertyOwner = null;
            // if expr is a ConstantExpression it means we don't need to "compile and invoke"

            if (getSourceObject)
            {
                // A constant root is used directly; any other root is wrapped in a parameterless
                // lambda, compiled and invoked, which costs a compilation on each call.
                if (expr is ConstantExpression constantExpression)
                {
                    propertyOwner = constantExpression.Value;
                }
                else
                {
                    // A null root occurs when the path starts at a static property, and then the
                    // source object cannot be evaluated.
                    var lambda = Expression.Lambda<Func<object>>(expr ?? throw new ArgumentNullException(nameof(expr)));
                    var del = lambda.Compile();
                    propertyOwner = del();
                }
            }

            // Indexed segments keep their brackets, so the result can read like
            // "Unpacking.Lines[2].Qty".
            return new Tuple<object, string>(propertyOwner, string.Join(".", res));
        }

        public static Expression<Func<object, object>> ConvertToObject<TParm, TReturn>(this Expression<Func<TParm, TReturn>> input)
        {
            // Example: (Order o) => o.Total becomes (object p) => (object)((Order)p).Total, so
            // typed lambdas can be stored as Func<object, object>.
            var paramExpression = Expression.Parameter(typeof(object));
            var replace = Expression.Convert(paramExpression, typeof(TParm));
            return Expression.Lambda<Func<object, object>>(Expression.Convert(ReplaceExpression(input.Body, input.Parameters[0], replace), typeof(object)), paramExpression);
        }

        public static Expression<Func<TParm, TReturn>> ConvertBack<TParm, TReturn>(this Expression<Func<object, object>> input)
        {
            // Reverses ConvertToObject: the object parameter is replaced by a cast from TParm and
            // the body is cast to TReturn.
            var paramExpression = Expression.Parameter(typeof(TParm));
            var replace = Expression.Convert(paramExpression, typeof(object));
            return Expression.Lambda<Func<TParm, TReturn>>(Expression.Convert(ReplaceExpression(input.Body, input.Parameters[0], replace), typeof(TReturn)), paramExpression);
        }

        /// <summary>
        /// Rebuilds an expression with every node that is reference-equal to the source replaced by
        /// the destination, which here is the lambda parameter.
        /// </summary>
        public class ExpressionReplacer : System.Linq.Expressions.ExpressionVisitor
        {
            private Expression _source;
            private Expression _dest;

            public ExpressionReplacer(Expression source, Expression dest)
            {
                _source = source;
                _dest = dest;
            }

            public override Expression Visit(Expression node)
            {
                // Returning _dest without visiting it stops the replacement from descending into
                // the new node.
                return (node == _source) ? _dest : base.Visit(node);
            }
        }

        private static Expression ReplaceExpression(Expression body, Expression source, Expression dest)
        {
            var replacer = new ExpressionReplacer(source, dest);
            return replacer.Visit(body);
        }

        public static void SetPropertyValue<T>(this T target, Expression<Func<T, object>> memberLamda, object value)
        {
            var memberSelectorExpression = memberLamda.Body as MemberExpression;
            // Only a body that is directly a property access is handled; any other body, including
            // a value-type property wrapped in a Convert to object, leaves target unchanged.
            if (memberSelectorExpression != null)
            {
                var property = memberSelectorExpression.Member as PropertyInfo;
                if (property != null)
                {
                    property.SetValue(target, value, null);
                }
            }
        }

        public static object GetPropertyValue<T>(this T target, Expression<Func<T, object>> memberLamda)
        {
            // Same rule as the setter: any other body returns null.
            var memberSelectorExpression = memberLamda.Body as MemberExpression;
            if (memberSelectorExpression != null)
            {
                var property = memberSelectorExpression.Member as PropertyInfo;
                if (property != null)
                {
                    return property.GetValue(target, null);
                }
            }
            return null;
        }

        public static object GetPropertyValue<T>(this T target, string propertyName)
        {
            // The property is looked up on the runtime type, so a null target or an unknown name
            // gives null.
            var property = target?.GetType().GetProperty(propertyName);
            return property?.GetValue(target);
        }

        public static void SetPropertyValue<T, TValue>(this T target, string propertyName, TValue value)
        {
            // A null target or unknown name does nothing; a value of the wrong type makes SetValue
            // throw.
            var property = target?.GetType().GetProperty(propertyName);
            property?.SetValue(target, value);
        }
        #endregion Help functions
    }
}
