/*
 * Adds to DialogContext the values a password dialog exchanges with its caller: the password as a
 * SecureString, a hint text, and three flags that all start false.
 */
using System.Security;
using Bellero.Core.ApplicationServices;

namespace Bellero.Core.Password
{
    public class PasswordDialogContext : DialogContext
    {
        public SecureString Password { get; set; }
        
        public string PasswordHint { get; set; }

        public bool ExecuteWithoutPassword { get; set; } = false;

        public bool DoNotShowDialogOnNextSave { get; set; } = false;

        public bool DoNotShowDialogOnNextDownload { get; set; } = false;
    }
}
