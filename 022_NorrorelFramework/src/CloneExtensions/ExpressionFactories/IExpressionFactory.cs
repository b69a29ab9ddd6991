/*
 * Per type T, exposes shallow and deep clone expression trees along with three boolean flags
 * describing the clone.
 */
using System.Linq.Expressions;

namespace CloneExtensions.ExpressionFactories;

internal interface IExpressionFactory<T>
{
    bool IsDeepCloneDifferentThanShallow { get; }

    bool AddNullCheck { get; }

    bool VerifyIfAlreadyClonedByReference { get; }

    Expression GetShallowCloneExpression();

    Expression GetDeepCloneExpression();
}
