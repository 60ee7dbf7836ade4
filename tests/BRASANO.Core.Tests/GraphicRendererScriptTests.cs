using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Bellero.ScriptServices;
using BRASANO.Core.Rendering;
using Xunit;

namespace BRASANO.Core.Tests
{
    /// <summary>
    /// A drawing script run by the script provider calls the renderer, which draws on its <see cref="IGraphic2D"/>.
    /// The calls that set a pen, brush or font make WPF objects, and the renderer's constructor makes its default
    /// font, so on Linux the renderer is made without running its constructor and the script draws with no pen or
    /// brush set: the test stops at the <see cref="IGraphic2D"/> calls.
    /// </summary>
    public class GraphicRendererScriptTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "GraphicRendererScriptTests-" + Guid.NewGuid().ToString("N"));

        public GraphicRendererScriptTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ScriptRectanglesReachTheGraphicWithTheirCorners()
        {
            var path = Path.Combine(_folder, "View.lua");
            File.WriteAllText(path, @"return function(element, graphic)
                graphic:drawRect(2, 3, element.Width, element.Height,
                                 { TopLeft = 4, TopRight = 5, BottomRight = 6, BottomLeft = 7, Style = 1 }, { Enable = false })
                graphic:drawRect(0, 0, 10, 10)
            end");
            var graphic = DispatchProxy.Create<IGraphic2D, RecordingGraphic>();

            ScriptProvider.Instance.Get(path, false, false).Invoke(null, new Element(), Renderer(graphic));

            var calls = ((RecordingGraphic)(object)graphic).Calls;
            // Corner style 1 of the script is the graphic's type 2; with no corners the graphic gets square ones of
            // type 1. No pen or brush was set, so both draws go with none.
            Assert.Equal(new[]
            {
                "SetPen(, 0, , 2, 0)", "SetBrush()", "DrawRectangle(2, 3, 40, 20, 4, 5, 6, 7, 2)",
                "SetPen(, 0, , 2, 0)", "SetBrush()", "DrawRectangle(0, 0, 10, 10, 0, 0, 0, 0, 1)"
            }, calls);
        }

        private static GraphicRenderer Renderer(IGraphic2D graphic)
        {
            var renderer = (GraphicRenderer)RuntimeHelpers.GetUninitializedObject(typeof(GraphicRenderer));
            typeof(GraphicRenderer).GetField("_graphic", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(renderer, graphic);
            return renderer;
        }

        /// <summary>
        /// Stands for a graphic object as scripts see it: properties read by name.
        /// </summary>
        public sealed class Element
        {
            public object this[string name] => name == "Width" ? 40 : name == "Height" ? 20 : null;
        }

        public class RecordingGraphic : DispatchProxy
        {
            public List<string> Calls { get; } = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add(targetMethod.Name + "(" + string.Join(", ", args.Select(a => a?.ToString())) + ")");
                return null;
            }
        }
    }
}
