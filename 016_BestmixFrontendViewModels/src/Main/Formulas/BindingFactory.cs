using System;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    /// <summary>
    /// Builds the typed binding expressions that grid decorators take as their other bound fields,
    /// so a list of them can be written with the row type named once per entry.
    /// </summary>
    public static class BindingFactory
    {
        public static Expression<Func<TRow, object>> Create<TRow>(Expression<Func<TRow, object>> binding)
        {
            return binding;
        }
    }
}
