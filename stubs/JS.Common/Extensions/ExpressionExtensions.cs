// Stand-in for the maker's ExpressionExtensions (JS.Common, in System.Linq.Expressions where its callers look for it): the name of the property an expression reads.
using System;
using System.Linq.Expressions;

namespace System.Linq.Expressions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// For () => x.Name gives "Name"; a boxing conversion around the member is looked through.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            if (expression == null) throw new ArgumentNullException(nameof(expression));
            Expression body = expression.Body;
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression does not read a property.", nameof(expression));
        }
    }
}
