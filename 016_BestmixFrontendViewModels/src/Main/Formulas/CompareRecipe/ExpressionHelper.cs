using System;
using System.Linq.Expressions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

/// <summary>
/// Gives the name of the property a lambda such as () => GridContext reads, for property change
/// notifications of the compare tabs.
/// </summary>
public static class ExpressionHelper
{
    public static string PropertyNameOf<T>(Expression<Func<T>> propertyExpression) => propertyExpression.PropertyPath();
}
