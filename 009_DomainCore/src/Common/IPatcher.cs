/*
 * Applies edits addressed by path to an object: it adds, replaces or removes the value at a path,
 * or reads it back.
 */
namespace Domain.Core.Common
{
    internal interface IPatcher
    {
        void Add(object target, string path, object value);

        void Replace(object target, string path, object value);

        void Remove(object target, string path);

        object Get(object target, string path);
    }
}
