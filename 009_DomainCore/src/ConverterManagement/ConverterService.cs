using System;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.ConverterManagement.Result;
using Domain.Core.Converters.Common;
using Domain.Core.CrossReferenceManagement;
using Domain.Core.DataLoggingManagement;
using Domain.Core.DTS;
using Domain.Core.Interfaces.Data;
using Domain.Core.ReverseIndexManagement;
using Domain.Core.SessionManagement;
using Domain.Core.TFS;
using Domain.Core.XSAPI;
using Domain.Core.Report;

namespace Domain.Core.ConverterManagement
{
	internal class ConverterService : VirtualizedServiceBase, IConverterService, IServiceBase
	{
		public ConverterService(StoreInfo storeInfo, IServiceDependencies serviceDependencies)
			: base(storeInfo, new ConverterRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
		{
			// This check runs only after the base constructor has already received storeInfo. A
			// null store still ends construction with ArgumentNullException.
			if (storeInfo == null)
			{
				throw new ArgumentNullException(nameof(storeInfo));
			}
		}
	}
}
