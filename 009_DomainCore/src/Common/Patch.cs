/*
 * Builds an ordered list of patch operations for a model type from strongly typed lambda
 * expressions, then runs them on an object. Each public builder turns its lambda into a dot-joined
 * path string through GetPath and GetPathSegments, sometimes with a list position appended. It
 * then appends a PatchOperation and returns the same patch for chaining. ApplyTo walks the list in
 * insertion order and hands each operation to one Patcher, which resolves the path on the target.
 * Only AddOperation checks the recorded path set, so it alone ignores a second operation for a
 * path already recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Domain.Core.PropertySystem;
using System.Globalization;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.Common
{
    internal class Patch<TModel>  : IPatch<TModel> where TModel : class

    {
        public IReadOnlyList<PatchOperation> Operations => _operations;

        public Guid ObjectId { get; set; }

        /// <summary>
        /// Holds operations in the order they were added; ApplyTo replays them in that order, so
        /// later operations see the effects of earlier ones.
        /// </summary>
        private readonly List<PatchOperation> _operations;

        /// <summary>
        /// Paths recorded by AddOperation, compared ordinally, so paths differing only in case
        /// count as different. RemoveOperation, RemoveOperationAt and ClearOperations keep it in
        /// step with the list.
        /// </summary>
        private readonly HashSet<string> _paths = new HashSet<string>(StringComparer.Ordinal);

        public Patch(Guid objectId)
        {
            ObjectId = objectId;
            _operations = new List<PatchOperation>();
        }

        /// <inheritdoc />
        public void AddOperation(PatchOperation patchOperation)
        {
            if (patchOperation == null)
                throw ArgumentNull(nameof(patchOperation));
           
            // HashSet.Add returns false when the path is already present, so the incoming
            // operation is ignored rather than replacing the earlier one.
            if (_paths.Add(patchOperation.Path))
                _operations.Add(patchOperation);
        }

        /// <inheritdoc />
        public void RemoveOperation(PatchOperation patchOperation)
        {
            if (patchOperation == null)
                throw ArgumentNull(nameof(patchOperation));
           
            // Both the operation and its path are dropped, so the same path can be added again
            // through AddOperation afterwards.
            _operations.Remove(patchOperation);
            _paths.Remove(patchOperation.Path);
        }

        /// <inheritdoc />
        public void RemoveOperationAt(int index)
        {
            // An index equal to Count is rejected as well as negative ones.
            if (index < 0 || index >= _operations.Count)
                throw ArgumentOutOfRange(nameof(index));
            
            // The operation is read before RemoveAt so its path can still be dropped from the set
            // afterwards.
            var operation = _operations[index];
            _operations.RemoveAt(index);
            _paths.Remove(operation.Path);
        }

        /// <inheritdoc />
        public void ClearOperations()
        {
            _operations.Clear();
            _paths.Clear();
        }

        /// <inheritdoc />
        public IPatch<TModel> Add<TProp>(Expression<Func<TModel, TProp>> path, TProp value)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));

            // For x => x.Name this yields "Name"; for x => x.Child.Name it yields "Child.Name".
            var convertedPath = GetPath(path);
            return Add(convertedPath, value);
        }

        /// <inheritdoc />
        public IPatch<TModel> Add<TProp>(Expression<Func<TModel, IList<TProp>>> path, TProp value, int index)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));

            // The index is formatted with the invariant culture, so x => x.Items with index 3
            // becomes "Items.3" whatever the thread culture.
            var convertedPath = GetPath(path, index.ToString(NumberFormatInfo.InvariantInfo));
            return Add(convertedPath, value);
        }

        /// <inheritdoc />
        public IPatch<TModel> Add<TProp>(Expression<Func<TModel, IList<TProp>>> path, TProp value)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));
            
            // Appends "-" as the last segment, giving "Items.-" for x => x.Items; the patcher
            // reached by that path decides what the marker means.
            var convertedPath = GetPath(path, "-");
            return Add(convertedPath, value);
        }

        /// <summary>
        /// Shared tail of the three public Add overloads; it appends without consulting the path
        /// set used by AddOperation.
        /// </summary>
        private IPatch<TModel> Add<TProp>(string path, TProp value)
        {
            _operations.Add(PatchOperation.CreateAdd(path, value));

            return this;
        }

        /// <inheritdoc />
        public IPatch<TModel> Remove<TProp>(Expression<Func<TModel, TProp>> path)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));
            
            var convertedPath = GetPath(path);
            _operations.Add(PatchOperation.CreateRemove(convertedPath));
            return this;
        }

        /// <inheritdoc />
        public IPatch<TModel> Remove<TProp>(Expression<Func<TModel, IList<TProp>>> path, int index)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));
            
            var convertedPath = GetPath(path, index.ToString(NumberFormatInfo.InvariantInfo));
            _operations.Add(PatchOperation.CreateRemove(convertedPath));

            return this;
        }

        /// <inheritdoc />
        public IPatch<TModel> Remove<TProp>(Expression<Func<TModel, IList<TProp>>> path, int index, int count)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));
            
            // Encodes a range as index, dash and count in one segment, e.g. index 2 and count 3 on
            // x => x.Items gives "Items.2-3".
            var convertedPath = GetPath(path, index + "-" + count);
            _operations.Add(PatchOperation.CreateRemove(convertedPath));

            return this;
        }

        /// <inheritdoc />
        public IPatch<TModel> Replace<TProp>(Expression<Func<TModel, TProp>> path, TProp value)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));
           
            var convertedPath = GetPath(path);
            return Replace(convertedPath, value);
        }

        /// <inheritdoc />
        public IPatch<TModel> Replace<TProp>(Expression<Func<TModel, IList<TProp>>> path, TProp value, int index)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));

            var convertedPath = GetPath(path, index.ToString(NumberFormatInfo.InvariantInfo));
            return Replace(convertedPath, value);
        }

        /// <inheritdoc />
        public IPatch<TModel> Replace<TProp>(Expression<Func<TModel, IList<TProp>>> path, TProp value)
        {
            if (path == null)
                throw ArgumentNull(nameof(path));

            var convertedPath = GetPath(path, "-");
            return Replace(convertedPath, value);
        }

        /// <summary>
        /// Shared tail of the Replace overloads, appending a replace operation for the already
        /// built path.
        /// </summary>
        private IPatch<TModel> Replace<TProp>(string path, TProp value)
        {
            _operations.Add(PatchOperation.CreateReplace(path, value));

            return this;
        }

        /// <inheritdoc />
        public IPatch<TModel> Move<TProp>(Expression<Func<TModel, IList<TProp>>> from, int indexFrom, int indexTo)
        {
            if (from == null)
                throw ArgumentNull(nameof(from));

            // Both paths come from the same list expression and differ only in the final position
            // segment, e.g. indexFrom 0 and indexTo 2 on x => x.Items give "Items.0" and
            // "Items.2".
            var targetPath = GetPath(from, indexTo.ToString(NumberFormatInfo.InvariantInfo));
            var fromPath = GetPath(from, indexFrom.ToString(NumberFormatInfo.InvariantInfo));

            _operations.Add(PatchOperation.CreateMove(fromPath, targetPath));

            return this;
        }
       
        /// <inheritdoc />
        public IPatch<TModel> Clone()
        {
            // Operations are copied straight into the list, so the clone keeps every operation,
            // including several for the same path, along with the recorded paths.
            var patch = new Patch<TModel>(ObjectId);

            foreach (var operation in _operations)
                patch._operations.Add(operation.Clone());
            patch._paths.UnionWith(_paths);

            return patch;
        }

        /// <inheritdoc />
        public void ApplyTo(object target)
        {
            if (target == null)
                throw ArgumentNull(nameof(target));
            
            // One Patcher serves every operation of this call; it holds no instance state between
            // operations.
            var patcher = new Patcher();
            foreach (var operation in Operations)
            {
                try
                {
                    // Operations that succeeded before a failing one stay applied on the target;
                    // nothing is rolled back.
                    ApplyImpl(target, patcher, operation);
                }
                catch (Exception ex)
                {
                    // Any exception is wrapped together with the target and the failing operation,
                    // keeping the original message and the original exception as inner.
                    throw new PatchException(target, operation, ex.Message, ex);
                }
            }
        }

        private static void ApplyImpl(object target, Patcher patcher, PatchOperation operation)
        {
            // Dispatches on the operation type; any other value falls to the default arm and
            // leaves the target unchanged.
            switch (operation.OperationType)
            {
                case PatchOperationType.Add:
                    patcher.Add(operation, target);
                    break;
                case PatchOperationType.Remove:
                    patcher.Remove(operation, target);
                    break;
                case PatchOperationType.Replace:
                    patcher.Replace(operation, target);
                    break;
                case PatchOperationType.Move:
                    patcher.Move(operation, target);
                    break;
                default: break;
            }
        }

        private static string GetPath<TProp>(Expression<Func<TModel, TProp>> expr, string position = null)
        {
            // Segments come out root first, because each recursive case adds its parent's segments
            // before its own.
            var pathSegments = GetPathSegments(expr.Body);
            // Joins with the first PathSeparator entry, the dot, so ["Items","2","Name"] becomes
            // "Items.2.Name".
            var path = string.Join(Patcher.PathSeparator[0], pathSegments);

            // A null position adds nothing, so plain property paths carry no trailing segment.
            if (position != null)
                path = path + Patcher.PathSeparator[0] + position;

            return path;
        }

        /// <summary>
        /// Walks the expression tree recursively from the lambda body down to its parameter.
        /// Example: x =&gt; x.Items[2].Name is a MemberAccess Name over an indexer Call over a
        /// MemberAccess Items over the parameter, giving ["Items","2","Name"].
        /// </summary>
        private static IEnumerable<string> GetPathSegments(Expression expression)
        {
            var list = new List<string>();

            switch (expression.NodeType)
            {
                // Array element access such as x => x.Values[i], with the array on the left and
                // the index on the right.
                case ExpressionType.ArrayIndex:
                    var expr1 = (BinaryExpression)expression;
                    list.AddRange(GetPathSegments(expr1.Left));
                    // The index expression is evaluated, so constants and captured variables both
                    // give their current value.
                    list.Add(EvaluateExpression(expr1.Right));
                    break;
                case ExpressionType.Call:
                    var expr2 = (MethodCallExpression)expression;
                    // Only instance calls such as an indexer getter are accepted; static calls,
                    // extension methods included, have no Object and are rejected.
                    if (expr2.Object == null)
                        throw ArgumentInvalid(nameof(expression), "Unsupported Expression.");

                    list.AddRange(GetPathSegments(expr2.Object));
                    // Only the first argument becomes a segment, so an indexer with several
                    // arguments keeps just its first index.
                    list.Add(EvaluateExpression(expr2.Arguments[0]));
                    break;
                case ExpressionType.Convert:
                    // Conversions such as boxing to object are transparent; only the operand
                    // contributes segments.
                    list.AddRange(GetPathSegments(((UnaryExpression)expression).Operand));
                    break;
                case ExpressionType.MemberAccess:
                    var expr3 = (MemberExpression)expression;
                    list.AddRange(GetPathSegments(expr3.Expression));
                    list.Add(expr3.Member.Name);
                    break;
                // The lambda parameter ends the recursion and adds no segment, so paths start at
                // the first member below the model.
                case ExpressionType.Parameter:
                    break;
                default:
                    // Any other node, such as a constant or arithmetic, stops path building with
                    // an invalid-argument error.
                    throw ArgumentInvalid(nameof(expression), PatchErrorMessages.ExpressionNotSupported);
            }

            return list;
        }

        /// <summary>
        /// Computes a sub-expression's current value and returns its invariant string form.
        /// </summary>
        private static string EvaluateExpression(Expression expression)
        {
            // Boxing to object lets one Func<object, object> signature serve every value type.
            var body = Expression.Convert(expression, typeof(object));
            var param = Expression.Parameter(typeof(object));
            // The lambda's own parameter is never referenced and is invoked with null, so the
            // value comes from constants and captured variables; the result passes through
            // PrimitiveValueConverter and is then formatted with the invariant culture.
            var result = Convert.ToString(PrimitiveValueConverter.ConvertToString(Expression.Lambda<Func<object, object>>(body, param).Compile().Invoke(null)), CultureInfo.InvariantCulture);

            return result;
        }
    }
}
