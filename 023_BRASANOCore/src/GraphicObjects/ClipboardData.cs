using System;
using System.Windows;

namespace BRASANO.Core.GraphicObjects
{
    [Serializable]
    public class ClipboardData
    {
        /// <summary>
        /// Cached once per process, so every ClipboardData carries the same version string.
        /// </summary>
        private static string _productVersion;

        // 클립보드 데이터에 프로그램 버전 정보를 같이 전달하여 프로그램 버전에 맞지 않는 데이터는 복사/붙여넣기가 불가능하도록 한다.
        public ClipboardData(string data)
        {
            Data = data;
            // The version travels with the data so a paste can reject data copied from a different
            // program version.
            Version = GetProductVersion();
        }

        public string Data { get; set; }

        public string Version { get; set; }

        private static string GetProductVersion()
        {
            if (_productVersion == null)
            {
                // Reads the version of the running application's assembly; this needs
                // Application.Current, so it cannot run without a WPF application.
                _productVersion = Application.Current.GetType().Assembly.GetName().Version.ToString();
            }

            return _productVersion;
        }
    }
}
