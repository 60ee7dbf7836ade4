namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Represents the PatternType property of the brush property editor item.
	/// </summary>
	public class PatternBrushPatternTypePropertyEditorItem : SingleValuePropertyEditorItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PatternBrushPatternTypePropertyEditorItem"/> class.
		/// </summary>
		/// <param name="editorContext">The property item context.</param>
		public PatternBrushPatternTypePropertyEditorItem( PropertyEditorItemContext editorContext )
			: base( editorContext )
		{
		}

		#region Properties

		/// <summary>
		/// Gets a value indicating whether this instance applies to the Border Brush.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance applies to the Border Brush; otherwise, <c>false</c>.
		/// </value>
		public bool IsBrushPatternForBorderBrush
		{
			get
			{
				return GetIsBrushPatternForBorderBrush();
			}
		}

		private bool GetIsBrushPatternForBorderBrush()
		{
			var parent = Parent as BrushPropertyEditorItem;
			// False when the parent is missing or is not a brush item.
			return parent != null && parent.IsBrushForBorderBrush;
		}

		/// <summary>
		/// Refresh the value information in 'lazy' mode.
		/// </summary>
		public override void RefreshValue()
		{
			base.RefreshValue();

			var parent = Parent;
			if ( parent != null )
			{
				// The pattern type is part of the parent brush, so the parent must redisplay its
				// value too.
				parent.RefreshValue();
			}
		}

		#endregion Properties

		/// <summary>
		/// Copies the required properties from the specified source to this instance.
		/// </summary>
		/// <param name="sourcePropertyItem">The source.</param>
		/// <param name="oldContext">The old context.</param>
		protected override void CopyPropertiesFromOverride( PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext )
		{
			base.CopyPropertiesFromOverride( sourcePropertyItem, oldContext );

			var parent = Parent;
			if (parent != null)
			{
				// The parent brush is refreshed after copying so its display follows the new
				// pattern type.
				parent.RefreshValue();
			}
		}
	}
}
