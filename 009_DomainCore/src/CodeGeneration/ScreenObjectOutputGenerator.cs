/*
 * Turns one screen object and, recursively, all its descendants into a PropertyOutput map while
 * adding their actions to a shared ScreenOutput. GenerateAsync writes Name and the mapped type
 * first, then the keys from a property generator chosen by ScreenGeneratorFactory. Next it writes
 * child maps under Objects, and last it writes the object's actions. Children are generated one at
 * a time through factory-made generators that receive the same services, context, action generator
 * and screen id. Since a parent's actions are produced after its children's, descendants' actions
 * precede the parent's in ScreenOutput.Actions. Group objects get Width and Height from their
 * desired size when no property supplied them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal class ScreenObjectOutputGenerator
    {
        private readonly PropertyObject _propertyObject;
        private readonly IServiceFactory _serviceFactory;
        private readonly CodeGenerationContext _codeGenerationContext;
        private readonly ActionGenerator _actionGenerator;
        private readonly Guid _screenId;

        public ScreenObjectOutputGenerator(
            PropertyObject propertyObject,
            IServiceFactory serviceFactory,
            CodeGenerationContext codeGenerationContext,
            ActionGenerator actionGenerator,
            Guid screenId)
        {
            // Every dependency except the screen id is required, and null arguments throw at
            // construction.
            _propertyObject = propertyObject ?? throw Exceptions.ArgumentNull(nameof(propertyObject));
            _serviceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
            _codeGenerationContext = codeGenerationContext ?? throw Exceptions.ArgumentNull(nameof(codeGenerationContext));
            _actionGenerator = actionGenerator ?? throw Exceptions.ArgumentNull(nameof(actionGenerator));
            _screenId = screenId;
        }

        internal async Task<PropertyOutput> GenerateAsync(ScreenOutput screenOutput)
        {
            var propertyOutput = new PropertyOutput
            {
                { "Name", _propertyObject.Name },
                { CodeGenerationConstants.ScreenDesignConstants.Type, OutputTypeToLua(_propertyObject.SubType) }
            };

            foreach (var nameValue in await GeneratePropertiesAsync(screenOutput).ConfigureAwait(false))
            {
                propertyOutput.Add(nameValue.Key, nameValue.Value);
            }

            // The Objects key is written only when there is at least one child, so leaf objects
            // have no Objects entry at all.
            if (_propertyObject.Children.Count > 0)
            {
                propertyOutput[CodeGenerationConstants.ScreenDesignConstants.Objects] = await GenerateChildrenAsync(_propertyObject, screenOutput).ConfigureAwait(false);

                // For a group with children, any Width or Height the property generator did not
                // emit is filled from DesiredWidth and DesiredHeight; values already present are
                // kept.
                if (_propertyObject.SubType == CodeGenerationConstants.ScreenDesignConstants.GroupObject && _propertyObject is GraphicObject graphicObject)
                {
                    if (!propertyOutput.ContainsKey(CodeGenerationConstants.ScreenDesignConstants.Width))
                    {
                        propertyOutput[CodeGenerationConstants.ScreenDesignConstants.Width] = graphicObject.DesiredWidth;
                    }

                    if (!propertyOutput.ContainsKey(CodeGenerationConstants.ScreenDesignConstants.Height))
                    {
                        propertyOutput[CodeGenerationConstants.ScreenDesignConstants.Height] = graphicObject.DesiredHeight;
                    }
                }
            }

            // Actions are requested after the children are generated, which places this object's
            // actions after those of its descendants.
            var actions = await _actionGenerator.GenerateActions(_propertyObject).ConfigureAwait(false);
            // A null result means the object has no actions and adds nothing.
            if (actions != null)
            {
                screenOutput.Actions.AddRange(actions);
            }

            return propertyOutput;
        }

        /// <summary>
        /// Only SlideContentDisplay and ContentDisplay are renamed, to Slider and Frame
        /// respectively; every other subtype is emitted unchanged.
        /// </summary>
        private static string OutputTypeToLua(string subtype)
        {
            switch (subtype)
            {
                case CodeGenerationConstants.ScreenDesignConstants.SlideContentDisplay:
                    return CodeGenerationConstants.ScreenDesignConstants.Slider;
                case CodeGenerationConstants.ScreenDesignConstants.ContentDisplay:
                    return CodeGenerationConstants.ScreenDesignConstants.Frame;
                default:
                    return subtype;
            }
        }

        private Task<PropertyOutput> GeneratePropertiesAsync(ScreenOutput screenOutput)
        {
            var generator = ScreenGeneratorFactory.CreatePropertyGenerator(_propertyObject, _serviceFactory,
                _codeGenerationContext, _screenId);
            return generator.GenerateAsync(screenOutput);
        }

        private async Task<IList<PropertyOutput>> GenerateChildrenAsync(PropertyObject propertyObject, ScreenOutput screenOutput)
        {
            var childrenPropertyOutput = new List<PropertyOutput>(propertyObject.Children.Count);
            foreach (var child in _propertyObject.Children)
            {
                // Each child gets its own generator from the factory, but all of them share this
                // generator's services, context, action generator and screen id.
                var generator = ScreenGeneratorFactory.CreatePropertyObjectGenerator(child, _serviceFactory,
                    _codeGenerationContext, _actionGenerator, _screenId);
                // Children are awaited one at a time, so output order matches child order and the
                // shared screenOutput is never written by two children at once.
                var output = await generator.GenerateAsync(screenOutput).ConfigureAwait(false);

                // When this object is a group, a graphic child's missing Width or Height is filled
                // from its desired size. A child that is itself a group with children has already
                // done this in its own GenerateAsync, so the ContainsKey checks leave its values
                // alone.
                if (_propertyObject.SubType == CodeGenerationConstants.ScreenDesignConstants.GroupObject && child is GraphicObject graphicObject)
                {
                    if (!output.ContainsKey(CodeGenerationConstants.ScreenDesignConstants.Width))
                    {
                        output[CodeGenerationConstants.ScreenDesignConstants.Width] = graphicObject.DesiredWidth;
                    }

                    if (!output.ContainsKey(CodeGenerationConstants.ScreenDesignConstants.Height))
                    {
                        output[CodeGenerationConstants.ScreenDesignConstants.Height] = graphicObject.DesiredHeight;
                    }
                }
                
                childrenPropertyOutput.Add(output);
            }

            return childrenPropertyOutput;
        }
    }
}
