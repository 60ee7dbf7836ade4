/*
 * Maps an object type and a source type to the replacer that rewrites that object's non-binding
 * references. Each new replacer gets the store info and the two factories held by this class.
 * Security-level sources and all other sources use separate type tables. An object type missing
 * from the chosen table yields null, so callers must check the result before use.
 */
using Domain.Core.Common;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// Holds only the two factories it was built with. Its constructor is internal, so instances
    /// come from inside this assembly.
    /// </summary>
    public class NonBindingReplacerFactory
    {
        /// <summary>
        /// Passed unchanged to every replacer this class builds.
        /// </summary>
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// Also passed unchanged to every replacer, as the second constructor argument, ahead of
        /// the service factory.
        /// </summary>
        private readonly ISourceInfoProviderFactory _sourceInfoProviderFactory;

        /// <summary>
        /// Neither argument is checked for null; each is stored as given and only handed on when a
        /// replacer is built.
        /// </summary>
        internal NonBindingReplacerFactory(IServiceFactory serviceFactory,
                                           ISourceInfoProviderFactory sourceInfoProviderFactory)
        {
            _serviceFactory = serviceFactory;
            _sourceInfoProviderFactory = sourceInfoProviderFactory;
        }

        /// <summary>
        /// Builds a new replacer on every call. Only organizedData.Type and whether sourceType is
        /// SecurityLevel decide the class. For example, SecurityLevel with Type Folder gives a
        /// GraphicObjectSecurityLevelReplacer, while Folder with any other source type gives a
        /// GraphicObjectNonBindingReplacer. Target and UserGroup have entries only in the
        /// security-level table, so they return null for every other source type. Several object
        /// types share one replacer class, so adding a type here may not need a new class.
        /// </summary>
        internal NonBindingReplacerBase? GetReplacers(OrganizedData organizedData,
                                                   StoreInfo storeInfo,
                                                   NonBindingSourceType sourceType)
        {
            // SecurityLevel is the only source type with its own table. Any other
            // NonBindingSourceType value goes to the direct-text table below.
            if (sourceType == NonBindingSourceType.SecurityLevel)
            {
                // GraphicObject, MasterScreen, Folder, Content and Screen all share
                // GraphicObjectSecurityLevelReplacer.
                return organizedData.Type switch
                {
                    ObjectType.Target => new TargetSecurityLevelReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.UserGroup => new UserGroupSecurityLevelReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.GraphicObject => new GraphicObjectSecurityLevelReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),
                    ObjectType.MasterScreen => new GraphicObjectSecurityLevelReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),
                    ObjectType.Folder => new GraphicObjectSecurityLevelReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),
                    ObjectType.Content => new GraphicObjectSecurityLevelReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),
                    ObjectType.Screen => new GraphicObjectSecurityLevelReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),
                    _ => null
                };
            }
            else
            {
                // Every other source type is treated as direct text. MasterScreen has no entry
                // here and falls through to null, even though it has a security-level replacer.
                return organizedData.Type switch
                {
                    ObjectType.Variable => new VariableNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.Recipe => new RecipeNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.RecipeControl => new RecipeControlNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.RecipeGroup => new RecipeGroupNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.RecipeFamily => new RecipeFamilyNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.Ingredient => new IngredientNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.AlarmGroup => new AlarmGroupNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.Alarm => new AlarmNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.LoggingGroup => new LoggingGroupNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.LanguageText => new LanguageNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.Converter => new ConverterNonBindingReplacer(
                        storeInfo, _sourceInfoProviderFactory, _serviceFactory),


                    ObjectType.GraphicObject => new GraphicObjectNonBindingReplacer(storeInfo, _sourceInfoProviderFactory, _serviceFactory),
                    ObjectType.Screen => new GraphicObjectNonBindingReplacer(storeInfo, _sourceInfoProviderFactory, _serviceFactory),
                    ObjectType.Content => new GraphicObjectNonBindingReplacer(storeInfo, _sourceInfoProviderFactory, _serviceFactory),
                    ObjectType.Folder => new GraphicObjectNonBindingReplacer(storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.SystemNumericKeypad => new SystemNumericKeypadNonBindingReplacer(storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.SystemStringKeypad => new SystemStringKeypadNonBindingReplacer(storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    ObjectType.Block => new ScriptBlockNonBindingReplacer(storeInfo, _sourceInfoProviderFactory, _serviceFactory),

                    _ => null
                };
            }
        }
    }
}
