using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.UserManagement
{
    /// <summary>
    /// Persisted user group row in table "user_group".
    /// </summary>
    [Table("user_group")]
    internal class UserGroupEntity : INamedEntity
    {
        /// <summary>
        /// Nom
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        // DEB 1413
        // Display order under the userGroup
        /// </summary>
        [Required()]
        [Column("order")]
        public long Order { get; set; }

        /// <summary>
        /// access right: read, write, create, delete
        /// </summary>
        [Required()]
        [Column("access_right")]
        public int RemoteAccessRight { get; set; }

        /// <summary>
        /// Security level stored as a plain int; no range is enforced here.
        /// </summary>
        [Required()]
        [Column("security_level")]
        public int Level { get; set; }

        /// <summary>
        /// Id d'enregistrement dans la base de données qui est constitué
        /// de l'id de la Classe concaténé avec l'id de l'enregistrement
        /// </summary>
        [Key()]
        [Column("UniqueId")]
        public Guid UniqueId { get; set; }


        #region Many-to-one
        /// <summary>
        /// Not mapped, so Entity Framework never loads or saves this list. It starts empty and has
        /// to be filled in code.
        /// </summary>
        [NotMapped]
        public ICollection<UserEntity> Users { get; } = new List<UserEntity>();
        #endregion
    }
}
