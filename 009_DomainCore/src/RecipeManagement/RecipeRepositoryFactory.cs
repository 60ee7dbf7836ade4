/*
 * Returns the repository that matches the requested model type. Each repository is created through
 * the service provider with the same database path and the given store info, so all recipe model
 * types are stored in one database file under the project's temporary path.
 */
using System.IO;
using Domain.Core.Common;
using EX = Bellero.Shared.Exceptions;

namespace Domain.Core.RecipeManagement
{
    /// <summary>
    /// This is just a factory that creates IRepositoryBase instances as needed.
    /// </summary>
    internal class RecipeRepositoryFactory : ProjectRepositoryFactoryBase
    {
        #region Internal Fields
        /// <summary>
        /// File name joined to the project temporary path for every repository this factory
        /// creates.
        /// </summary>
        internal static readonly string RecipeDbName = "Recipe.db";
        #endregion Internal Fields

        #region Internal Constructors
        public RecipeRepositoryFactory(IDomainServiceProvider serviceProvider) : base(serviceProvider) { }
        #endregion Internal Constructors

        #region Protected Methods
        protected override IRepositoryBase<TModel> CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath)
        {
            var recipeDbPath = Path.Combine(projectTempPath, RecipeDbName);
            if (typeof(TModel) == typeof(RecipeFamily))
            {
                // Each branch passes the database path and the store info to the chosen
                // repository, then casts it to the requested interface type.
                return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<FamilyRepository>(recipeDbPath, storeInfo);
            }
            else if (typeof(TModel) == typeof(RecipeGroup))
            {
                return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<GroupRepository>(recipeDbPath, storeInfo);
            }
            else if (typeof(TModel) == typeof(Ingredient))
            {
                return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<IngredientRepository>(recipeDbPath, storeInfo);
            }
            else if (typeof(TModel) == typeof(Recipe))
            {
                return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<RecipeRepository>(recipeDbPath, storeInfo);
            }
            else if (typeof(TModel) == typeof(RecipeControl))
            {
                return (IRepositoryBase<TModel>)ServiceProvider.CreateInstance<RecipeControlRepository>(recipeDbPath, storeInfo);
            }
            else
            {
                // Any other model type is rejected with a not-supported exception that names the
                // type.
                throw EX.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
            }
        }
        #endregion Protected Methods
    }
}
