using System.Collections.Specialized;

namespace Domain.Core.TargetManagement
{
    /// <summary>
    /// This interface contains the properties for Application Setting stored in app.config of IDE.
    /// </summary>
    public interface IAppConfiguration
    {
        /// <summary>
        /// Holds the appSettings section as plain name-value pairs.
        /// </summary>
        NameValueCollection AppSettings { get; }
    }
}
