using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
	/// <summary>
	/// This interface internally exposes methods for activate and deactive drivers.
	/// This interface is used at the time of loading project as each driver and its associated equipments 
	/// are configured as per project configurations and needs to be activated.
	/// </summary>
	internal interface IDriverServiceInternal
	{
		/// <summary>
		/// Loads all drivers and its associated equipments used in the current project and activates all the drivers and its associated equipments.
		/// </summary>
		/// <param name="cancellationToken">Optional <see cref="CancellationToken"/> to cancel the method operation.</param>
		/// <returns>Returns <see cref="Task"/> on completion of the method operation.</returns>
		Task RegisterDriverAndEquipmentsAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Unloads all the loaded drivers and its associated equipments used in the current project and deactivates all the drivers and its associated equipments.
		/// </summary>
		/// <param name="cancellationToken">Optional <see cref="CancellationToken"/> to cancel the method operation.</param>
		/// <returns>Returns <see cref="Task"/> on completion of the method operation.</returns>
		Task UnRegisterDriverAndEquipmentsAsync(CancellationToken cancellationToken = default);
	}
}
