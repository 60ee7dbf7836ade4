/*
 * Old and new name pair tagged with an object type name, with value equality over all three
 * strings compared ordinally.
 */
using System;
using Domain.Core.BindingSystem;

namespace Domain.Core.Common
{
	public sealed class TextScriptRenameInfo : NamePair, IEquatable<TextScriptRenameInfo>
	{
		public string ObjectType { get; }

		public TextScriptRenameInfo(ObjectType objectType, string oldName, string newName) : base(oldName, newName)
		{
			// The enum is stored as its name, so equality and hashing work on that string.
			ObjectType = objectType.ToString();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			return obj.GetType() == this.GetType() && Equals((TextScriptRenameInfo)obj);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(ObjectType, OldName, NewName);
		}

		public bool Equals(TextScriptRenameInfo other)
		{
			// Unlike Equals(object), which returns false for null, this overload throws on null.
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			return this.ObjectType.Equals(other.ObjectType, StringComparison.Ordinal) &&
			       this.OldName.Equals(other.OldName, StringComparison.Ordinal) &&
			       this.NewName.Equals(other.NewName, StringComparison.Ordinal);
		}
	}
}
