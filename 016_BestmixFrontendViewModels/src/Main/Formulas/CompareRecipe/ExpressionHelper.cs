using System;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Gives the name of the property a lambda such as () => GridContext reads, for property change
/// notifications of the compare tabs.
/// </summary>
public static class ExpressionHelper
{
    public static string PropertyNameOf<T>(Expression<Func<T>> propertyExpression)
    {
        // A value type property is wrapped in a Convert node when T is object.
        var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
        return ((MemberExpression)body).Member.Name;
    }
}
