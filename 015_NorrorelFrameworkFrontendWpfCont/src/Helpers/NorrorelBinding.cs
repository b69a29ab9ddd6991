using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Expression = System.Linq.Expressions.Expression;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    /// <summary>
    /// Binding made either from a path, like a plain Binding, or from a lambda (see
    /// NorrorelBinding&lt;T&gt;).
    /// </summary>
    public class NorrorelBinding : Binding
    {
        public NorrorelBinding()
        {
        }

        public NorrorelBinding(string path) : base(path)
        {
        }
    }

    /// <summary>
    /// Binding built from a lambda such as <c>() => item.Token.TokenTranslatedValue</c>: the object
    /// the member chain starts from becomes the Source and the member names the Path, so changes
    /// along the chain are followed. A captured local or a static member starts the chain with its
    /// current value. A lambda with no member chain (e.g. <c>() => true</c>) binds to its value.
    /// </summary>
    public class NorrorelBinding<T> : NorrorelBinding
    {
        public NorrorelBinding(Expression<Func<T>> pathLambda)
        {
            var names = new Stack<string>();
            Expression node = pathLambda.Body;
            object? source;

            if (node is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } convert)
            {
                node = convert.Operand;
            }

            while (true)
            {
                if (node is MemberExpression member)
                {
                    if (member.Expression == null || member.Expression is ConstantExpression { Value: not null } constant && IsClosure(constant.Value))
                    {
                        source = Evaluate(member);
                        break;
                    }

                    names.Push(member.Member.Name);
                    node = member.Expression;
                    continue;
                }

                source = node is ConstantExpression constantNode ? constantNode.Value : Evaluate(node);
                break;
            }

            if (names.Count == 0)
            {
                Source = new ValueHolder(source);
                Path = new PropertyPath(nameof(ValueHolder.Value));
                return;
            }

            Source = source;
            Path = new PropertyPath(string.Join(".", names));
        }

        private static bool IsClosure(object value)
        {
            return value.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        private static object? Evaluate(Expression expression)
        {
            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }

        /// <summary>
        /// Source for lambdas without a member chain, so that every binding mode has a path.
        /// </summary>
        private sealed class ValueHolder
        {
            public ValueHolder(object? value)
            {
                Value = value;
            }

            public object? Value { get; set; }
        }
    }
}
