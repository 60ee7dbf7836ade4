namespace Domain.Core;

public enum ScriptMode
{
    BlocklyBased,
    TextBased
}
