/*
 * Ways a script can be authored; BlocklyBased is first and the default.
 */
namespace Domain.Core;

public enum ScriptMode
{
    BlocklyBased,
    TextBased,
    Block,
    Classic,
    Standard,
    Text,
    TextMode
}
