/*
 * Checks the current store's drivers for serial port conflicts and supplies those drivers, and the
 * hardware modules under them, to the wider validation run. The drivers are read through the
 * store's driver service, cut down to id, name, internal name and port, and kept in one list that
 * the object listing, the count request and the port check all share. Each of these three loads
 * the list itself while it is still null, so they can be called in any order, and later calls
 * reuse it without reloading.
 */
using Bellero.Shared.Extensions;

using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem {
    internal class DriverServiceValidator : BaseServiceValidator, ICrossDataValidator {
        /// <summary>
        /// Null until the first call that needs drivers; after that it is never reset, so drivers
        /// added to the store later are not seen by this instance.
        /// </summary>
        private IList<DriverInfo> _driverInfos;

        public DriverServiceValidator(IValidationContext validationContext) : base(validationContext) {
        }
        public override async Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default) {
            if(_driverInfos is null)
                _driverInfos = await GetDriverInfosAsync(cancellationToken).ConfigureAwait(false);

            var collection = new ChangeInfoCollection(ValidationContext.StoreInfo, default);
            collection.AddRange(ChangeType.NEW, _driverInfos.Select(d => new ChangeInfo(ObjectType.DRIVER, d.InternalName, d.UniqueId, d.Name)));
            return new[] { collection };
        }

        public override async Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default) {
            if(_driverInfos is null)
                _driverInfos = await GetDriverInfosAsync(cancellationToken).ConfigureAwait(false);

            // The driver ids become the parent ids for the hardware module count, so modules are
            // counted against the drivers that were loaded.
            var driverIds = _driverInfos.Select(d => d.UniqueId).ToList(_driverInfos.Count);
            return new CountValidationInfo[] {
                new CountValidationInfo(ObjectType.DRIVER),
                new CountValidationInfo(ObjectType.HARDWARE_MODULE, null, driverIds)
            };
        }

        public override async Task<ICollection<ValidationModel>> ValidateAsync(CancellationToken cancellationToken = default) {
            var errors = await ValidatePortTypesAsync(cancellationToken).ConfigureAwait(false);
            return errors.Select(e => e.ToValidationModel()).ToList(errors.Count);
        }

        public Task<ICollection<ErrorInfo>> ValidateAsync(IEnumerable<ChangeInfo> changes) {
            return ValidatePortTypesAsync(default);
        }

        private async Task<ICollection<ErrorInfo>> ValidatePortTypesAsync(CancellationToken cancellationToken) {
            if(_driverInfos is null)
                _driverInfos = await GetDriverInfosAsync(cancellationToken).ConfigureAwait(false);

            var errors = new List<ErrorInfo>(_driverInfos.Count + 1);
            errors.Add(new ErrorInfo { ErrorMessageKey = "ERROR_INVALID_COMPORT" });
            // Null or empty port names and names starting with "Ethernet" (case-sensitive) are
            // dropped; the rest are grouped by exact port name, so COM1 and COM2 form separate
            // groups.
            errors.AddRange(_driverInfos.Where(d => !string.IsNullOrEmpty(d.PortName) && !d.PortName.StartsWith("Ethernet", StringComparison.InvariantCulture))
                                                      .GroupBy(d => d.PortName)
                                                      .SelectMany(d => CreatePortErrors(d.Key, d)));
            return errors;
        }

        /// <summary>
        /// Yields one driver-level entry per driver on the port, with the port name passed under
        /// "Parameters". A single driver on COM3 keeps its entry as a WARNING. When a second driver
        /// on COM3 arrives, its entry and the first one are both set to IGNORE. The first entry is
        /// changed after it was yielded, but it is the same object, so the change still reaches the
        /// caller's list, and three drivers on COM3 end as three IGNORE entries.
        /// </summary>
        private static IEnumerable<ErrorInfo> CreatePortErrors(string portType, IEnumerable<DriverInfo> driverInfos) {
            ErrorInfo firstError = null;
            foreach(DriverInfo driverInfo in driverInfos) {
                var error = new ErrorInfo {
                    ErrorLevel = ErrorLevel.WARNING,
                    ObjectUniqueId = driverInfo.UniqueId,
                    ObjectFullName = driverInfo.Name,
                    ObjectType = ObjectType.DRIVER,
                    Subtype = driverInfo.InternalName,
                    PropertyFullName = "PortType",
                    ErrorMessageKey = "ERROR_INVALID_COMPORT",
                    Metadata = new Dictionary<string, object> { { "Parameters", portType } }
                };

                if(firstError is null)
                    firstError = error;
                else
                    error.ErrorLevel = firstError.ErrorLevel = ErrorLevel.IGNORE;

                yield return error;
            }
        }

        /// <summary>
        /// Projects each Driver to a DriverInfo inside the service query, passing a null filter,
        /// and collects the async results into a list.
        /// </summary>
        private Task<List<DriverInfo>> GetDriverInfosAsync(CancellationToken cancellationToken) {
            var service = ValidationContext.ServiceFactory.GetService<IDriverService>(ValidationContext.StoreInfo);
            return service.GetByFilterAsync(null, (Driver d) => new DriverInfo {
                UniqueId = d.UniqueId,
                Name = d.Name,
                InternalName = d.InternalName,
                PortName = d.PortName
            }, cancellationToken).ToListAsync(cancellationToken).AsTask();
        }

        /// <summary>
        /// Holds only the four driver fields that the checks read.
        /// </summary>
        private sealed class DriverInfo {
            public Guid UniqueId { get; set; }
            public string Name { get; set; }
            public string InternalName { get; set; }
            public string PortName { get; set; }
        }
    }
}
