/*
 * Contract for components that switch their display language to a given culture.
 */
using System.Globalization;

namespace MELSALIO.Swf.UI;

public interface ICultureAware
{
    void SetLanguage(CultureInfo cultureInfo);
}
