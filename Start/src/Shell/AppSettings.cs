using System.Collections.Generic;
using System.IO;
using Bellero.Core.ApplicationServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// The user's settings, kept by key in a JSON file (Settings.json in the application's data folder), read when
    /// created and written by Save, or on each change once auto save is on.
    /// </summary>
    public sealed class AppSettings : IAppSettings
    {
        private readonly string _filePath;
        private readonly Dictionary<string, JToken> _values;
        private bool _autoSave;

        public AppSettings(string folder)
        {
            _filePath = Path.Combine(folder, "Settings.json");
            _values = File.Exists(_filePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(_filePath)) ?? new Dictionary<string, JToken>()
                : new Dictionary<string, JToken>();
        }

        public void ConfigureAutoSave(bool autoSave) => _autoSave = autoSave;

        public T GetValue<T>(string key)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) && value != null ? value.ToObject<T>() : default;
            }
        }

        public void SetValue<T>(string key, T value)
        {
            lock (_values)
            {
                _values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }

            SaveIfAuto();
        }

        public void RemoveValue(string key)
        {
            lock (_values)
            {
                _values.Remove(key);
            }

            SaveIfAuto();
        }

        public void Save()
        {
            string text;
            lock (_values)
            {
                text = JsonConvert.SerializeObject(_values, Formatting.Indented);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, text);
        }

        private void SaveIfAuto()
        {
            if (_autoSave)
            {
                Save();
            }
        }
    }
}
