/*
 * Turns LINQ queries over the API's lists into fetches. The provider's root query is a constant
 * holding itself, and operators applied to it build a tree through CreateQuery. Enumerating that
 * tree calls Execute, which replaces a Where applied straight to the root, or else the bare root,
 * with a constant holding the fetched items. It then compiles and runs the rewritten tree, so
 * later operators run in memory, and each enumeration fetches again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace LINQToStackOverflow
{
    /// <summary>
    /// A query over one API list. The Where on it, == comparisons joined by &&, becomes the
    /// request: its conditions, by member name, go to the fetch, and what follows the Where runs
    /// over the items that come back.
    /// </summary>
    internal class ApiQuery<T> : IOrderedQueryable<T>
    {
        private readonly IQueryProvider _provider;
        private readonly Expression _expression;

        public ApiQuery(IQueryProvider provider, Expression expression)
        {
            _provider = provider;
            // With no expression the query is the root: a constant holding this instance, which
            // IsRoot later recognises by reference.
            _expression = expression ?? Expression.Constant(this);
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return _expression; }
        }

        public IQueryProvider Provider
        {
            get { return _provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _provider.Execute<IEnumerable<T>>(_expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class ApiQueryProvider<T> : ExpressionVisitor, IQueryProvider
    {
        private readonly Func<IDictionary<string, object>, IEnumerable<T>> _fetch;

        public ApiQueryProvider(Func<IDictionary<string, object>, IEnumerable<T>> fetch)
        {
            _fetch = fetch;
            // The root is made once per provider; only a constant holding this exact instance is
            // replaced by a fetch.
            Root = new ApiQuery<T>(this, null);
        }

        public IQueryable<T> Root { get; private set; }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new ApiQuery<TElement>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            throw new NotSupportedException();
        }

        public TResult Execute<TResult>(Expression expression)
        {
            Expression visited = Visit(expression);
            // The visited tree now starts from an in-memory IQueryable, so compiling and calling
            // it runs the remaining operators, such as Select or OrderBy, over the fetched items.
            return Expression.Lambda<Func<TResult>>(Expression.Convert(visited, typeof(TResult))).Compile()();
        }

        public object Execute(Expression expression)
        {
            throw new NotSupportedException();
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Only a Where applied directly to the root becomes the request. For
            // root.OrderBy(...).Where(...) the root is fetched with no conditions and the Where
            // runs in memory, as does a second Where after the first.
            if (node.Method.DeclaringType == typeof(Queryable) && node.Method.Name == "Where" && IsRoot(node.Arguments[0]))
            {
                LambdaExpression predicate = (LambdaExpression)((UnaryExpression)node.Arguments[1]).Operand;
                Dictionary<string, object> conditions = new Dictionary<string, object>();
                ReadConditions(predicate.Body, conditions);
                return Fetch(conditions);
            }
            return base.VisitMethodCall(node);
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            return IsRoot(node) ? Fetch(new Dictionary<string, object>()) : node;
        }

        private bool IsRoot(Expression expression)
        {
            return expression is ConstantExpression && ((ConstantExpression)expression).Value == Root;
        }

        private Expression Fetch(IDictionary<string, object> conditions)
        {
            // ToList runs the fetch once, during the visit; AsQueryable lets the operators after
            // it run in memory.
            return Expression.Constant(_fetch(conditions).ToList().AsQueryable(), typeof(IQueryable<T>));
        }

        private static void ReadConditions(Expression expression, IDictionary<string, object> conditions)
        {
            BinaryExpression binary = expression as BinaryExpression;
            // && is split on both sides, so q.A == 1 && (q.B == 2 && q.C == 3) gives three
            // conditions; ||, != or a bare bool member such as q => q.Favorite throws.
            if (binary != null && binary.NodeType == ExpressionType.AndAlso)
            {
                ReadConditions(binary.Left, conditions);
                ReadConditions(binary.Right, conditions);
                return;
            }
            if (binary == null || binary.NodeType != ExpressionType.Equal)
                throw new NotSupportedException("Only == comparisons joined by && can be sent to the API: " + expression);

            Expression left = binary.Left;
            // An enum member is compared as its number.
            while (left.NodeType == ExpressionType.Convert)
                left = ((UnaryExpression)left).Operand;
            // The member must stand on the left; a constant on the left fails this cast.
            PropertyInfo property = (PropertyInfo)((MemberExpression)left).Member;
            // The right side is evaluated here, so it may use locals but not the lambda's
            // parameter.
            object value = Expression.Lambda(binary.Right).Compile().DynamicInvoke();
            // A repeated property keeps its last value; for SortBy the unwrapped number becomes
            // the enum again.
            conditions[property.Name] = property.PropertyType.IsEnum ? Enum.ToObject(property.PropertyType, value) : value;
        }
    }
}
