/*
 * One stored value of an ingredient within a recipe. It links both Guids and keeps the value as a
 * string next to the ingredient's name.
 */
using System;
using System.Runtime.Serialization;

namespace Domain.Core.RecipeManagement
{
  public class RecipeData
  {
    [DataMember]
    public Guid IngredientId { get; set; }

    [DataMember]
    public Guid RecipeId { get; set; }

    [DataMember]
    public string Value { get; set; }

    [DataMember]
    public Int64 Id { get; set; }

    [DataMember]
    public String IngredientName { get; set; }
  }
}
