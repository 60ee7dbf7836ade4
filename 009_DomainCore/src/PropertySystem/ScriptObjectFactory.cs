/*
 * Turns a script object type string into a ScriptBlock: SplitPropertyNames splits the string, the
 * first part must parse as a ScriptBlockType value, and the second part is passed to the
 * ScriptBlock constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.PropertySystem
{
  [ExcludeFromCodeCoverage]
  [Obsolete(@"This class create the specific ScriptObjects. This class does not create properties, used as an interim for
    property object factory. Do not use this anywhere else other than property object")]
  internal static class ScriptObjectFactory
  {
    [Obsolete(@"This class create the specific ScriptObjects. This class does not create properties, used as an interim for
    property object factory. Do not use this anywhere else other than property object")]
    public static ScriptBlock CreateScriptObject(string scriptObjectType)
    {
      ArgumentHelper.AssertNotNull(scriptObjectType, nameof(scriptObjectType));

      var result = scriptObjectType.SplitPropertyNames();

      // Exactly two parts are accepted; a string that yields one or three parts, or whose first
      // part is not a ScriptBlockType name, throws instead of building a block.
      if (result.Length != 2 || !result[0].TryParseToEnum(out ScriptBlockType scriptObjType))
      {
        throw Exceptions.ArgumentInvalid(nameof(scriptObjectType), "Invalid script object type name.");
      }

      var scriptBlock = new ScriptBlock(scriptObjType, result[1]);
      return scriptBlock;
    }
  }
}
