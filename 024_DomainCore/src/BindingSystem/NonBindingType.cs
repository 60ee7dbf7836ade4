namespace Domain.Core.BindingSystem
{
    //0,1,2 are aligned with converter type IDs in new project file format
    public enum NonBindingType
    {
        /// <summary>
        /// Reordering these members changes the numbers 0 to 2 stored in the project file.
        /// </summary>
        Converter, //0
        SecurityLevel,//1
        DirectText//2
    }
}
