namespace Domain.Core.Common
{
	/// <summary>
	/// Enum to identify which context the data needs to stored in project, ACO or PCO.
	/// </summary>
	public enum StoreType
	{
		/// <summary>
		/// To store in project context.
		/// </summary>
		Project,

		/// <summary>
		/// To store in ACO context.
		/// </summary>
		ACO,

		/// <summary>
		/// To store in PCO context.
		/// </summary>
		PCO,
		ACOFile,
		Aco,
		AdditionalCollectionsStoreType,
		ApplicationDb,
		ArtifactsCenterOfExcellence,
		AssessmentStoreType,
		Cache,
		Core,
		DesignTime,
		Imported,
		Library,
		Normal,
		Offline,
		ProjectConfiguration,
		ProjectConverters,
		ProjectStore,
		ProjectStoreType,
		Snapshot,
		Sqlite,
		State,
		Store,
		Work,
		WpfStore
	}
}
