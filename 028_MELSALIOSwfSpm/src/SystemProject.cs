/*
 * Holds a system project: a reference fixed at construction, plus a settable name and description.
 */
namespace MELSALIO.Swf.Spm
{
    public class SystemProject : ValreDexProject
    {
        /// <summary>
        /// Name and Description stay null with this constructor.
        /// </summary>
        public SystemProject(ValreDexProjectReference systemProjectReference)
        {
            SystemProjectReference = systemProjectReference;
        }

        /// <summary>
        /// Copies the name and description; a null properties argument leaves both null.
        /// </summary>
        public SystemProject(ValreDexProjectReference systemProjectReference, ValreDexProjectProperties systemProjectProperties)
        {
            SystemProjectReference = systemProjectReference;
            Name = systemProjectProperties?.Name;
            Description = systemProjectProperties?.Description;
        }

        #region ValreDexProject

        public ValreDexProjectReference SystemProjectReference { get; }

        #endregion

        #region ValreDexProjectProperties

        public string Name { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
