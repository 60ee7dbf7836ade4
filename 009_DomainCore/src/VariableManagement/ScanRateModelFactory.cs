/*
 * Copies the five scan rate fields between the ScanRate model and the ScanRateEntity row, in both
 * directions. The entity direction is static, while turning a row into a model needs the injected
 * property object factory to create the model.
 */
using System;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
  class ScanRateModelFactory
  {
    readonly IPropertyObjectFactory _propertyObjectFactory;

    public ScanRateModelFactory(IPropertyObjectFactory propertyObjectFactory)
    {
      _propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
    }

    public static ScanRateEntity ConvertToEntity(ScanRate model)
    {
      return UpdateEntity(new ScanRateEntity(), model);
    }

    /// <summary>
    /// Overwrites every mapped field of the given entity in place and returns that same instance.
    /// This lets the repository reuse an already loaded entity for updates and patches.
    /// </summary>
    public static ScanRateEntity UpdateEntity(ScanRateEntity entity, ScanRate model)
    {
      if (entity == null)
        throw new ArgumentNullException(nameof(entity));

      if (model == null)
        throw new ArgumentNullException(nameof(model));

      entity.Name = model.Name;
      entity.UniqueId = model.UniqueId;
      entity.Interval = model.Interval;
      entity.Id = model.Id;
      entity.Order = model.Order;


      return entity;
    }

    public ScanRate ConvertToModel(ScanRateEntity entity)
    {
      if (entity == null)
        throw Exceptions.ArgumentNull(nameof(entity));

      // The row's name is handed to the factory when the object is created, and it is assigned
      // again below along with the other fields.
      var model = _propertyObjectFactory.CreatePropertyObject<ScanRate>(Common.ObjectType.ScanRate, null, entity.Name, null);
      model.UniqueId = entity.UniqueId;
      model.Name = entity.Name;
      model.Interval = entity.Interval;
      model.Id = entity.Id;
      model.Order = entity.Order;
      return model;
    }
  }
}
