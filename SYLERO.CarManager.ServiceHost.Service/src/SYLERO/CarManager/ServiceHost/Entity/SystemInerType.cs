/*
 * Entity row for a named inner type with optional SystemId, Type and IsMixed values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class SystemInerType
    {
        public int? Type { get; set; }
        public int? IsMixed { get; set; }
        public int Id { get; set; }
        public int? SystemId { get; set; }
        /// <summary>
        /// ForeignKey names the InerTypeId property on SystemDevice as the key that fills this
        /// collection.
        /// </summary>
        [ForeignKey("InerTypeId")]
        public virtual ICollection<SystemDevice> SystemDevices { get; set; }
        public string Name { get; set; }
    }
}
