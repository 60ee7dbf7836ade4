/*
 * Searches logging groups by text without binding, and rewrites two property names as paths under
 * ExportData so they point at the nested export data.
 */
using System;
using System.Linq.Expressions;
using Domain.Core.Common;


namespace Domain.Core.CrossReferenceManagement
{
	internal class LoggingDirectTextSearcher : NonBindingSearcherBase<DataLoggingManagement.LoggingGroup, DataLoggingManagement.ILoggingService>
	{
		public LoggingDirectTextSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IAppEnvService appEnvService, IServiceFactory serviceFactory, ObjectType objectType)
			: base(storeInfo, sourceInfoProviderFactory, appEnvService, serviceFactory, objectType)
		{
		}

		protected override string GetMappedPropertyFullName(String propertyName)
		{
			switch (propertyName)
			{
				case "FileName":
					return "ExportData.FileName";
				case "FolderName":
					return "ExportData.FolderName";
				// Any other name, including null, reaches this default branch and is returned
				// unchanged, so the caller gets back the name it passed.
				default:
					return propertyName;
			}
		}
	}
}
