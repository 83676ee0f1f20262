/*
 * Exposes two POST report endpoints that fetch multiple-test detail rows through one shared
 * data-access object. QueryData forwards an untyped parameter object to the pallet stock query and
 * returns that result as JSON without changing it. QueryDataNew takes a typed search model and
 * runs the newer query. It then turns each returned record into an anonymous object whose property
 * names are the report's Chinese column headers. The rows are wrapped under a list property in the
 * base controller's Success response. Both actions depend only on the single data-access field
 * below.
 */
using System.Collections.Generic;
using Apewer.AspNetBridge;
using System.Dynamic;
using Warehouse.WebApi.Model;

namespace SelvaNor.WebApi.Report
{
    /// <summary>
    /// The Route attributes on the actions are joined to this prefix. The endpoints are therefore
    /// reached as api/MultipleTestDetail/QueryData and api/MultipleTestDetail/QueryDataNew.
    /// </summary>
    [RoutePrefix("api/MultipleTestDetail")]
    public class MultipleTestDetailController : Warehouse.WebApi.BaseController
    {

        /// <summary>
        /// This object is created once per controller object and used by both actions. Changing how
        /// it queries affects both endpoints at once.
        /// </summary>
        Warehouse.DAL.MultipleTest.MultipleTest multipletest = new Warehouse.DAL.MultipleTest.MultipleTest();
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="para">查询参数</param>
        /// <returns></returns>
        [Route("QueryData"), HttpPost]
        public IHttpActionResult QueryData(dynamic para)
        {
            // The dynamic argument goes to the data layer exactly as received, with no validation
            // or reshaping here. The caller's field names must therefore match what
            // QueryStockInfoByPallet reads. Whatever that method returns is serialized as is by
            // the base controller's Json helper.
            return Json(multipletest.QueryStockInfoByPallet(para));
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="model">查询条件</param>
        /// <returns></returns>
        [Route("QueryDataNew"), HttpPost]
        public IHttpActionResult QueryDataNew(MultipleTestDetailReportSeerchModel model)
        {
            // The typed model replaces the dynamic input used by QueryData. The returned
            // collection is walked with ForEach below, so it must be non-null, or the action fails
            // before any row is built.
            var stockinfo = multipletest.QueryStockInfoByPalletNew(model);
            // The projected rows are held as object because each element is an instance of an
            // anonymous type.
            List<object> list = new List<object>();
            //枚举
            stockinfo.ForEach(x =>
            {
                // Each property name below becomes the key clients read in the response, so
                // renaming one changes the response contract. Some members are read directly: rsh,
                // eff, the three temperature fields, ivfile_path, product_code, the cell part, lot
                // and supplier fields and glass_part_nbr. For these, a null value is written as
                // "-". For example, a record with rsh null and eff "A1" gives rsh "-" and 效率档
                // "A1". Members passed through ToString are written as the text that method
                // returns.
                list.Add(new
                {
                    部门 = x.wks_visit_date.ToString() ?? "-" //数据时间
                                                                                     ,
                    机台 = x.serial_nbr.ToString() ?? "-" //机台号
                                                                             ,
                    站站 = x.wks_id.ToString() ?? "-"
                                                                     ,
                    工单 = x.workorder.ToString() ?? "-" //工单
                                                                           ,
                    cell产品型号 = x.cell_uop.ToString() ?? "-" //Cell UOP
                                                                                 ,
                    cell效率档 = x.cell_eff.ToString() ?? "-" //Cell 效率档
                                                                               ,
                    cell功率档 = x.pmax.ToString() ?? "-" //Cell 功率档
                                                                     ,
                    cell形状档 = x.isc.ToString() ?? "-" //Cell 形状档
                                                                     ,
                    cell开路档 = x.voc.ToString() ?? "-" //Cell 开路档
                                                                     ,
                    cell功率档_MES = x.ipm.ToString() ?? "-" //Cell 功率档_MES
                                                                          ,
                    组件功率档_分选 = x.vpm.ToString() ?? "-" //组件功率档_分选
                                                                          ,
                    fF = x.ff.ToString() ?? "-" //FF
                                                               ,
                    rs = x.rs.ToString() ?? "-" //RS
                                                               ,
                    rsh = x.rsh ?? "-" //RSH
                                                                  ,
                    效率档 = x.eff ?? "-" //效率档
                                                                  ,
                    环境条件_环温 = x.env_temp ?? "-" //环境条件_环温
                                                                                  ,
                    环境条件_表温 = x.surf_temp ?? "-" //环境条件_表温
                                                                                    ,
                    环境条件_温度 = x.temp ?? "-" //环境条件_温度
                                                                           ,
                    iV曲线路径 = x.ivfile_path ?? "-" //IV曲线路径
                                                                                  ,
                    组件型号 = x.product_code ?? "-" //组件型号
                                                                                  ,
                    电池片料号 = x.cell_part_nbr ?? "-" //电池片料号
                                                                                    ,
                    电池片批号 = x.cell_lot_nbr ?? "-" //电池片批号
                                                                                    ,
                    电池chip_供应商代码 = x.cell_supplier_code ?? "-" //电池chip_供应商代码
                                                                                                ,
                    玻璃料号 = x.glass_part_nbr ?? "-" //玻璃料号
                                                                                   ,
                    玻璃chip_供应商代码 = x.glass_supplier_code.ToString() ?? "-" //玻璃chip_供应商代码
                                                                                                   ,
                    eva料号_150um_或150以上 = x.eva_part_nbr.ToString() ?? "-" //eva料号_150um_或150以上
                                                                                             ,
                    eva_chip供应商代码 = x.eva_supplier_code.ToString() ?? "-" //eva_chip供应商代码
                                                                                               ,
                    eva批号 = x.eva_lot_nbr.ToString() ?? "-" //eva批号
                                                                            ,
                    背板料号 = x.bks_part_nbr.ToString() ?? "-" //背板料号
                                                                             ,
                    背板chip_供应商代码 = x.bks_supplier_code.ToString() ?? "-" //背板chip_供应商代码
                                                                                                 ,
                    背板批号 = x.bks_lot_nbr.ToString() ?? "-" //背板批号
                                                                              ,
                    边框料号 = x.frame_part_nbr.ToString() ?? "-" //边框料号
                                                                               ,
                    边框chip_供应商代码 = x.frame_supplier_code.ToString() ?? "-" //边框chip_供应商代码
                                                                                                   ,
                    边框批号 = x.frame_lot_nbr.ToString() ?? "-" //边框批号
                                                                              ,
                    jBOX料号 = x.jbox_part_nbr.ToString() ?? "-" //JBOX料号
                                                                              ,
                    jBOX_chip供应商代码 = x.jbox_supplier_code.ToString() ?? "-" //JBOX_chip供应商代码
                                                                                                  ,
                    jBOX批号 = x.jbox_lot_nbr.ToString() ?? "-" //JBOX批号
                                                                              ,
                    焊料料号 = x.huiliu_part_nbr.ToString() ?? "-" //焊料料号
                                                                               ,
                    焊料chip供应商代码 = x.huiliu_supplier_code.ToString() ?? "-" //焊料chip供应商代码
                                                                                                   ,
                    焊料批号 = x.huiliu_lot_nbr.ToString() ?? "-" //焊料批号
                                                                                ,
                    划料料号 = x.hulian_part_nbr.ToString() ?? "-" //划料料号
                                                                                ,
                    划料chip供应商代码 = x.hulian_supplier_code.ToString() ?? "-" //划料chip供应商代码
                                                                                                   ,
                }); ;
            });
            // The rows are wrapped in an object with a single list property. Clients therefore
            // find the report under list rather than receiving a bare array, and an empty query
            // result still yields an empty list.
            return Success(new { list }, false, false);
        }
    }
}
