using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bellero.Shared;
using Domain.Core.Common;
using static Domain.Core.SystemArchitecture.DriverManagerInterface;

namespace Domain.Core.SystemArchitecture;

/// <summary>
/// Creates the accessor of the IOManager's communication interface library, which hosts the
/// device drivers. The library is loaded only once its signature has been verified.
/// </summary>
internal static class CppAccessorFactory
{
    /// <summary>
    /// Loads the communication interface library of the running platform from the given folder and
    /// creates its accessor. A library whose signature does not verify is refused.
    /// </summary>
    public static ICppAccessor Create(string dllDirectory, ISignatureValidator signatureValidator)
    {
        if (dllDirectory == null)
        {
            throw new ArgumentNullException(nameof(dllDirectory));
        }

        if (signatureValidator == null)
        {
            throw new ArgumentNullException(nameof(signatureValidator));
        }

        string dllPath = Path.Combine(dllDirectory,
            Environment.Is64BitProcess ? DeviceDefines.CommInterfaceDllNameX64 : DeviceDefines.CommInterfaceDllNameW32);

        if (!signatureValidator.VerifySignature(dllPath))
        {
            throw new SignatureValidationFailedException($"Signature validation failed for {dllPath}");
        }

        Type accessorType = Assembly.LoadFrom(dllPath).GetExportedTypes()
            .FirstOrDefault(t => !t.IsAbstract && typeof(ICppAccessor).IsAssignableFrom(t))
            ?? throw new InvalidOperationException($"No driver accessor found in {dllPath}");

        return (ICppAccessor)Activator.CreateInstance(accessorType);
    }
}
