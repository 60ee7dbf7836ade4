/*
 * Sets Loop to false on the slide show at "_MainScreen.Blank1.F1" of the given master screen in
 * place and returns that same instance; a null screen throws ArgumentNullException.
 */
using System;
using Bellero.Shared;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal static class SlideNavigationHelper
    {
        internal static MasterScreen CreateSlideSlideScreens(MasterScreen child)
        {
            if (child is null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            child.Children["_MainScreen.Blank1.F1"].SetValue(nameof(SlideShow.Loop), false);

            return child;
        }
    }
}
