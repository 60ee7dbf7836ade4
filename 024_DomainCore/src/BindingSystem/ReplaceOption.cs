namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Chooses how much of a binding a replace operation rewrites.
    /// </summary>
    public enum ReplaceOption
    {
        FullReplace,//replace the primary source and keep the count of the secondary sources the same as the original object.
        SpecificObject,//replace one object with new object,
        Replace
    }
}
