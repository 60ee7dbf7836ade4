using System.Linq;
using Domain.Core.Common;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Represents an editable password property editor item
	/// </summary>
	public class PasswordPropertyEditorItem : SingleValuePropertyEditorItem
	{
		private readonly bool _hasHashedPassword;

		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordPropertyEditorItem" /> class.
		/// </summary>
		/// <param name="editorContext">The property item context.</param>
		public PasswordPropertyEditorItem( PropertyEditorItemContext editorContext )
			: base( editorContext )
		{
			// Fixed at construction; if any selected object has a hashed password the whole
			// selection is masked.
			_hasHashedPassword = Context.PropertyObjects.Any( po => po.GetValueOrDefault( "HasHashedPassword", false ) );
		}

		#region Properties

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public override object Value
		{
			get
			{
				// A hashed password cannot be shown, so a single "*" stands in for it; the setter
				// still writes the typed value.
				return _hasHashedPassword ? "*" : base.Value;
			}

			set
			{
				base.Value = value;
			}
		}

		#endregion Properties
	}
}
