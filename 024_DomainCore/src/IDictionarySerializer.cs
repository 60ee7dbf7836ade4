/*
 * Contract for objects that give their state as a name-to-value dictionary for saving.
 */
using System.Collections.Generic;

namespace Domain.Core;

public interface IDictionarySerializer
{
    IDictionary<string, object> GetSaveDictionary();
}
