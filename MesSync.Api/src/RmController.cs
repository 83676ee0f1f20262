/*
 * Serves an API controller for raw-material data. The task actions read the "key" and "msg"
 * request parameters and pass them to the begin, finish, cancel and fail calls on RtService. The
 * generator actions read the rm_ tables, keep only rows whose _flag is 1, and map them to Level 4
 * records: suppliers, part attributes, parts and material attribute values. They return a message
 * string when something fails, and otherwise put the records into the response.
 */
using Apewer;
using Apewer.Network;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup.Business;
using One.MesLevel4;
using One.MesMain;
using One.Wms;
using One.Wms.Rm;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static One.OneExtensions;

namespace One.MesSync {

    [Api("Rm")]
    public class RmController : ControllerBase {

        [Caption("获取所有需要同步的指定任务")]
        public string TaskList() {
            return Rm(service => {
                // The handler parameter is required. When it is empty, a message comes back and
                // GetRmTasksByHandler is never called.
                var handler = Request.Parameter("handler");
                if (handler.IsEmpty()) {
                    return "未指定要获取记录的类型。";
                }
                var array = service.GetRmTasksByHandler(handler, Profile);
                return Response.Set(array);
            });
        }

        [Caption("任务标记开始")]
        public string TaskBegin() {
            return Rm(service => {
                var key = Request.Parameter("key");
                // Begin gets the key together with the literal "RmApi". Finish takes only the key.
                return service.RtService.Begin(key, "RmApi");
            });
        }

        [Caption("任务标记完成")]
        public string TaskFinish() {
            return Rm(service => {
                var key = Request.Parameter("key");
                return service.RtService.Finish(key);
            });
        }

        [Caption("任务标记取消")]
        public string TaskCancel() {
            return Rm(service => {
                var key = Request.Parameter("key");
                // Cancel and Fail both take a msg as well as the key. The msg is passed on as
                // read, even when it is empty.
                var msg = Request.Parameter("msg");
                return service.RtService.Cancel(key, msg);
            });
        }

        [Caption("任务标记失败")]
        public string TaskFail() {
            return Rm(service => {
                var key = Request.Parameter("key");
                var msg = Request.Parameter("msg");
                return service.RtService.Fail(key, msg);
            });
        }

        #region 物料相关生成

        /// <summary>
        /// Works in two passes. The first builds one master record per company code, and the first
        /// supplier seen for a code sets its description. The second pass looks up each supplier's
        /// material type and sets flags on that shared record. For example, two suppliers of
        /// company X whose types map to "cell" and "glass" give a single X record with both
        /// v_flag_cell and v_flag_glass set to 1.
        /// </summary>
        [Caption("生成 Level 4 库中定义的供应商")]
        public string GenMasterSupplier() {
            // Only suppliers with a Company that has a code are kept. Several suppliers of one
            // company collapse into a single master record, keyed by that company code.
            var suppliers = Poly.Business.ListSupplier(false, true);
            suppliers = suppliers.Where(x => x.Company && x.Company.Code.NotEmpty()).ToArray();
            if (suppliers.Length < 1) {
                return "原料仓库中未定义供应商。";
            }
            var dic = new Dictionary<string, master_supplier>();
            foreach (var supplier in suppliers) {
                var code = supplier.Company.Code;
                if (!dic.ContainsKey(code)) {
                    var item = new master_supplier();
                    item.supplier_code = code;
                    item.descriptions = supplier.Company.Name;
                    item.active_flag = 1;
                    dic.Add(code, item);
                }
            }
            // matTypes is filled inside the lambda through the closure. The lambda returns null
            // when it succeeds, so a non-empty message means the type table was empty or could not
            // be read.
            TextSet matTypes = null;
            {
                var message = Rm(rm => {
                    // 材料类型
                    var map = rm.Source.Dictionary("select _key, code from rm_material_type where _flag = 1", x => x == null ? null : x.ToString(), x => x == null ? null : x.ToString());
                    if (map.Count < 1) {
                        return "原料仓库中未定义物料类别。";
                    }
                    matTypes = new TextSet(map);
                    return null;
                });
                if (message.NotEmpty()) {
                    return message;
                }
            }
            // 转换属性。
            foreach (var mbomSupplier in suppliers) {
                var master = dic[mbomSupplier.Company.Code];
                // This lookup assumes every supplier Type is a key of rm_material_type where _flag
                // is 1.
                var material = matTypes[mbomSupplier.Type];
                // The code is lowercased before the match, so case does not matter. Several
                // aliases set the same flag, such as "bks" and "bksheet". A code that matches no
                // case sets no flag, but its supplier's record is still returned with active_flag
                // 1.
                switch (material.Lower()) {
                    case "cell": master.v_flag_cell = 1; break;
                    case "bks":
                    case "bksheet": master.v_flag_bks = 1; break;
                    case "eva2":
                    case "eva": master.v_flag_eva = 1; break;
                    case "glass": master.v_flag_glass = 1; break;
                    case "hulian": master.v_flag_hulian = 1; break;
                    case "huiliu": master.v_flag_huiliu = 1; break;
                    case "jbox":
                    case "jxh": master.v_flag_jbox = 1; break;
                    case "glue": master.v_flag_glue = 1; break;
                    case "frame":
                    case "lframe":
                    case "sframe": master.v_flag_frame = 1; break;
                    case "solder": master.v_flag_solder = 1; break;
                    case "abglue": master.v_flag_abglue = 1; break;
                    case "frameglue": master.v_flag_frameglue = 1; break;
                    case "jboxglue": master.v_flag_jboxglue = 1; break;
                    case "isolatingbar": master.v_flag_isolatingbar = 1; break;
                }
            }
            // There is one element per distinct company code, in no order this code defines.
            var result = dic.Values.ToArray();
            // Here the return value of Response.Set is discarded and null is returned after the
            // array is placed in the response.
            Response.Set(result);
            return null;
        }

        [Caption("生成 Level 4 库中定义的物料属性字段")]
        public string GenDfPartAttr() {
            // Gives one row per flagged attribute, with its type's code and name beside the
            // attribute's own code, name and status. Fill matches the column aliases to the
            // df_part_attr members.
            return Rm(rm => {
                // Because of the mt._flag filter, this left join acts like an inner join:
                // attributes whose type is missing or not flagged are dropped.
                using (var query = rm.Source.Query(@"
select
    mt.code as part_type,
    mt.name as descriptions,
    mta.code as attr_code,
    mta.name as attr_name,
    mta.status as active_flag
from rm_material_type_attribute mta
left join rm_material_type mt on mta.materialtypeid = mt._key
where mta._flag = 1 and mt._flag = 1
")) {
                    if (!query.Success) {
                        return query.Message;
                    }
                    var arr = query.Fill<df_part_attr>();
                    return Response.Set(arr);
                }
            });
        }

        public string GenMasterPart() {
            return Rm(rm => {
                // The code column is aliased "bom_port_nbr", and the loop reads it back by that
                // exact name. Renaming one side without the other would make that read not match.
                // The unit join and its filter are commented out, so unit is not filled.
                using (var query = rm.Source.Query(@"
select
    m.code as bom_port_nbr,
    mt.code as part_type,
    m.description as descriptions,
    m.status as active_flag,
    --o.remark as unit,
    m.createtime as createtime
from rm_material m
left join rm_material_type mt on m.materialtypeid = mt._key
-- left join rm_options o on o._key = m.unit
where m._flag = 1 and mt._flag = 1 -- and o._flag = 1
")) {
                    if (!query.Success) {
                        return query.Message;
                    }
                    var c = query.Rows;
                    // The list is presized to the row count, and exactly one part is added per
                    // row.
                    var r = new List<master_part>(c);
                    for (int i = 0; i < c; ++i) {
                        var time = query.DateTime(i, "createtime");
                        // A null createtime gives a stamp of 0, and then row.stamp is left at its
                        // default.
                        var stamp = time == null ? 0 : time.Value.Stamp();
                        var row = new master_part();
                        row.bom_part_nbr = query.Text(i, "bom_port_nbr");
                        row.part_type = query.Text(i, "part_type");
                        row.descriptions = query.Text(i, "descriptions");
                        // The active_flag text is converted with Byte() and not read as a number
                        // column.
                        row.active_flag = query.Text(i, "active_flag").Byte();
                        if (stamp != 0) { row.stamp = stamp; }
                        r.Add(row);
                    }
                    return Response.Set(r);
                }
            });
        }

        public string GenConfigMatAttr() {
            return Rm(rm => {
                // Gives one row per attribute value, joined to its material code, material type
                // code and attribute code. If any of the material, type or attribute is unflagged
                // or missing, the _flag filter drops the value.
                using (var query = rm.Source.Query(@"
select
    m.code as part_nbr,
    mt.code as part_type,
    mta.code as attr_code,
    ma.attrvalue as attr_value,
    ma.attrvaluecode as attr_valuecode
from rm_material_attribute ma
left join rm_material m on m._key = ma.materialid
left join rm_material_type mt on mt._key = m.materialtypeid
left join rm_material_type_attribute mta on mta._key = ma.attributeid
where ma._flag = 1 and m._flag = 1 and mt._flag = 1 and mta._flag = 1
")) {
                    if (!query.Success) {
                        return query.Message;
                    }
                    var arr = query.Fill<config_mat_attr>();
                    return Response.Set(arr);
                }
            });
        }

        [Caption("列出玻璃物料")]
        public string ListGlassMaterial() {
            // Unlike the other generators, this one uses RmMaterialService directly and not the Rm
            // lambda. The using block disposes the service after Response.Set has produced the
            // return value.
            using (var service = new RmMaterialService()) {
                var data = service.ListGlassMaterial(Profile);
                return Response.Set(data);
            }
        }

        #endregion

    }

}
