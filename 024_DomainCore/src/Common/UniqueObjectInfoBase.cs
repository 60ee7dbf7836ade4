/*
 * Extends InfoBase with a Guid identity that data contract serialization leaves out, an
 * ObjectType, and abstract parent-folder get and set methods.
 */
using System.Runtime.Serialization;
using Domain.Core.ScreenDesign;


namespace Domain.Core.Common
{
  public abstract class UniqueObjectInfoBase : InfoBase
  {
		[IgnoreDataMember]
		public System.Guid UniqueId { get; set; }

		public ObjectType ObjectType { get; set; }

    public abstract void SetParentFolder(INavigationFolderObjectInfo parent);

    public abstract INavigationFolderObjectInfo GetParentFolder();
	}
}
