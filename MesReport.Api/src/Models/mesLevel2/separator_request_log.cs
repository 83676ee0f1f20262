using System;using System.Collections.Generic;using System.ComponentModel.DataAnnotations;using System.ComponentModel.DataAnnotations.Schema;using System.Linq;using System.Text;using System.Threading.Tasks;
namespace Warehouse.Models.mesLevel2{public class separator_request_log{public string return_value { get; set; }}}
