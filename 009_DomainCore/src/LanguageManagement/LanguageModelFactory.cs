/*
 * Copies language table and language text data field by field between domain models and storage
 * entities, in both directions. Building a new table entity goes through the in-place update, so
 * creating and updating copy the same fields.
 */
namespace Domain.Core.LanguageManagement
{
  internal static class LanguageModelFactory
  {
    #region LanguageTable
    public static LanguageTableEntity ConvertToEntity(LanguageTable model)
    {
      return UpdateEntity(new LanguageTableEntity(), model);
    }

    /// <summary>
    /// Writes the model's five fields onto the given entity and returns that same instance, so an
    /// existing entity is changed rather than replaced.
    /// </summary>
    public static LanguageTableEntity UpdateEntity(LanguageTableEntity entity, LanguageTable model)
    {
      entity.UniqueId = model.UniqueId;
      entity.Name = model.Name;
      entity.Order = model.Order;
      entity.Id = model.Id;
      entity.FontType = model.FontType;
      return entity;
    }

    public static LanguageTable ConvertToModel(LanguageTableEntity entity)
    {
      return new LanguageTable()
      {
        Name = entity.Name,
        Id = entity.Id,
        FontType = entity.FontType,
        UniqueId = entity.UniqueId,
        Order = entity.Order,
      };
    }
    #endregion


    #region LanguageText
    /// <summary>
    /// Only Id, Order and UniqueId are copied here and in the reverse conversion; any other members
    /// keep their defaults.
    /// </summary>
    public static LanguageTextEntity ConvertToEntity(LanguageText model)
    {
      return new LanguageTextEntity()
      {
        Id = model.Id,
        Order = model.Order,
        UniqueId = model.UniqueId,
      };
    }

    public static LanguageText ConvertToModel(LanguageTextEntity entity)
    {
      return new LanguageText()
      {
        Id = entity.Id,
        Order = entity.Order,
        UniqueId = entity.UniqueId,
      };
    }
    #endregion
  }
}
