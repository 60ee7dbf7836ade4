using System.Security;

namespace Domain.Core.ProjectManagement;

/// <summary>
/// Callback for requesting password
/// </summary>
/// <param name="password">Returns password in this object if operated successfully</param>
public delegate bool PasswordRequestCallback(ref SecureString password, ref string passwordHint, string errorMessage);
