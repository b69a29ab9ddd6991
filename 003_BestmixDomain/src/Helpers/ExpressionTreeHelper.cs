using System;
using System.Linq.Expressions;

namespace Bestmix.Domain.Helpers
{
    public class ExpressionTreeHelper
    {
        /// <summary>
        /// Creates a strongly-typed, compiled expression tree for getting an object property
        /// </summary>
        /// <typeparam name="TObject">The type object that owns the property</typeparam>
        /// <typeparam name="TProperty">The type of the property</typeparam>
        /// <param name="propertyName">The name of the property. Has to be a method without parameters</param>
        /// <returns>A class that quickly calls a simple getProperty(obj){ return obj.Property; }</returns>
        public static Func<TObject, TProperty> CreatePropGetter<TObject, TProperty>(string propertyName)
        {
            // Compiling is costly, so the returned delegate is meant to be cached and reused, not
            // rebuilt per call.
            var target = Expression.Parameter(typeof(TObject), "value");
            // Throws ArgumentException at build time if TObject has no property or field of this
            // name.
            Expression exBody = Expression.Property(target, propertyName);
            // Lambda creation fails at build time unless the property type matches TProperty
            // exactly, with no implicit conversion.
            var lambda = Expression.Lambda<Func<TObject, TProperty>>(exBody, target);
            var getter = lambda.Compile();
            return getter;
        }
        /// <summary>
        /// Creates a strongly-typed, compiled expression tree for getting an object property
        /// </summary>
        /// <typeparam name="TObject">The type object that owns the property</typeparam>
        /// <typeparam name="TProperty">The type of the property</typeparam>
        /// <param name="propertyName">The name of the property. Has to be a method without parameters</param>
        /// <param name="cast">Allows you to cast from a base class into one of the inherited classes.</param>
        /// <returns>A class that quickly calls a simple getProperty(obj){ return ((inherited)obj).Property; }</returns>
        public static Func<TObject, TProperty> CreatePropGetter<TObject, TProperty>(string propertyName, Type cast)
        {
            var target = Expression.Parameter(typeof(TObject), "value");
            // TypeAs yields null when the object is not of the cast type, so the property access
            // then throws NullReferenceException at call time instead of an InvalidCastException.
            Expression exBody = Expression.Property(Expression.TypeAs(target, cast), propertyName);
            var lambda = Expression.Lambda<Func<TObject, TProperty>>(exBody, target);
            var getter = lambda.Compile();
            return getter;
        }

        /// <summary>
        /// Creates a strongly-typed, compiled expression tree for getting an object property
        /// </summary>
        /// <typeparam name="TObject">The type object that owns the property</typeparam>
        /// <typeparam name="TProperty">The type of the property</typeparam>
        /// <param name="propertyName">The name of the property. Has to be a method with one parameter</param>
        /// <returns></returns>
        public static Action<TObject, TProperty> CreatePropSetter<TObject, TProperty>(string propertyName)
        {
            var targetObj = Expression.Parameter(typeof(TObject));
            // The property name is only the parameter's debug name and does not affect behaviour.
            var targetValue = Expression.Parameter(typeof(TProperty), propertyName);

            // Assign requires a writable property whose type matches TProperty; a read-only
            // property throws when the tree is built.
            var lambda =
                Expression.Lambda<Action<TObject, TProperty>>(Expression.Assign(
                    Expression.Property(targetObj, propertyName), targetValue), targetObj, targetValue);

            return lambda.Compile();
        }
        public static Action<TObject, TProperty> CreatePropSetter<TObject, TProperty>(string propertyName, Type cast)
        {
            var targetObj = Expression.Parameter(typeof(TObject));
            var targetValue = Expression.Parameter(typeof(TProperty), propertyName);

            // A null result from TypeAs for an object of another type makes the compiled setter
            // throw NullReferenceException.
            UnaryExpression targetParent = Expression.TypeAs(targetObj, cast);

            var lambda =
                Expression.Lambda<Action<TObject, TProperty>>(Expression.Assign(
                    Expression.Property(targetParent, propertyName), targetValue), targetObj, targetValue);

            return lambda.Compile();
        }

        /// <summary>
        /// Creates a strongly-typed, compiled expression tree for getting an objects parameterless constructor
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="type"></param>
        /// <returns>A class that quickly calls a new obj(){}</returns>
        public static Func<T> CreateParameterlessConstructor<T>(Type type) where T : class
        {
            // Throws when type has no public parameterless constructor, for example when it is
            // abstract.
            NewExpression newExpression = Expression.New(type);
            // T must be assignable from type, or building the lambda throws ArgumentException.
            var lambda = Expression.Lambda<Func<T>>(newExpression);
            return lambda.Compile();
        }

    }
}
