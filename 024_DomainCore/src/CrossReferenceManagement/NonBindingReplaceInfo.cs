/*
 * Adds to the shared replace data the kind of non-binding source and the list of references to
 * replace.
 */
using System.Collections.Generic;
using Domain.Core.BindingSystem;

namespace Domain.Core.CrossReferenceManagement
{
	public class NonBindingReplaceInfo : ReplaceInfoBase
	{
		public NonBindingSourceType SourceType { get; set; }

		public IList<NonBindingReferenceItem> TargetInfo { get; set; }
	}
}
