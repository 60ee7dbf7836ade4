/*
 * Lookup keys for validation: dotted TargetInfo paths, OS and target type values, and metadata
 * entry names.
 */
namespace Domain.Core.Scripting
{
	public static class ValidationConstants
	{
		// TargetInfo OS type.
		public const string TargetOsType = "TargetInfo.TargetOSType";
		public const string TargetType = "TargetInfo.TargetType";
		public const string LinuxType = "Linux";
		public const string WindowType = "Window";
		public const string Aurora = "Aurora";
		public const string Aurora22 = "Aurora22";

		// Meta data variables.
		public const string SubType = "SubType";
		public const string ArrayParent = "ArrayParent";
		/// <summary>
		/// MetadataParameters holds "Parameters", not its member name.
		/// </summary>
		public const string MetadataParameters = "Parameters";
		public const string Enum = "Enum";
		public const string NumberType = "Number";
		
	}
}
