using System.Collections.Generic;
using Bellero.Core.ScreenDesign;
using Bellero.ScriptServices;
using Domain.Core.ScreenDesign;
using Xunit;

namespace Bellero.Core.Tests
{
    public class ColorSetServiceTests
    {
        [Fact]
        public void TheShippedColourSetIsSelectedByTheDefaultSettingAndGivesItsColours()
        {
            var changes = new List<string>();
            TestHost.EventManager.Subscribe<ColorSetChangedEventArgs>(e => changes.Add(e.ColorSetName));
            // The script provider is the one the start registers as IScriptProvider.
            var service = new ColorSetService(ScriptProvider.Instance, TestHost.EventManager);

            Assert.Equal("Standard", service.SelectedColorSetName);
            Assert.Equal(1, service.SelectedColorSetNumber);
            Assert.Equal(0xFF0000, service.GetColorValue(9));
            Assert.Same(service.GetColorSetByIndex(1), service.GetColorSetByName("standard"));

            // A number outside the sets leaves the selection as it is.
            service.SelectedColorSetNumber = 2;
            Assert.Equal(1, service.SelectedColorSetNumber);
            Assert.Equal(new[] { "Standard" }, changes);
        }
    }
}
