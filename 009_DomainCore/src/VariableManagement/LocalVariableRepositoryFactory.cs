/*
 * Builds repositories for one screen's local variables, kept in a LocalVariables.db file inside
 * the folder of that screen's navigation object. Only LocalVariable is accepted as the model type.
 */
using System;
using System.IO;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Domain.Core.ScreenDesign.Internals;
using Domain.Core.VariableManagement;

namespace Domain.Core.VariableManagement
{
  class LocalVariableRepositoryFactory : IRepositoryFactory
  {
    readonly IDomainServiceProvider _serviceProvider;
    readonly Guid _screenId;


    public LocalVariableRepositoryFactory(Guid screenId, IDomainServiceProvider serviceProvider)
    {
      _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
      // An empty screen id is rejected here because GetDbFilePath later uses it to look up the
      // screen's navigation object.
      if (screenId == Guid.Empty)
        throw Exceptions.ArgumentCannotBeEmpty(nameof(screenId));
      _screenId = screenId;
    }

    string GetDbFilePath()
    {
      var appEnvService = _serviceProvider.GetService<IAppEnvService>();
      var screenDesignService = _serviceProvider.GetService<IScreenDesignService>();
      var root = screenDesignService.GetNavigationObject(_screenId);
      var localVariablesFolderPath = root.GetPath(appEnvService);
      return Path.Combine(localVariablesFolderPath, "LocalVariables.db");
    }

    public IRepositoryBase<TModel> CreateRepository<TModel>(StoreInfo storeInfo) where TModel : class
    {
      // The path is resolved before the type check, so even an unsupported TModel causes the
      // screen lookup.
      var dbPath = GetDbFilePath();

      // The screen id, database path and store info are passed to CreateInstance in that order.
      if (typeof(TModel) == typeof(LocalVariable))
        return _serviceProvider.CreateInstance<LocalVariableRepository>(_screenId, dbPath, storeInfo) as IRepositoryBase<TModel>;

      throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
    }
  }
}
