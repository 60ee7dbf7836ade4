using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Bellero.ScriptServices;
using BRASANO.Core.Internals;
using BRASANO.Core.Rendering;
using Xunit;

namespace BRASANO.Core.Tests
{
    /// <summary>
    /// A drawing script run by the script provider calls the renderer, which draws on its <see cref="IGraphic2D"/>.
    /// The calls that set a pen, brush or font make WPF objects, and the renderer's constructor makes its default
    /// font, so on Linux the renderer is made without running its constructor and a script draws on it with no pen
    /// or brush set, down to the <see cref="IGraphic2D"/> calls; the shipped Rectangle view, which sets both, is run
    /// against a recording script graphic and held to the renderer's methods.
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

        [Fact]
        public void RectangleViewDrawsTheElementsPropertiesWithRendererCalls()
        {
            // The shipped view runs against a script graphic that records its calls; each call must name a method
            // of the renderer that takes that many arguments.
            var record = Path.Combine(_folder, "Record.lua");
            File.WriteAllText(record, @"return function(view, element)
                local calls = {}
                local graphic = setmetatable({}, { __index = function(_, name)
                    return function(_, ...) calls[#calls + 1] = { Name = name, Count = select('#', ...), ... } end
                end })
                view(element, graphic)
                return calls
            end");
            var view = ScriptProvider.Instance.Get(Path.Combine(FilePaths.GraphicObjectsBaseDirPath, "Rectangle", "View.lua"), false, true);

            var calls = ScriptProvider.Instance.Get(record, false, false).Invoke(null, view, new Element()).ToList();

            Assert.Equal(new[] { "setPen", "setBrush", "drawRect" }, calls.Select(c => c["Name"].ToValue<string>()));
            foreach (var call in calls)
            {
                var count = call["Count"].ToValue<int>();
                Assert.Contains(typeof(GraphicRenderer).GetMethods(), m => m.Name == call["Name"].ToValue<string>()
                                                                           && m.GetParameters().Length >= count
                                                                           && m.GetParameters().Count(p => !p.IsOptional) <= count);
            }

            Assert.Equal(new object[] { "border", 2 }, calls[0].ToList().Select(a => a.ToValue()));
            Assert.Equal(new object[] { "fill" }, calls[1].ToList().Select(a => a.ToValue()));
            Assert.Equal(new object[] { 0, 0, 120, 40, "corners", "level" }, calls[2].ToList().Select(a => a.ToValue()));
        }

        [Theory]
        [InlineData((ushort)0xA960, true)]
        [InlineData((ushort)0xAC00, true)]
        [InlineData((ushort)0xF900, true)]
        [InlineData((ushort)0xFE49, false)]
        public void HangulAndCompatibilityIdeographsStayUprightInVerticalText(ushort c, bool upright)
        {
            var isCommonUpright = typeof(TextHelper).GetMethod("IsCommonUpright", BindingFlags.Static | BindingFlags.NonPublic);

            Assert.Equal(upright, isCommonUpright.Invoke(null, new object[] { c }));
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
            private static readonly Dictionary<string, object> Values = new Dictionary<string, object>
            {
                ["Width"] = 40, ["Height"] = 20, ["ActualWidth"] = 120, ["ActualHeight"] = 40, ["Border"] = "border",
                ["Thickness"] = 2, ["Fill"] = "fill", ["CornerRadius"] = "corners", ["Animation.FillLevel"] = "level"
            };

            public object this[string name] => Values.TryGetValue(name, out var value) ? value : null;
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
