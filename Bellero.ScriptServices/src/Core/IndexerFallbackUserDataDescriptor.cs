using System;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Bellero.ScriptServices.Core
{
    /// <summary>
    /// Describes a .NET type with a string (or object) indexer to the scripts. obj.name reaches a member of that
    /// name as usual, and when the type has none, its indexer with "name": a script reads element.BackColor through
    /// the element's indexer and writes parameters.HandleIdToSelect = 3 into a dictionary it was handed.
    /// </summary>
    internal sealed class IndexerFallbackUserDataDescriptor : StandardUserDataDescriptor
    {
        public IndexerFallbackUserDataDescriptor(Type type, InteropAccessMode accessMode)
            : base(type, accessMode, null)
        {
        }

        internal static bool HasNameIndexer(Type type)
        {
            return type.GetProperties().Any(p =>
            {
                var parameters = p.GetIndexParameters();
                return parameters.Length == 1
                       && (parameters[0].ParameterType == typeof(string) || parameters[0].ParameterType == typeof(object));
            });
        }

        public override DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing)
        {
            var value = base.Index(script, obj, index, isDirectIndexing);
            if (value == null && isDirectIndexing && obj != null)
            {
                // Without isDirectIndexing the base descriptor goes to the indexer.
                value = base.Index(script, obj, index, false);
            }

            return value;
        }

        public override bool SetIndex(Script script, object obj, DynValue index, DynValue value, bool isDirectIndexing)
        {
            if (base.SetIndex(script, obj, index, value, isDirectIndexing))
            {
                return true;
            }

            return isDirectIndexing && obj != null && base.SetIndex(script, obj, index, value, false);
        }
    }
}
