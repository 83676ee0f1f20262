using System;using System.Collections.Generic;using System.ComponentModel.DataAnnotations;using System.ComponentModel.DataAnnotations.Schema;using System.Linq;using System.Text;
namespace Warehouse.Models.level_elvovan{public class laminate{public string EquipmentCode { get; set; }}}
