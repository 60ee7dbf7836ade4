/*
 * Lists all completion providers or returns one provider by its type.
 */
using System.Collections.Generic;

namespace Domain.Core.Intellisense;

public interface IAutoCompletionProviders
{
    IEnumerable<IAutoCompletionProvider> GetAutoCompletionProviders();

    T GetProvider<T>();
}
