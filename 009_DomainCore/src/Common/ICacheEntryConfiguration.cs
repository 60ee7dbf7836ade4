/*
 * An entry configuration with a nullable permanence flag and two marking methods that each return
 * a configuration.
 */
namespace Domain.Core.Common;

public interface ICacheEntryConfiguration
{
    bool? IsPermanent { get; }

    ICacheEntryConfiguration MarkAsPermanent();

    ICacheEntryConfiguration MarkAsTemporary();
}
