using Bellero.Core.ApplicationServices;

namespace Bellero.Core.Password
{
    public class PasswordDialogOptions : DialogOptions
    {
        public PasswordDialogOptions(string passwordHint)
        {
            PasswordHint = passwordHint;
        }
        
        /// <summary>
        /// Chooses which dialog variant is shown.
        /// </summary>
        public PasswordDialogType DialogType { get; set; }
        
        public string ErrorMessage { get; set; }
        
        public string Warning { get; set; }

        /// <summary>
        /// Defaults to enabled.
        /// </summary>
        public bool IsComboBoxComplexPasswordEnabled { get; set; } = true;
        
        public bool ShowAgreementCheckBox { get; set; }
        
        public string PasswordHint { get; }
        /// <summary>
        /// When true, validation is left until OK is pressed.
        /// </summary>
        public bool IsValidateThroughOkButton { get; set; } = false;
        public PasswordValidationCallback ValidationCallback { get; set; }

        /// <summary>
        /// If this property is true then hint will be visible to the user. Hint is shows why validation failed.
        /// </summary>
        public bool ShowHint { get; set; }
        /// <summary>
        /// Represents the complexity level of password.
        /// This must be set if user is setting new password and limits on allowed password
        /// complexity must be respected.
        /// Otherwise null.
        /// </summary>
        public int? PasswordComplexity { get; set; } = null;
    }
}
