/*
 * Culture-aware control contract whose event asks the hosting dialog to cancel.
 */
using System;

namespace MELSALIO.Swf.UI;

public interface IUserControl : ICultureAware
{
    event Action<bool> RequestCancelDialog;
}
