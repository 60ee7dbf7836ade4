/*
 * Sets the application-wide WPF cursor override to the wait cursor while busy, and clears it to
 * null otherwise. It is exported through MEF as IUserInterfaceService.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using MELSALIO.Swf.Infrastructure.Contracts;

namespace MELSALIO.Swf.Infrastructure.Services
{
    [Export(typeof(IUserInterfaceService))]
    public class UserInterfaceService : IUserInterfaceService
    {
        private bool IsBusy;

        public void SetBusyState(bool busy)
        {
            // Calls that repeat the current state leave the cursor untouched.
            if (busy != IsBusy)
            {
                IsBusy = busy;
                Mouse.OverrideCursor = busy ? Cursors.Wait : null;
            }
        }

       
    }
}
