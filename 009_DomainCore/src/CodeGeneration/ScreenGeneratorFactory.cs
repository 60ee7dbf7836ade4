/*
 * Central place where screen generation creates its generator objects. CreatePropertyGenerator
 * picks a specialised property output from the object's SubType and falls back to the general
 * ScreenObjectPropertyGenerator. The other methods only pass their arguments on to a constructor.
 */
using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    internal static class ScreenGeneratorFactory
    {
        /// <summary>
        /// screenId here is the screen's Guid, not the numeric id used in panel file names.
        /// </summary>
        public static ScreenObjectOutputGenerator CreatePropertyObjectGenerator(PropertyObject propertyObject, IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, ActionGenerator actionGenerator, Guid screenId)
        {
            return new ScreenObjectOutputGenerator(propertyObject, serviceFactory, codeGenerationContext, actionGenerator, screenId);
        }

        /// <summary>
        /// SubType is matched exactly and case-sensitively. A null SubType, or an unmatched one
        /// such as checkBox, gets the general generator, so each new specialised control needs its
        /// own arm above the discard.
        /// </summary>
        internal static ScreenObjectPropertyGenerator CreatePropertyGenerator(PropertyObject propertyObject, IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, Guid? screenId) => propertyObject.SubType switch
        {
            "AlarmSummary" => new AlarmSummaryPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "BlockTrend" => new BlockTrendPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "TrendGraph" => new TrendGraphPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "CheckBox" => new CheckBoxPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "DropdownList" => new DropDownListPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "FileManager" => new FileManagerPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "IngredientViewer" => new IngredientViewerPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "N-StateLamp" => new NStateLampPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "PictureDisplay" => new PictureDisplayPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            "AddressDisplay" => new AddressDisplayPropertyOutput(propertyObject, serviceFactory, codeGenerationContext, screenId),
            _ => new ScreenObjectPropertyGenerator(propertyObject, serviceFactory, codeGenerationContext, screenId),
        };

        /// <summary>
        /// ScreenGeneratorBase passes the global script id for screen 0 and the screen's unique id
        /// for every other screen.
        /// </summary>
        public static ScriptGenerator CreateScriptGenerator(IServiceFactory serviceFactory, CodeGenerationContext context, Guid screenUniqueId)
        {
            return new ScriptGenerator(serviceFactory, context, screenUniqueId);
        }

        /// <summary>
        /// The action generator receives the ScreenOutput it will add actions to, which is why
        /// ScreenGeneratorBase creates the output before calling this.
        /// </summary>
        public static ActionGenerator CreateActionGenerator(ScreenOutput screenOutput, CodeGenerationContext codeGenerationContext, Guid screenId)
        {
            return new ActionGenerator(screenOutput, codeGenerationContext, screenId);
        }
    }
}
