namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    /// <summary>
    /// What the steps header of a <see cref="Wizard"/> shows for one page.
    /// </summary>
    public class WizardPageMetadata
    {
        /// <summary>
        /// The step number, from 1.
        /// </summary>
        public int Step { get; set; }

        public string Label { get; set; }
    }
}
