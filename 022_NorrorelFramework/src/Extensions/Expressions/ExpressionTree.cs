/*
 * Models a chain of member accesses as a linked list of property and method steps. The AddFirst
 * overloads put each new step at the front, so the last member added becomes the head of the list.
 * Each step can report the type it produces once its indexes have been applied.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Norrorel.Framework.Extensions.Expressions
{
    public class ExpressionTree : LinkedList<IExpressionTreeMember>
    {
        public void AddFirst(PropertyInfo propertyInfo, ICollection<Expression> indexes)
        {
            this.AddFirst(new ExpressionTreeProperty(propertyInfo, indexes));
        }

        public void AddFirst(MethodInfo methodInfo, IEnumerable<object> arguments, ICollection<Expression> indexes)
        {
            this.AddFirst(new ExpressionTreeMethod(methodInfo, arguments, indexes));
        }
    }


    public class ExpressionTreeMethod : IExpressionTreeMember
    {
        public MemberType MemberType => MemberType.Method;

        public MethodInfo MethodInfo { get; }
        public IEnumerable<object> Arguments { get; }
        public IEnumerable<object> Indexes{get;}

        public ExpressionTreeMethod(MethodInfo methodInfo, IEnumerable<object> arguments, IEnumerable<object> indexes)
        {
            this.MethodInfo = methodInfo;
            this.Arguments = arguments;
            this.Indexes = indexes;
        }

        public Type GetReturnType()
        {
            var retType = MethodInfo.ReturnType;
            // Each index removes one array level through GetElementType, so a return type of
            // int[][] with one index gives int[]. Only the number of indexes matters, not their
            // values, and a non-array type gives null.
            foreach (var i in Indexes)
                retType = retType.GetElementType();

            return retType;
        }
    }



    public class ExpressionTreeProperty : IExpressionTreeMember
    {
        public MemberType MemberType => MemberType.Property;

        public PropertyInfo PropertyInfo { get; }
        public IEnumerable<object> Indexes { get; }

        public ExpressionTreeProperty(PropertyInfo propertyInfo, IEnumerable<object> indexes)
        {
            this.PropertyInfo = propertyInfo;
            Indexes = indexes;
        }

        public Type GetReturnType()
        {
            var retType = PropertyInfo.PropertyType;
            // Works the same way as the method step: it starts from PropertyType and removes one
            // element level for each index.
            foreach (var i in Indexes)
                retType = retType.GetElementType();

            return retType;
        }
    }


}
