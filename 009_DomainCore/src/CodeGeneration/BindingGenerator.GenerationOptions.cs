/*
 * Declares an options class for binding generation that has no members.
 */
namespace Domain.Core.CodeGeneration
{
    public class BindingGenerationOptions
    {
    }
}
