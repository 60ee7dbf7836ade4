using System.Collections.Generic;

namespace MELSALIO.Swf.DataBinding
{
    /// <summary>
    /// Outcome of checking one link: whether it still holds, and what was found. A link may be
    /// valid and still carry messages.
    /// </summary>
    public class ValidationResult
    {
        public bool IsValid { get; set; }

        public IEnumerable<string> Messages { get; set; } = new List<string>();
    }
}
