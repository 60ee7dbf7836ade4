using Domain.Core.Internals;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.UserManagement
{
    /// <summary>
    /// Persisted user row in table "users"; each user points to its group through GroupId.
    /// </summary>
    [Table("users")]
    internal class UserEntity : INamedEntity
    {
        /// <summary>
        /// Description (optionnel)
        /// </summary>
        [Column("description")]
        public string Description { get; set; }

        /// <summary>
        /// Id du groupe associé à l'utilisateur.
        /// </summary>
        [Required()]
        [Column("group_id")]
        public Guid GroupId { get; set; }

        /// <summary>
        /// Indique si le mot de passe est crypté
        /// </summary>
        [Required()]
        [Column("has_hashedpassword")]
        public bool HasHashedPassword { get; set; }
        /// <summary>
        // DEB 1431: Set by the objectserver, this property tells the last time the User has been modified.
        // The only modifiable property not updating the dirty flags is the LastUpdate property
        // Added: 09-08-2013
        /// </summary>
        [Required()]
        [Column("last_update")]
        public uint LastUpdate { get; set; }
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
        /// stocke le mot de passe (optionnel)
        /// Ne jamais renvoyer ce champ à la VIS !!
        /// </summary>
        [Column("password")]
        public string Password { get; set; }

        /// <summary>
        /// Id d'enregistrement dans la base de données qui est constitué
        /// de l'id de la Classe concaténé avec l'id de l'enregistrement
        /// </summary>
        [Key()]
        [Column("UniqueId")]
        public Guid UniqueId { get; set; }

        /// <summary>
        /// Nom
        /// </summary>
        [Column("GroupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// DEB 1554
        /// Date when group was modified. In format "YYYY-MM-DD hh:mm:ss"
        /// </summary>
        [Column("LastUpdateTime")]
        public string LastUpdateTime { get; set; }
    }
}
