/*
 * Combines boolean lambda expressions into one. Start from True for And chains or from False for
 * Or chains, so the seed never changes the result.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Zalrador.Core.Data.Models
{
    /// <summary>
    /// Builds filter predicates by combining expressions; the stock queries run them in memory.
    /// </summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return item => true;
        }

        public static Expression<Func<T, bool>> False<T>()
        {
            return item => false;
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            // The right lambda is invoked with the left lambda's parameter, so both halves test
            // the same item. For example, True<Vehicle>().And(v => v.Km < 1000) gives item => true
            // && Invoke(v => v.Km < 1000, item).
            var invoked = Expression.Invoke(right, left.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, invoked), left.Parameters);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var invoked = Expression.Invoke(right, left.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, invoked), left.Parameters);
        }
    }
}
