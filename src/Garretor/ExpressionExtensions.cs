/*
 * Combines two predicate expressions into one that requires both, reusing the left lambda's
 * parameter.
 */
using System;
using System.Linq.Expressions;

namespace Garretor
{
    /// <summary>
    /// 表达式扩展方法
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// 两个条件同时成立
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            // The right lambda is applied through an Invoke node on the left parameter instead of
            // being inlined. For example, x => x.State != 9 combined with y => y.Id == 5 gives x
            // => x.State != 9 && Invoke(y => y.Id == 5, x), which evaluates correctly when
            // compiled.
            var body = Expression.AndAlso(left.Body, Expression.Invoke(right, left.Parameters));
            return Expression.Lambda<Func<T, bool>>(body, left.Parameters);
        }
    }
}
