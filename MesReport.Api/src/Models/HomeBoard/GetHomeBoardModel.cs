using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;
namespace Warehouse.Models.HomeBoard{public class GetHomeBoardModel{public string SearchBeginTime { get; set; }public int WorkShopId { get; set; }}}
