namespace Domain.Core.CommonCodeGeneration
{
    /// <summary>
    /// Progress message ids reported while the runtime output is generated.
    /// </summary>
    internal static class MessageIds
    {
        internal const string MsgGenerateTargets = "MSG_GENERATE_TARGETS";
    }
}
