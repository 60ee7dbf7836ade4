using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Bellero.Start.Views
{
    /// <summary>
    /// The domain half of the screen editor's element factory, on the open screen: new graphic objects of a type and
    /// copies, made by the property object factory with new ids and names no object of the screen has, and the
    /// screen's service told of those the editor put into the screen (adding a visual to a layout's visual puts its
    /// object into the layout), so the screen is saved with the project and the additions are validated and published.
    /// It touches no WPF type, so the tests run it.
    /// </summary>
    public sealed class ScreenGraphicObjects
    {
        private readonly IDomainServiceProvider _domain;
        private readonly StoreInfo _store;
        private readonly PropertyObject _screen;

        public ScreenGraphicObjects(IDomainServiceProvider domain, StoreInfo store, PropertyObject screen)
        {
            _domain = domain;
            _store = store;
            _screen = screen;
        }

        private IPropertyObjectFactory Factory => _domain.GetService<IPropertyObjectFactory>();

        /// <summary>
        /// A new object of the type, placed at left and top of its canvas.
        /// </summary>
        public GraphicObject Create(string type, int left, int top)
        {
            var graphicObject = Factory.CreatePropertyObject<GraphicObject>(ObjectType.GraphicObject, type, NameGenerator().GetNextName(type));
            graphicObject.UniqueId = Guid.NewGuid();
            graphicObject.SetValue("Location.Left", left);
            graphicObject.SetValue("Location.Top", top);
            return graphicObject;
        }

        public IList<GraphicObject> CreateCopies(IEnumerable<GraphicObject> sources)
        {
            var names = NameGenerator();
            return sources.Select(source =>
            {
                var copy = (GraphicObject)Factory.CreateCopy(source, new CopyOptions(true));
                copy.Name = names.GetNextName(source.SubType);
                return copy;
            }).ToList();
        }

        public Task AddedAsync(ICollection<PropertyObject> graphicObjects)
        {
            return _domain.GetService<IServiceFactory>().GetService<IScreenService>(_store, _screen.UniqueId).NotifyAddRangeAsync(graphicObjects);
        }

        private UniqueNameGenerator NameGenerator()
        {
            return new UniqueNameGenerator(_screen.EnumerateSelfAndAllChildren().Select(o => o.Name).ToHashSet());
        }
    }
}
