using System;

namespace Domain.Core.ProjectManagement;

/// <summary>
/// Callback for requesting migration confirmation
/// </summary>
public delegate bool MigrationRequestCallback(Version fromVersion, Version toVersion);
