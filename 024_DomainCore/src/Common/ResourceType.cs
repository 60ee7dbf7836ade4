namespace Domain.Core.Common
{
	/// <summary>
	/// Resource Type: "File"    Type: File
	/// Resource Type: "Folder"  Type: Directory
	/// Resource Type: "Font"    Type: File
	/// </summary>
	public enum ResourceType
	{
		/// <summary>
		/// Values are implicit, so any stored number depends on this order.
		/// </summary>
		File,
		Folder,
		Font,
		Image,
		Library,
		Local,
		Packaged,
		Packaging,
		ProjectLevel,
		SystemSound,
		Text,
		Value,
		StaticNumber,
		FontType,
		ImageFile,
		Std
	}
}
