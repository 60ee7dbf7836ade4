/*
 * Builds the converter service by passing the store info, a converter repository factory made from
 * the dependencies' service provider, and the dependencies themselves to a shared virtualized base
 * class.
 */
using System;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.CrossReferenceManagement;
using Domain.Core.DataLoggingManagement;

namespace Domain.Core.ConverterManagement
{
	internal class ConverterService : VirtualizedServiceBase, IConverterService, IServiceBase
	{
		public ConverterService(StoreInfo storeInfo, IServiceDependencies serviceDependencies)
			: base(storeInfo, new ConverterRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
		{
			if (storeInfo == null)
			{
				throw new ArgumentNullException(nameof(storeInfo));
			}
		}
	}
}
