using System.Collections.Generic;using System.ComponentModel.DataAnnotations;using System.ComponentModel.DataAnnotations.Schema;using System.Linq;using System.Text;
using System;namespace Warehouse.Models.mesLevel2{public class laminate_hist{public string EquipmentCode { get; set; }}}
