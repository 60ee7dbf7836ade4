using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Validates the count of graphic objects.
    /// </summary>
    /// <seealso cref="IObjectCountValidator" />
    internal class ScreenCountValidator : IObjectCountValidator
    {
        private readonly ObjectType _objectType;
        private readonly ITargetLimits _targetLimits;
        private readonly IValidationContext _validationContext;

        /// <summary>
        /// Initializes a new instance of <see cref="ScreenCountValidator" /> class.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <param name="targetLimits">The target limits.</param>
        /// <exception cref="ArgumentNullException"><paramref name="validationContext" /> or <paramref name="targetLimits" /> is <see cref="null"/>.</exception>
        public ScreenCountValidator(ObjectType objectType, IValidationContext validationContext, ITargetLimits targetLimits)
        {
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
            _targetLimits = targetLimits ?? throw new ArgumentNullException(nameof(targetLimits));
            _objectType = objectType;
        }

        /// <summary>
        /// Validates the count and returns the validation errors.
        /// </summary>
        /// <param name="parentIds">The unique identifiers of parent objects (for root objects, this parameter should be <see cref="null"/>).</param>
        /// <returns>
        /// Collection of <see cref="ErrorInfo" />.
        /// </returns>
        public async Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
        {
            switch (_objectType)
            {
                // Folders take their ids from the screens, so they are counted against the same limit.
                case ObjectType.Screen:
                case ObjectType.Folder:
                    var screensCount = await _validationContext.ServiceFactory.GetService<IScreenDesignService>().GetTotalCountAsync(NavigationRootFolderType.Screen).ConfigureAwait(false);
                    return new[]
                    {
                        new ErrorInfo
                        {
                            // Reaching the limit exactly is allowed; only a count above it is an
                            // error. An entry is returned even when there is no error, with level
                            // None.
                            ErrorLevel = screensCount > _targetLimits.Screens ? ErrorLevel.Error : ErrorLevel.None,
                            ObjectType = ObjectType.ScreensFolder,
                            ErrorMessageKey = Internals.Constants.ScreensCountError,
                            Metadata = new Dictionary<string, object> { { "Parameters", new object[] { _targetLimits.Screens } } }
                        }
                    };
                case ObjectType.Content:
                    var contentsCount = await _validationContext.ServiceFactory.GetService<IScreenDesignService>().GetTotalCountAsync(NavigationRootFolderType.Content).ConfigureAwait(false);
                    return new[]
                    {
                        new ErrorInfo
                        {
                            // Content pages follow the same rule as screens: only a count above
                            // the limit is an error.
                            ErrorLevel = contentsCount > _targetLimits.Contents ? ErrorLevel.Error : ErrorLevel.None,
                            ErrorMessageKey = Internals.Constants.ContentCountError,
                            ObjectType = ObjectType.ContentFolder,
                            Metadata = new Dictionary<string, object> { { "Parameters", new object[] { _targetLimits.Contents } } }
                        }
                    };
                default:
                    // Only screens, folders and content pages can be counted here.
                    throw Exceptions.NotSupported($"Invalid ObjectType {_objectType}");
            }
        }
    }
}
