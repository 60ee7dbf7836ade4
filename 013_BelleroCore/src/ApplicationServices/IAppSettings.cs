using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    ///     Judges if have default settings used by the feature.
    /// </summary>
    public interface ISettingsPart : INotifyPropertyChanged
    {
        /// <summary>
        /// Default property should not be saved by feature in file. 
        /// </summary>
        /// <value>
        ///     <c>true</c> if is default; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        bool IsDefault { get; set; }

        /// <summary>
        /// Begins the edit.
        /// </summary>
        IDisposable BeginEdit();
    }

    /// <summary>
    /// Keyed store of application settings; values are read and written by string key with a
    /// caller-chosen type.
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// Configure auto save
        /// </summary>
        void ConfigureAutoSave(bool autoSave);

        /// <summary>
        /// Load specific settings
        /// </summary>
        T GetValue<T>(String key);

        /// <summary>
        /// Save specific settings with key
        /// </summary>
        void SetValue<T>(string key, T value);

        /// <summary>
        /// To remove the setting settings in application settings
        /// </summary>
        /// <param name="key"></param>
        void RemoveValue(string key);

        /// <summary>
        /// Save all settings
        /// </summary>
        void Save();
    }
}
