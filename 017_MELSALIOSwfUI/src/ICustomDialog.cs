/*
 * Dialog contract hosting a user control that also carries a result of the type Show returns.
 */
namespace MELSALIO.Swf.UI;

public interface ICustomDialog<out T, out TResult> where T:IUserControl, IHaveResult<TResult>
{

    TResult Show();
    T UserControl { get; }
    void Initialize(IUserControl control, object parentWindow, string dialogTitle, bool isLegacyDialog=false, bool isBrandIdentityStyle = true);
}
