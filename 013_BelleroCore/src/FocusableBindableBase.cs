namespace Bellero.Core
{
  /// <summary>
  /// Provides a basic for bindable state of a UI element. State is updated through IsViewFocused property. Unlike IsFocused property in WPF,
  /// this property can be made false and when set to true, will have the intended effect of notifying the attached view.
  /// </summary>
  public class FocusableBindableBase : BindableBase
  {
    private bool _isFocused;

    /// <summary>
    /// Gets or sets a value indicating whether the view is focused or not.
    /// </summary>
    public bool IsViewFocused
    {
      get => _isFocused;
      set => SetProperty(ref _isFocused, value, nameof(IsViewFocused));
    }

    /// <summary>
    /// Setting false first forces a change notification even when the flag is already true, so the
    /// view reacts to every request.
    /// </summary>
    protected void TryFocusMe()
    {
      IsViewFocused = false;
      IsViewFocused = true;
    }
  }
}
