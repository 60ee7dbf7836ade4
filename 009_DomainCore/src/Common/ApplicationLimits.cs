/*
 * Holds the numeric limits the application enforces, mostly as settable defaults, plus an optional
 * UserDefinedLimits override. The constructor may replace MaxArrayElements with a value from
 * application configuration. LoadUserDefinedSettings reads an override file from a folder and
 * drops it again when it only repeats DefaultLimits. UpdateLimit replaces the override at run time
 * and, when given a store, publishes a project-level change through the injected change tracker.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;

namespace Domain.Core.Common
{
	public class ApplicationLimits : IApplicationLimits, IApplicationLimitsInternal
	{
		/// <summary>
		/// Baseline values copied into DefaultLimits; LoadUserDefinedSettings compares loaded
		/// settings against that object to decide whether they differ from the baseline.
		/// </summary>
		private const int LanguageTableLimit = 16;
		private const int LanguageTableTextLimit = 65535;

		private const int RangeConverterLimit = 255;

		// Max local variables allowed in a screen
		private const int LocalVariablesPerScreenLimit = 300;

		// Max local variables allowed in a project
		private const int LocalVariablesInProjectLimit = 2048;

		// Max local variables allowed for loading project
		private const int LocalVariablesLoadingLimit = 3600;

		/// <summary>
		/// Used only by UpdateLimit, to publish the change after the override is replaced.
		/// </summary>
		private readonly IDataChangeTracker _dataChangeTracker;

		public ApplicationLimits(IDataChangeTracker changeTracker)
		{
			_dataChangeTracker = changeTracker;
			// Property initializers run before this body, so MaxArrayElements starts at 4096. It
			// is replaced only when the MaxArrayElements app setting converts to an int from 1 to
			// 12000; for example 0, 12001 or a missing setting keep 4096.
			if (PrimitiveValueConverter.TryConvert(ConfigurationManager.AppSettings["MaxArrayElements"], out int maxArrayElements) &&
				maxArrayElements > 0 && maxArrayElements <= 12000)
			{
				MaxArrayElements = maxArrayElements;
			}
		}

		public int AlarmGroup { get; set; } = 32;
		public int AlarmPerGroup { get; set; } = 65535;

		/// <summary>
		/// Built once per instance from the constants above, so the getter returns the same object
		/// on every call.
		/// </summary>
		public UserDefinedLimits DefaultLimits { get; } = new UserDefinedLimits
		{
			LanguageTables = LanguageTableLimit,
			RangeConverter = RangeConverterLimit,
			LanguageItems = LanguageTableTextLimit,
			LocalVariablesPerScreen = LocalVariablesPerScreenLimit,
			LocalVariablesInProject = LocalVariablesInProjectLimit,
			LocalVariablesLoading = LocalVariablesLoadingLimit
		};

		public int Drivers { get; set; } = 10;

		public int IngredientsPerGroup { get; set; } = 65535;
		public int LanguageItems { get; set; } = 65535;

		public int LanguageTables { get; set; } = 32;
		public int LinuxImageLimit { get; set; } = 10_000_000;

		public int LoggingGroup { get; set; } = 80;
		public int ObjectPerScreen { get; set; } = 2048;

		public int Popups { get; set; } = 200;

		public int FileManager { get; set; } = 1;

		public double ProjectFileSize { get; set; } = 27262976;

		public double PageSize { get; set; } = 4096;

		public int RangeConverter { get; set; } = 400;

		public int Recipes { get; set; } = 600000;

		public int RecipesPerGroup { get; set; } = 2048;

		public int Screens { get; set; } = 8999;

		public int UserGroup { get; set; } = 20;

		public int UserPerGroup { get; set; } = 200;

		public int VariableFolder { get; set; } = 100;

		public int VariablePerLoggingGroup { get; set; } = 2048;

		public int Variables { get; set; } = 65535;

		public int WindowsImageLimit { get; set; } = 50_000_000;

		public int LocalVariables { get; set; } = 3600;

		public int ScanRate { get; } = 16;
		public int UsbBarCodeReader { get; } = 1;

		public int ContentFolder { get; } = 100;

		public int LocalVariablesPerScreen { get; set; } = 600;
		public int MaxArrayElements { get; } = 4096;
		public int MaxFolderDepth { get; } = 8;

		public virtual UserDefinedLimits UserDefinedLimits { get; set; }
		public int LocalVariablesInProjectMin { get; set; }

		[ExcludeFromCodeCoverage]
		public virtual void LoadUserDefinedSettings(string path)
		{
			// Settings are read from a fixed file name inside the given folder; when that file
			// does not exist, the current UserDefinedLimits is left untouched.
			path = Path.Combine(path, "ApplicationLimitSettings.dat");
			if (!File.Exists(path))
			{
				return;
			}

			UserDefinedLimits = Serializer.DeserializeFromFile<UserDefinedLimits>(path);

			var isLanguageLimitRemovedFromUserDefinedSettings =
				UserDefinedLimits.LanguageItems == DefaultLimits.LanguageItems &&
				UserDefinedLimits.LanguageTables == DefaultLimits.LanguageTables;

			var isDefaultUserDefinedLocalVariableSettings =
				UserDefinedLimits.LocalVariablesInProject == DefaultLimits.LocalVariablesInProject &&
				UserDefinedLimits.LocalVariablesLoading == DefaultLimits.LocalVariablesLoading &&
				UserDefinedLimits.LocalVariablesPerScreen == DefaultLimits.LocalVariablesPerScreen;

			var isOtherDefaultSettings = UserDefinedLimits.Variables == DefaultLimits.Variables &&
										UserDefinedLimits.RangeConverter == DefaultLimits.RangeConverter;

			// The loaded settings are discarded when every compared limit equals DefaultLimits,
			// ExternalVariableBehavior is off and CheckNumberOfGraphicObjects is on. A file that
			// only repeats the defaults therefore leaves UserDefinedLimits null.
			if (UserDefinedLimits != null && isOtherDefaultSettings && isLanguageLimitRemovedFromUserDefinedSettings &&
				isDefaultUserDefinedLocalVariableSettings && !UserDefinedLimits.ExternalVariableBehavior && UserDefinedLimits.CheckNumberOfGraphicObjects)
			{
				UserDefinedLimits = null;
			}
		}

		public virtual void UpdateLimit(UserDefinedLimits userDefinedLimits, StoreInfo storeInfo)
		{
			// The override is replaced even when null is passed, but the change is published only
			// when both arguments are non-null; the single entry marks the project as ValueUpdated
			// with an empty id.
			UserDefinedLimits = userDefinedLimits;
			if (userDefinedLimits == null || storeInfo == null)
			{
				return;
			}

			var changes = new ChangeInfoCollection(storeInfo) { { ChangeType.ValueUpdated, ObjectType.Project, Guid.Empty } };
			_dataChangeTracker.PublishAndTrackChanges(changes);
		}
	}
}
