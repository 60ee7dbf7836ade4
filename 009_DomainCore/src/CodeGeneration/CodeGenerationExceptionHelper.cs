/*
 * Builds CodeGenerationException instances whose message adds where the failure happened, and also
 * passes the screen id and name to the exception. The overloads add either an expression text or a
 * section index, and some of them end by calling the screen-only overload. screenOutput must not
 * be null in any overload, because each one reads its Id and Name.
 */
namespace Domain.Core.CodeGeneration
{
    using Domain.Core.BindingSystem;
    using Domain.Core.Scripting;
    using System;

    internal static class CodeGenerationExceptionHelper
    {
        internal static CodeGenerationException CreateException(string message, ScreenOutput screenOutput)
        {
            return new CodeGenerationException($"{message}. Screen ID: {screenOutput.Id}, Screen Name: {screenOutput.Name}",
                screenOutput.Id, screenOutput.Name);
        }

        /// <summary>
        /// If turning the node into expression text throws, the catch falls back to the screen-only
        /// message. Building the error report therefore does not itself fail on a bad node.
        /// </summary>
        internal static CodeGenerationException CreateException(string message, ScriptNode scriptNode,
            ScreenOutput screenOutput)
        {
            try
            {
                var expression = scriptNode.ToExpressionString();
                return new CodeGenerationException(
                    $"{message}. Expression: {expression}, Screen ID: {screenOutput.Id}, Screen Name: {screenOutput.Name}",
                    screenOutput.Id, screenOutput.Name);
            }
            catch
            {
                return CreateException(message, screenOutput);
            }
        }

        internal static CodeGenerationException CreateException(string message, ScriptBlock scriptBlock,
            ScreenOutput screenOutput)
        {
            // A block with no parent section reports index 0, which looks the same as the first
            // section.
            var sectionIndex = scriptBlock.GetParentSection()?.Index ?? 0;

            return new CodeGenerationException(
                $"{message}. Section Index: {sectionIndex}, Screen ID: {screenOutput.Id}, Screen Name: {screenOutput.Name}",
                screenOutput.Id, screenOutput.Name);
        }

        /// <summary>
        /// scriptBlock may be null here, and the index then becomes 0. The screen-only overload
        /// adds the screen details after the property name, giving a message such as "...Property
        /// Name: X. Screen ID: 5, Screen Name: Main".
        /// </summary>
        internal static CodeGenerationException CreateMissingPropertyTypeException(ScriptBlock scriptBlock,
            string propertyName, ScreenOutput screenOutput)
        {
            return CreateException(
                $"ScriptBlock does not contain the property or the property is not of the required type. Section Index: {scriptBlock?.GetParentSection()?.Index ?? 0}, Property Name: {propertyName}",
                screenOutput);
        }

        /// <summary>
        /// This goes through the scriptBlock overload, so the message also carries the section
        /// index.
        /// </summary>
        internal static CodeGenerationException CreateBindingSourceCannotBeNullOrEmptyException(
            ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            return CreateException("BindingSource cannot be null or empty", scriptBlock, screenOutput);
        }
    }
}
