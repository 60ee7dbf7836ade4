/*
 * Contract for checking a file's signature and checksums, with or without a file name.
 */
namespace Domain.Core.Common
{
    public interface ISignatureValidator
    {
        bool VerifySignature(string providedFilePath);

        bool VerifyChecksum();

        bool VerifyChecksum(string fileName);
    }
}
