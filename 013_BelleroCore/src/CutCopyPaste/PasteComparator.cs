using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;
using System;
using System.Collections.Generic;

namespace Bellero.Core.CutCopyPaste
{
    /// <summary>
    ///     This <see cref="IEqualityComparer{T}" /> implementation does a comparison only
    ///     by name.
    /// </summary>
    /// <seealso cref="ModelNameComparer" />
    /// <seealso cref="IEqualityComparer{T}" />
    internal class VariableNameComparer : IEqualityComparer<Variable>
    {

        #region IComparer

        /// <summary>
        ///     Compares a source model to a destination model, by name for
        ///     for both the assets' Names.
        /// </summary>
        /// <param name="x">First instance.</param>
        /// <param name="y">Second instance.</param>
        /// <returns>
        ///     True if the names match, otherwise False.
        /// </returns>
        public bool Equals(Variable x, Variable y)
        {
            // Same reference, including both null, counts as equal.
            if (ReferenceEquals(x, y)) return true;
            if (x == null) return false;
            if (y == null) return false;
            // A derived type never matches its base, even with the same folder and name.
            if (x.GetType() != y.GetType()) return false;
            return x.FolderName == y.FolderName && x.Name == y.Name;
        }

        /// <summary>
        /// Hashes the same two fields Equals compares, so equal variables land in the same bucket;
        /// a null obj throws here.
        /// </summary>
        public int GetHashCode(Variable obj)
        {
            return HashCode.Combine(obj.FolderName, obj.Name);
        }

        #endregion IComparer
    }

    /// <summary>
    /// Matches variables by name within the same folder id; two variables with no folder id match
    /// on name alone.
    /// </summary>
    public class VariableNameFolderIdComparer : IEqualityComparer<Variable>
    {

        #region IComparer

        /// <summary>
        ///     Compares a source model to a destination model, by name for
        ///     for both the assets' Names.
        /// </summary>
        /// <param name="x">First instance.</param>
        /// <param name="y">Second instance.</param>
        /// <returns>
        ///     True if the names match, otherwise False.
        /// </returns>
        public bool Equals(Variable x, Variable y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null) return false;
            if (y == null) return false;
            if (x.GetType() != y.GetType()) return false;
            // Both folder ids absent: only the names decide.
            if (x.FolderId == null && y.FolderId == null) return x.Name == y.Name;
            return x.FolderId == y.FolderId && x.Name == y.Name;
        }

        /// <summary>
        /// Hashes folder id and name, the same fields Equals compares, so equal variables hash alike.
        /// </summary>
        public int GetHashCode(Variable obj)
        {
            return HashCode.Combine(obj.FolderId, obj.Name);
        }

        #endregion IComparer
    }

    /// <summary>
    ///     This <see cref="IEqualityComparer{T}" /> implementation does a comparison only
    ///     by name.
    /// </summary>
    /// <seealso cref="ModelNameComparer" />
    /// <seealso cref="IEqualityComparer{T}" />
    internal class VariableFolderNameComparer : IEqualityComparer<VariableFolder>
    {

        #region IComparer

        /// <summary>
        ///     Compares a source model to a destination model, by name for
        ///     for both the assets' Names.
        /// </summary>
        /// <param name="x">First instance.</param>
        /// <param name="y">Second instance.</param>
        /// <returns>
        ///     True if the names match, otherwise False.
        /// </returns>
        public bool Equals(VariableFolder x, VariableFolder y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null) return false;
            if (y == null) return false;
            if (x.GetType() != y.GetType()) return false;
            return x.Name == y.Name;
        }

        /// <summary>
        /// Name is combined with itself; the result depends on Name alone, matching what Equals
        /// compares.
        /// </summary>
        public int GetHashCode(VariableFolder obj)
        {
            return HashCode.Combine(obj.Name, obj.Name);
        }

        #endregion IComparer
    }

    /// <summary>
    ///     This <see cref="IEqualityComparer{T}" /> implementation does a comparison only
    ///     by name.
    /// </summary>
    /// <seealso cref="ModelNameComparer" />
    /// <seealso cref="IEqualityComparer{T}" />
    public class LocalVariableNameComparer
        : IEqualityComparer<LocalVariable>
    {
        #region IComparer

        /// <summary>
        ///     Compares a source model to a destination model, by name for
        ///     for both the assets' Names.
        /// </summary>
        /// <param name="x">First instance.</param>
        /// <param name="y">Second instance.</param>
        /// <returns>
        ///     True if the names match, otherwise False.
        /// </returns>
        public bool Equals(LocalVariable x, LocalVariable y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null) return false;
            if (y == null) return false;
            if (x.GetType() != y.GetType()) return false;
            return x.Name == y.Name;
        }

        /// <summary>
        /// A null Name throws here, although Equals treats two null names as equal.
        /// </summary>
        public int GetHashCode(LocalVariable obj)
        {
            return obj.Name.GetHashCode();
        }
        #endregion IComparer
    }
}
