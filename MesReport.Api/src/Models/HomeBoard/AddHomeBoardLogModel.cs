using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;
namespace Warehouse.Models.HomeBoard{public class AddHomeBoardLogModel{public string Type { get; set; }public string Param { get; set; }public string Message { get; set; }}}
