namespace Domain.Core.ValidationSystem
{
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;
    using Domain.Core.ConverterManagement;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Checks that each range converter holds between 2 and the configured maximum number of
    /// ranges. It also reports range converters for count validation.
    /// </summary>
    internal class ConverterServiceValidator : BaseServiceValidator
    {
        public ConverterServiceValidator(IValidationContext validationContext)
            : base(validationContext)
        {
        }

        /// <summary>
        /// Range converter type maximum count rang value.
        /// </summary>
        /// <param name="cancellationToken">cancellationToken.</param>
        /// <returns>A Task.</returns>
        public override async Task<ICollection<ValidationModel>> ValidateAsync(CancellationToken cancellationToken = default)
        {
            var errorInfos = new List<ValidationModel>();
            var converterService = this.ValidationContext.ServiceFactory.GetService<IConverterService>(this.ValidationContext.StoreInfo);
            await ConverterServiceValidator.ValidateRangePropertyAsync(this.ValidationContext.ServiceFactory.GetService<IApplicationLimits>(this.ValidationContext.StoreInfo), converterService, errorInfos, cancellationToken).ConfigureAwait(false);
            return errorInfos;
        }

        /// <summary>
        /// Get infomration for count validation.
        /// </summary>
        /// <param name="cancellationToken">cancellationToken.</param>
        /// <returns>Value.</returns>
        public override Task<ICollection<Common.ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default)
        {
            // Converters add no objects to the change-based validation. Only the range check and
            // the count information apply.
            return Task.FromResult<ICollection<ChangeInfoCollection>>(Array.Empty<ChangeInfoCollection>());
        }

        /// <summary>
        /// Get information necessary for validate count. When we validate the number of child objects on parent,
        /// and we don't know the UniqueId from parent location have to be use this method. By this, we now the
        /// UniqueId from collections location with required infomration.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Model with data necessary for validate count.</returns>
        public override Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default)
        {
            // Range converters are counted without any parent ids.
            return Task.FromResult<ICollection<CountValidationInfo>>(new List<CountValidationInfo>()
            {
                new CountValidationInfo(ObjectType.RangeConverter, null, null),
            });
        }

        /// <summary>
        /// Validate whether range converter value is validate.
        /// </summary>
        /// <param name="applicationLimits">application limits.</param>
        /// <param name="converterService">converter service.</param>
        /// <param name="errorInfos">List of error infomration.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task.</returns>
        private static async Task ValidateRangePropertyAsync(IApplicationLimits applicationLimits, IConverterService converterService, IList<ValidationModel> errorInfos, CancellationToken cancellationToken)
        {
            // A user-defined limit takes precedence whenever UserDefinedLimits is present.
            // Otherwise the default limit applies.
            var maxRangeLimit = applicationLimits.UserDefinedLimits?.RangeConverter ?? applicationLimits.DefaultLimits.RangeConverter;
            // Only converters of type Range are read. The token is passed to the query and to the
            // enumeration, so cancellation can stop either one.
            await foreach (var item in converterService.GetByFilterAsync<Converter>(x => x.ConverterType == ConverterType.Range, null, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                int itemCount = item.GetListItemCount(Constants.RangeProperty);
                // One entry is added for every range converter, including valid ones. ErrorLevel
                // alone tells a failure from a pass. For example, with a maximum of 10, a count of
                // 1 or 11 gives CouldNotContinue, while 2 or 10 gives NoError.
                errorInfos.Add(new ValidationModel
                {
                    UniqueId = Guid.NewGuid(),
                    ObjectType = ObjectType.RangeConverter,
                    ObjectUniqueId = item.UniqueId,
                    PropertyFullName = Constants.RangeProperty,
                    ObjectFullName = item.FullName,
                    ErrorMessageKey = nameof(ErrorMessageResourceKeys.ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT),
                    Metadata = new Dictionary<string, object>()
                    {
                        { "Parameters", new object[] { 2, maxRangeLimit } },
                    },
                    ErrorLevel = (itemCount < 2 || itemCount > maxRangeLimit) ? ErrorLevel.CouldNotContinue : ErrorLevel.NoError,
                });
            }
        }
    }
}
