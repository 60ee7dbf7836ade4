/*
 * Mutable name and description for a system project, passed where ValreDexProjectProperties is
 * expected.
 */
namespace MELSALIO.Swf.Spm
{
    public class SystemProjectProperties : ValreDexProjectProperties
    {
        #region ValreDexProjectProperties

        public string Name { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
