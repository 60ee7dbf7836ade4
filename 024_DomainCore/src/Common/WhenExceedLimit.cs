namespace Domain.Core.Common
{
	/// <summary>
	/// OverwriteOldData : Overwrite old data file.
	/// StopLogging : stop logging.
	/// </summary>
	public enum WhenExceedLimit
	{
		/// <summary>
		/// OverwriteOldData is zero and so is the default.
		/// </summary>
		OverwriteOldData,
		StopLogging,
		Overwrite,
		OverwriteOldest
	}
}
