/*
 * Serves the WhSalesReturn actions on top of WhController, whose Wh property supplies the
 * sales-return service: they list head records and returned serials, return the serials on pallets
 * for the current owner, and delete a return record.
 */
using System.Linq;
using Apewer;
using Apewer.Web;
using One.MesGroup;
using One.MesGroup.Poly;
using One.Wms.Wh;

namespace One.Wms.Web
{
    [Api("WhSalesReturn")]
    public class WhSalesReturnController : WhController<WhSalesReturnService>
    {
        private WhSalesReturnService service { get => Wh; }

        /// <summary>
        /// 列出主记录。
        /// </summary>
        [Caption("列出主记录")]
        public void ListHead()
        {
            Response.CamelSet(Wh.ListHead(), false);
        }

        /// <summary>
        /// 列出子记录。
        /// </summary>
        [Caption("列出已退货的组件信息")]
        public void ListSerial()
        {
            // The head key may arrive as headkey or head.
            string key = Request.Parameter("headkey", "head");
            var list = Wh.ListSerial(key);
            Response.CamelSet(list, false);
        }

        [Caption("组件退货")]
        public string ReturnSerials()
        {
            string palletNbrString = Request.Parameter("pallet_nbr", "pallet");
            string batchKey = Request.Parameter("batchKey");
            string billDate = Request.Parameter("billDate");
            // Pallet numbers arrive one per line in pallet_nbr or pallet and are deduplicated, so
            // a pallet listed twice is returned once, under Owner.Key.
            var palletNbrList = TextUtility.Distinct(palletNbrString.SplitLines());
            var item = Wh.ReturnSerials(Owner.Key, palletNbrList, batchKey, billDate);
            return Response.CamelSet(item, false);
        }

        [Caption("退货完成删除")]
        public string DeleteWhSalesReturn() {
            string key = Request.Parameter("head", "key");
            var result = Wh.DeleteWhSalesReturn(key);
            // Any non-blank text from the service becomes the action result; otherwise null is
            // returned.
            if (!string.IsNullOrWhiteSpace(result)) {
                return result;
            }
            return null;
        }
    }
}
