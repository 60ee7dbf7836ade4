/*
 * Two script registration methods that ignore their Script argument and always return an empty
 * string.
 */
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    public class DummyScriptsGenerator
    {
        public string RegisterDelayGestureScript(Script gestureData)
        {
            return string.Empty;
        }

        public string RegisterScript(Script data)
        {
            return string.Empty;
        }
    }
}
