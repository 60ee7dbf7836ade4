/*
 * Base view model that exposes busy state from a private busy monitor. EnterBusy starts a busy
 * scope and returns it as an IDisposable. Each monitor property change is raised again on this
 * object, followed by the OnIsBusyChanged hook.
 */
using Bellero.Core.ViewManagement;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using System;
using System.ComponentModel;

namespace Bellero.Core.TabManagement
{
    public class ViewModelBase : BindableBase, IReportsBusyStatus
    {
        private readonly BusyMonitor _busyMonitor = new BusyMonitor();

        public ViewModelBase()
        {
            _busyMonitor.PropertyChanged += OnBusyMonitorPropertyChange;
        }

        public bool IsBusy => _busyMonitor.IsBusy;

        public string BusyMessage => _busyMonitor.BusyMessage;

        public IDisposable EnterBusy(string busyMessage = null) => _busyMonitor.Start(busyMessage);

        private void OnBusyMonitorPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
            OnIsBusyChanged();
        }

        protected virtual void OnIsBusyChanged()
        {
        }
    }
}
