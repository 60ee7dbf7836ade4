using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.TargetManagement
{
	/// <summary>
	///  To calculate the size value for the application
	/// </summary>
	internal interface ISizeCalculator
	{
		/// <summary>
		/// Calculates the Size for the application
		/// </summary>
		/// <param name="storeInfo">StoreInfo containing the target identifier</param>
		/// <returns> Size value for the application</returns>
		Task<double> CalculateSizeAsync(StoreInfo storeInfo, CancellationToken cancellationToken = default);
	}
}
