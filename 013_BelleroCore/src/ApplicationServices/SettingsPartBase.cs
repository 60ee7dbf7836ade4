using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    ///     Base implementation of <see cref="ISettingsPart"/>
    /// </summary>
    public abstract class SettingsPartBase : ISettingsPart
    {
        /// <summary>
        /// Backing field of Default property which will not be save feature in the file.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </value>
        bool ISettingsPart.IsDefault { get; set; }

        /// <summary>
        /// Depth of nested BeginEdit scopes; change notifications are held back while it is above
        /// zero.
        /// </summary>
        private volatile int _editCount;

        /// <summary>
        /// Each call opens a scope that must be disposed; the last dispose raises one
        /// PropertyChanged with an empty name, meaning all properties changed.
        /// </summary>
        public IDisposable BeginEdit() => new Disposable(this);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property changes made inside an edit scope are dropped, not queued; only the single
        /// notification at the end of the outermost scope is sent.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (_editCount == 0)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private sealed class Disposable : IDisposable
        {
            private readonly SettingsPartBase _settingsPart;

            public Disposable(SettingsPartBase settingsPart)
            {
                _settingsPart = settingsPart;
                Interlocked.Increment(ref _settingsPart._editCount);
            }

            public void Dispose()
            {
                // Disposing the same scope twice decrements twice and can drive the count below
                // zero, which stops all later notifications.
                if (Interlocked.Decrement(ref _settingsPart._editCount) == 0)
                {
                    _settingsPart.OnPropertyChanged(string.Empty);
                }
            }
        }
    }
}
