/*
 * Flat validation item that TextScriptMessageHelper converts to and from metadata dictionaries.
 * ErrorMessageExtraInfo has no default and stays null until assigned.
 */
using Domain.Core.BindingSystem;
using System.Collections.Generic;

namespace Domain.Core.TextScripting;

public class TextScriptValidationItemInfo
{
    public int EndColumn { get; set; }

    public int EndLineNumber { get; set; }

    public string ErrorKey { get; set; }

    public bool IsDataError { get; set; }

    public int SectionId { get; set; }

    public int Severity { get; set; }

    public int StartColumn { get; set; }

    public int StartLineNumber { get; set; }

    public IList<object> ErrorMessageExtraInfo { get; set; }
}
