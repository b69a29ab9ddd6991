/*
 * Sorting helpers that choose the sort key at run time, either by property name or by a selector
 * guarded by a predicate. They cover both in-memory sequences and IQueryable. In-memory versions
 * read the key by reflection for each element. Queryable versions build an expression tree that
 * calls Queryable's ordering methods, so the provider can translate it. The ThenBy variants act
 * only on a source that is already an IOrderedEnumerable; any other source comes back unsorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Bestmix.Domain.Helpers
{
	public static class LinqExtentions
	{
		/// <summary>
		/// A null name returns the source unsorted. An unknown name gives a null PropertyInfo,
		/// whose NullReferenceException appears only when the result is enumerated.
		/// </summary>
		public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> source, string sortPropertyName, bool isSortingAscending) where T : class
		{
			if (sortPropertyName == null)
			{
				return source;
			}
			// The property is looked up once on T, so properties declared only on derived types
			// are not found. Keys are compared as objects, which requires them to be IComparable.
			PropertyInfo sortprop = typeof(T).GetProperty(sortPropertyName);
			if (!isSortingAscending)
			{
				return source.OrderByDescending((T x) => sortprop.GetValue(x));
			}
			return source.OrderBy((T x) => sortprop.GetValue(x));
		}

		public static IEnumerable<T> ThenBy<T>(this IEnumerable<T> source, string sortPropertyName, bool isSortingAscending) where T : class
		{
			// A secondary sort needs a primary ordering to extend, so an unordered source is
			// returned as it is.
			if (!(source is IOrderedEnumerable<T> source2))
			{
				return source;
			}
			if (sortPropertyName == null)
			{
				return source;
			}
			PropertyInfo sortprop = typeof(T).GetProperty(sortPropertyName);
			if (!isSortingAscending)
			{
				return source2.ThenByDescending((T x) => sortprop.GetValue(x));
			}
			return source2.ThenBy((T x) => sortprop.GetValue(x));
		}

		public static IEnumerable<object> OrderBy(this IEnumerable<object> source, string sortPropertyName, bool isSortingAscending)
		{
			if (!isSortingAscending)
			{
				// The property is looked up on each element's runtime type, so mixed types sort
				// together if each has the property. A null element throws.
				return source.OrderByDescending((object x) => x.GetType().GetProperty(sortPropertyName).GetValue(x));
			}
			return source.OrderBy((object x) => x.GetType().GetProperty(sortPropertyName).GetValue(x));
		}

		public static IEnumerable<object> ThenBy(this IEnumerable<object> source, string sortPropertyName, bool isSortingAscending)
		{
			if (!(source is IOrderedEnumerable<object> source2))
			{
				return source;
			}
			if (!isSortingAscending)
			{
				return source2.ThenByDescending((object x) => x.GetType().GetProperty(sortPropertyName).GetValue(x));
			}
			return source2.ThenBy((object x) => x.GetType().GetProperty(sortPropertyName).GetValue(x));
		}

		public static IEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, bool isSortingAscending, Func<bool> executeSort) where T : class
		{
			// The predicate is evaluated immediately at the call, not when the result is
			// enumerated.
			if (!executeSort())
			{
				return source;
			}
			if (!isSortingAscending)
			{
				return source.OrderByDescending(keySelector);
			}
			return source.OrderBy(keySelector);
		}

		public static IEnumerable<T> ThenBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, bool isSortingAscending, Func<bool> executeSort) where T : class
		{
			if (!executeSort())
			{
				return source;
			}
			if (!(source is IOrderedEnumerable<T> source2))
			{
				return source;
			}
			if (!isSortingAscending)
			{
				return source2.ThenByDescending(keySelector);
			}
			return source2.ThenBy(keySelector);
		}

		public static IEnumerable<T> ConcatMultiple<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, bool isSortingAscending, params IEnumerable<T>[] toConcat) where T : class
		{
			// All extra sequences are appended after the source. When a selector is given, the
			// whole combined sequence is sorted, and because OrderBy is stable, equal keys keep
			// source-first order.
			IEnumerable<T> enumerable = toConcat.SelectMany((IEnumerable<T> x) => x);
			if (keySelector == null)
			{
				return source.Concat(enumerable);
			}
			if (!isSortingAscending)
			{
				return source.Concat(enumerable).OrderByDescending(keySelector);
			}
			return source.Concat(enumerable).OrderBy(keySelector);
		}

		public static IQueryable<T> OrderBy<T>(this IQueryable<T> query, string orderFieldName, bool isAscending)
		{
			return ApplyOrdering(query, orderFieldName, isAscending, "OrderBy");
		}

		public static IQueryable<T> ThenBy<T>(this IQueryable<T> query, string orderFieldName, bool isAscending)
		{
			return ApplyOrdering(query, orderFieldName, isAscending, "ThenBy");
		}

		/// <summary>
		/// For "Name" with isAscending false and "OrderBy", this builds query.OrderByDescending(x
		/// =&gt; x.Name). Only failures while the expression is built are caught, such as an
		/// unknown name leaving property null, and they return the query unsorted.
		/// </summary>
		private static IQueryable<T> ApplyOrdering<T>(IQueryable<T> query, string orderFieldName, bool isAscending, string orderMethodName)
		{
			try
			{
				if (!isAscending)
				{
					// Appending the suffix gives "OrderByDescending" or "ThenByDescending", which
					// match Queryable's method names.
					orderMethodName += "Descending";
				}
				Type typeFromHandle = typeof(T);
				ParameterExpression parameterExpression = Expression.Parameter(typeFromHandle);
				PropertyInfo property = typeFromHandle.GetProperty(orderFieldName);
				// The lambda is quoted because Queryable's ordering methods take
				// Expression<Func<T, TKey>> arguments. The two type arguments fill T and TKey.
				return query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), orderMethodName, new Type[2] { typeFromHandle, property.PropertyType }, query.Expression, Expression.Quote(Expression.Lambda(Expression.Property(parameterExpression, property), parameterExpression))));
			}
			catch (Exception)
			{
				return query;
			}
		}
	}
}
