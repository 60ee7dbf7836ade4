using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.UserManagement
{
    [Serializable]
    public class UserSettings : PropertyObject
    {
        /// <summary>
        /// Has no name and uses the UserSetting object type. Only this assembly can create it.
        /// </summary>
        internal UserSettings() : base(ObjectType.UserSetting) { }

        /// <summary>
        /// Gets or sets a value indicating whether the mode is offline (<see langword="true"/>) or online (<see langword="false"/>.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if mode is offline; otherwise <see langword="false"/>.
        /// </value>
        internal bool Mode { get => GetPropertyValue<bool>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets a value indicating whether user mgt is enabled (<see langword="true"/>) or not (<see langword="false"/>).
        /// </summary>
        /// <value>
        /// <see langword="true"/> if enabled; otherwise <see langword="false"/>.
        /// </value>
        public bool Enable { get => GetPropertyValue<bool>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets a value indicating whether auto popup dialog is enabled (<see langword="true"/>) or not (<see langword="false"/>).
        /// </summary>
        /// <value>
        /// <see langword="true"/> if enabled; otherwise <see langword="false"/>.
        /// </value>
        public bool AutoPopupDialog { get => GetPropertyValue<bool>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets a value indicating whether security icon is visible (<see langword="true"/>) or not (<see langword="false"/>).
        /// </summary>
        /// <value>
        /// <see langword="true"/> if security icon is visible; otherwise <see langword="false"/>.
        /// </value>
        public bool ShowSecurityIcon { get => GetPropertyValue<bool>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets a value indicating whether auto logout is enabled (<see langword="true"/>) or not (<see langword="false"/>).
        /// </summary>
        /// <value>
        /// <see langword="true"/> if enabled; otherwise <see langword="false"/>.
        /// </value>
        public bool EnableAutoLogout { get => GetPropertyValue<bool>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets auto logout time in minutes.
        /// </summary>
        /// <value>
        /// Automatic logout time in minutes.
        /// </value>
        public int AutoLogoutTime { get => GetPropertyValue<int>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets the auto logout navigation identifier. If this identifier is zero, the auto logout will logout account 
        /// that currently active; otherwise (i.e. > 0), the auto logout will refer the identifier value function configured.
        /// </summary>
        /// <value>
        /// The auto logout navigation identifier.
        /// </value>
        public int AutoLogoutNavigationId { get => GetPropertyValue<int>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets a value indicating whether password expiration is enabled (<see langword="true"/>) or not (<see langword="false"/>).
        /// </summary>
        /// <value>
        /// <see langword="true"/> if enabled; otherwise <see langword="false"/>.
        /// </value>
        public bool EnablePasswordExpiration { get => GetPropertyValue<bool>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets the password expiration period in days.
        /// </summary>
        /// <value>
        /// The password expiration period in days.
        /// </value>
        public int PasswordExpirationPeriod { get => GetPropertyValue<int>(); set => SetPropertyValue(value); }

        /// <summary>
        /// Gets or sets a value indicating whether lockout is enabled (<see langword="true"/>) or not (<see langword="false"/>).
        /// </summary>
        /// <value>
        /// <see langword="true"/> if enabled; otherwise <see langword="false"/>.
        /// </value>
        public bool EnableLockout { get => GetPropertyValue<bool>(); set => SetPropertyValue(value); }
        /// <summary>
        /// LockoutNumber, UnlockLevel, UnlockTime, PasswordManagement and PasswordComplexity are
        /// raw property values. No range is checked here.
        /// </summary>
        public int LockoutNumber { get => GetPropertyValue<int>(); set => SetPropertyValue(value); }
        public int UnlockLevel { get => GetPropertyValue<int>(); set => SetPropertyValue(value); }
        public int UnlockTime { get => GetPropertyValue<int>(); set => SetPropertyValue(value); }
        public bool PasswordManagement { get => GetPropertyValue<bool>(); set => SetPropertyValue(value); }
        public int PasswordComplexity { get => GetPropertyValue<int>(); set => SetPropertyValue(value); }
    }
}
