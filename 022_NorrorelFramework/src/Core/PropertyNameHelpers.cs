// The property-name helpers the domain's change notifications call (NotifyOfPropertyChange(X.GetPropertyName(() => P))).
using System;
using System.Linq.Expressions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Core
{
    public static class NorrorelProperty
    {
        /// <summary>
        /// The name of the property the lambda reads (() => Recipe gives "Recipe").
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property) => property.PropertyPath();
    }
}

namespace Norrorel.Framework
{
    public static class CoreExtensions
    {
        /// <summary>
        /// The name of the property the lambda reads (() => this.Library gives "Library").
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property) => property.PropertyPath();
    }
}
