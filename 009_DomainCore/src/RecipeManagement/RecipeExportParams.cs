/*
 * Holds the settings for a recipe export: the base id and file path, the data direction, and a
 * separator that must be non-empty.
 */
using System;
using Bellero.Shared;
using Domain.Core.ImportExport;

namespace Domain.Core.RecipeManagement;

public class RecipeExportParams : ObjectExportParams
{
    public RecipeExportParams(string filePath, Guid id, RecipeDataDirection direction, string separator)
        : base(id, filePath)
    {
        Direction = direction;
        // A null or empty separator throws here, so the object is never built.
        if (string.IsNullOrEmpty(separator))
        {
            throw Exceptions.ArgumentCannotBeEmpty(nameof(separator));
        }

        Separator = separator;
    }

    public RecipeDataDirection Direction { get; }
}
