/*
 * Gives names to three dictionary types: Guid to int-keyed rename entries, and Guid to int values.
 */
using System;

namespace Domain.Core.Common
{
    public class AllLegacyTextScriptRenameInfo : System.Collections.Generic.Dictionary<Guid, LegacyTextScriptRenameInfo>
    {

    }

    public class LegacyTextScriptRenameInfo : MultiValueDictionary<int, TextScriptRenameInfo>
    {

    }

    public class TextScriptToBlockConversionInfo : MultiValueDictionary<Guid, int>
    {

    }
}
