/*
 * Keeps one reusable GuidelineSet whose X and Y entries are overwritten in place on each render
 * instead of being recreated. Each stored guideline is a coordinate plus an offset.
 */
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    internal class GuidelinesCache
    {
        private GuidelineSet _guidelineSet;

        public GuidelineSet GetGuidelineSet()
        {
            return _guidelineSet;
        }

        /// <summary>
        /// The first call creates the set with only this value, whatever the index. Later, an index
        /// past the end appends instead of inserting at that position, so callers must fill indices
        /// in ascending order starting at 0.
        /// </summary>
        public void SetOrAddX(int index, double x, double guideline)
        {
            if (_guidelineSet == null)
            {
                _guidelineSet = new GuidelineSet(new[] {x + guideline}, new double[0]);
                return;
            }

            if (_guidelineSet.GuidelinesX.Count <= index)
            {
                _guidelineSet.GuidelinesX.Add(x + guideline);
            }
            else
            {
                _guidelineSet.GuidelinesX[index] = x + guideline;
            }
        }

        /// <summary>
        /// This follows the same rules as SetOrAddX. If the set was first created by an X call, its
        /// Y list starts empty, so the Y indices must also be filled from 0 upward.
        /// </summary>
        public void SetOrAddY(int index, double y, double guideline)
        {
            if (_guidelineSet == null)
            {
                _guidelineSet = new GuidelineSet(new double[0], new[] {y + guideline});
                return;
            }

            if (_guidelineSet.GuidelinesY.Count <= index)
            {
                _guidelineSet.GuidelinesY.Add(y + guideline);
            }
            else
            {
                _guidelineSet.GuidelinesY[index] = y + guideline;
            }
        }
    }
}
