// Stand-in for Xceed.Wpf.Toolkit's WizardPageButtonVisibility: whether a wizard page shows one of its buttons.
namespace Xceed.Wpf.Toolkit
{
    public enum WizardPageButtonVisibility
    {
        Visible,
        Collapsed
    }
}
