/*
 * Exposes the Poly API actions that read and write factories, sources, variables, MBOM records,
 * device status and type records, EL records and images, batches, shifts and defect categories.
 * Most actions pass a lambda to Mes, which hands it a service object. The lambda returns null when
 * the work is done, or a text message saying why the request was rejected, and that string becomes
 * the action's result. The factory, source and variable actions skip Mes and call the static Poly
 * helpers directly, using the controller's Factory. The device status and device type batch writes
 * check every incoming element before they touch storage, so one bad element rejects the whole
 * request.
 */
using Apewer;
using Apewer.Network;
using Apewer.Web;
using One.MesFactory;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;
using static One.OneExtensions;

namespace One.MesSync {

    [Api("Poly")]
    public sealed class PolyController : ControllerBase {

        [Caption("初始化。")]
        public string Init() {
            // The lambda does no work and returns null, so the outcome of this action comes from
            // Mes alone.
            return Mes(service => {
                return null;
            });
        }

        public string ListFactory() {
            return Response.Set(Poly.ListFactory());
        }

        public string GetFactory() {
            // The sanitized key takes precedence. If both key and profile are supplied, profile is
            // ignored. If neither is usable, a message is returned instead of data.
            var key = Request.Parameter("key").SafeKey();
            if (key.NotEmpty()) {
                var by = Poly.GetFactoryByKey(key);
                return Response.Set(by);
            }
            var profile = Request.Parameter("profile");
            if (profile.NotEmpty()) {
                var by = Poly.GetFactoryByProfile(profile);
                return Response.Set(by);
            }
            return "未指定有效参数。";
        }
        public string GetSource() {
            // Only a key is accepted here. There is no profile fallback as there is in GetFactory.
            var key = Request.Parameter("key").SafeKey();
            if (key.NotEmpty()) {
                var by = Poly.GetSource(key);
                return Response.Set(by);
            }
            return "未指定有效参数。";
        }

        public string ListVariable() {
            // Unlike ListFactory, the value returned by Response.Set is discarded and null is
            // returned, so the list travels only in the response.
            var list = Poly.ListVariable(Factory);
            Response.Set(list);
            return null;
        }

        public string GetVariable() {
            var field = Request.Parameter("field", "name");
            var by = Poly.GetVariable(Factory, field);
            // When no variable is found, by is null. Both entries are then written as null and the
            // action still reports no error.
            Response.Data["field"] = by?.Field;
            Response.Data["value"] = by?.Value;
            return null;
        }

        public string SetVariable() {
            var field = Request.Parameter("field", "name");
            // An empty field is rejected before any write is attempted.
            if (field.IsEmpty()) {
                return "没有指定变量字段。";
            }
            var value = Request.Parameter("value");
            // A non-empty message from SetVariable means the write failed, so it is returned
            // before the read-back.
            var message = Poly.SetVariable(Factory, field, value);
            if (message.NotEmpty()) {
                return message;
            }
            // The variable is read back after the write, so the response carries what Poly now
            // returns for the field rather than echoing the submitted value.
            var by = Poly.GetVariable(Factory, field);
            Response.Data["field"] = field;
            Response.Data["value"] = by?.Value;
            return null;
        }

        // 实时MBOM

        [Caption("保存MES账号")]
        public string SaveAccount() {
            return Mes(service => {
                // The request is bound to an Account model, and SaveAccount's null-or-message
                // result is passed straight through.
                var account = Model<Account>();
                return service.SaveAccount(account);
            });
        }

        [Caption("列出所有 MBOM 记录。")]
        public string ListMBom() {
            return Mes(service => {
                var list = service.ListMBom();
                return Response.Set(list);
            });
        }

        [Caption("列出指定工单的 MBOM 记录")]
        public string GetMBom() {
            return Mes(service => {
                var workorder = Request.Parameter("workorder");
                // The check is against null only, so an empty workorder value is not caught here
                // and is handed to GetMBom.
                if (workorder == null) {
                    return "没有指定工单号。";
                }
                var list = service.GetMBom(workorder);
                return Response.Set(list);
            });
        }

        [Caption("保存 MBOM 记录。")]
        public string SaveMBom() {
            return Mes(service => {
                // Request.Data is tested through its boolean conversion, so an absent or unusable
                // body is rejected before any parsing.
                if (!Request.Data) {
                    return "请求无效。";
                }
                MBom[] array = null;
                // Array elements are accepted as parsed. The Flag check below applies only when a
                // single object is sent.
                if (Request.Data.IsArray) {
                    array = Request.Data.Array<MBom>();
                    if (array.IsEmpty()) {
                        return "MBOM 记录无效。";
                    }
                }
                else if (Request.Data.IsObject) {
                    var get = Request.Data.Object<MBom>();
                    // A single record is accepted only when its Flag equals 1. For example, an
                    // object with Flag 0 is rejected with the invalid-record message.
                    if (get == null || get.Flag != 1) {
                        return "MBOM 记录无效。";
                    }
                    array = new MBom[] { get };
                }
                // This also catches a body that is neither an array nor an object, which leaves
                // array null.
                if (array == null || array.Length < 1) {
                    return "未指定 MBOM 记录。";
                }
                return service.Save(array);
            });
        }

        [Caption("删除 MBOM 记录")]
        public string DeleteMBom() {
            return Mes(service => {
                // GET
                if (Request.Method == HttpMethod.GET) {
                    // For GET, the key comes straight from the request parameter and is not passed
                    // through SafeKey, unlike the batch path below.
                    var key = Request.Parameter("key");
                    if (key.IsEmpty()) {
                        return "未指定要删除的记录。";
                    }
                    return service.Delete(key);
                }
                // POST
                if (Request.Method == HttpMethod.POST) {
                    var data = Request.Data;
                    if (data == null) {
                        return "请求中的 data 属性无效。";
                    }
                    if (data.IsObject) {
                        // 单条
                        var key = Request.Parameter("key");
                        if (key.IsEmpty()) {
                            return "未指定单条记录。";
                        }
                        return service.Delete(key);
                    }
                    if (data.IsArray) {
                        // 批量
                        foreach (var item in data.GetItems()) {
                            if (item) {
                                // A non-string value becomes null through the as cast before
                                // SafeKey is applied.
                                var key = (item.Value as string).SafeKey();
                                if (key.NotEmpty()) {
                                    var message = service.Delete(key);
                                    if (message.NotEmpty()) {
                                        return "删除 " + key + " 失败：" + message;
                                    }
                                }
                            }
                        }
                        return null;
                    }
                    // Reached when the POST body is neither an object nor an array.
                    return "无法从请求体中获取记录主键。";
                }
                // Only GET and POST are handled. Any other method gets this message.
                return "请求使用了不支持的 HTTP 方法。";
            });
        }

        [Caption("列出最后状态")]
        public string LastDeviceStatus() {
            return Mes(svc => {
                // Each entry from DeviceStatusInProgress is wrapped in an anonymous object, so
                // every response item has the shape { Key: value }.
                var list = svc.DeviceStatusInProgress().Select(x => new { Key = x }).ToArray();
                Response.Set(list);
                return null;
            });
        }

        [Caption("列出最新的记录")]
        public string MaxDeviceStatus() {
            return Mes(svc => {
                var list = svc.MaxDeviceStatus();
                Response.Set(list);
                return null;
            });
        }

        [Caption("添加记录")]
        public string AddDeviceStatus() {
            return Mes(svc => {
                var json = Request.Data;
                if (!json) {
                    return "请求无效。";
                }
                // 单个记录
                if (json.IsObject) {
                    var record = json.Object<DeviceStatus>();
                    // A single record must carry a device Code before it is inserted through
                    // svc.Source.
                    if (record.Code.IsEmpty()) {
                        return "设备代码无效。";
                    }
                    return svc.Source.Insert(record);
                }
                // 批量记录
                if (json.IsArray) {
                    var array = json.Array<DeviceStatus>();
                    if (array.IsEmpty()) {
                        return "数组无效。";
                    }
                    // Every element is checked before any insert. The first element with an empty
                    // Code is echoed in Response.Data and its Key is quoted in the message, so
                    // nothing is written.
                    foreach (var record in array) {
                        if (!record) {
                            return "数组中存在无效的元素。";
                        }
                        if (record.Code.IsEmpty()) {
                            Response.Data = Json.From(record);
                            return "数组中存在设备代码无效的元素（Key = " + record.Key + "）。";
                        }
                    }
                    // 批量插入
                    try {
                        // A bulk copy is tried first. If it throws, the exception type and message
                        // are logged, and control falls through to the one-by-one insert below.
                        svc.Source.BulkCopy(array);
                        return null;
                    }
                    catch (Exception fa) {
                        Logger.Write("AddDeviceStatus", $"批量插入 {array.Length} 条记录失败。", fa.GetType().Name, fa.Message);
                    }
                    // 逐条插入
                    foreach (var record in array) {
                        var message = svc.Source.Insert(record);
                        if (message.NotEmpty()) {
                            return message;
                        }
                    }
                    return null;
                }
                return "请求无效。";
            });
        }

        [Caption("更新记录")]
        public string UpdateDeviceStatus() {
            return Mes(svc => {
                var json = Request.Data;
                if (!json) {
                    return "请求无效。";
                }
                // 单个记录
                if (json.IsObject) {
                    var record = json.Object<DeviceStatus>();
                    if (record.Code.IsEmpty()) {
                        return "设备代码无效。";
                    }
                    return svc.Source.Update(record);
                }
                // 批量记录
                if (json.IsArray) {
                    var array = json.Array<DeviceStatus>();
                    if (array.IsEmpty()) {
                        return "数组无效。";
                    }
                    // The same all-or-nothing validation as AddDeviceStatus runs before any
                    // update.
                    foreach (var record in array) {
                        if (!record) {
                            return "数组中存在无效元素。";
                        }
                        if (record.Code.IsEmpty()) {
                            Response.Data = Json.From(record);
                            return "数组中存在设备代码无效的元素（Key = " + record.Key + "）。";
                        }
                    }
                    // 逐条更新
                    foreach (var record in array) {
                        var message = svc.Source.Update(record);
                        if (message.NotEmpty()) {
                            return message;
                        }
                    }
                    return null;
                }
                return "请求无效。";
            });
        }

        [Caption("添加设备类型记录")]
        public string SaveDeviceType() {
            return Mes(svc => {
                // Only POST is accepted, and the body must be a non-empty array of DeviceType
                // records.
                if (Request.Method != HttpMethod.POST) {
                    return "请求方法不支持。";
                }
                if (!Request.Data) {
                    return "请求无效。";
                }
                if (!Request.Data.IsArray) {
                    return "请求 Data 不是数组。";
                }
                var array = Request.Data.Array<DeviceType>();
                if (array.IsEmpty()) {
                    return "数组无效。";
                }
                // The existing DeviceType keys are loaded once, with duplicates removed, before
                // any write. This set decides between update and insert below.
                var real = TextUtility.Distinct(svc.Dao.List<DeviceType>().Select(x => x.Key));
                foreach (var record in array) {
                    if (!record) {
                        return "数组中存在无效元素。";
                    }
                    if (record.Code.IsEmpty()) {
                        Response.Data = Json.From(record);
                        return "数组中存在 Code 无效的元素。";
                    }
                }
                foreach (var record in array) {
                    // A record whose Key is already stored is updated, and any other record is
                    // inserted. For example, with stored keys {A, B}, incoming A is updated and C
                    // is inserted. The key set is not refreshed during the loop, so two incoming
                    // records sharing a new key both take the insert path.
                    var ex = real.Contains(record.Key) ? svc.Source.Update(record) : svc.Source.Insert(record);
                    // On the first failing write, the offending record is echoed in Response.Data
                    // and its message is returned. Earlier writes are kept.
                    if (!ex.IsEmpty()) {
                        Response.Data = Json.From(record);
                        return ex;
                    }
                }
                return null;
            });
        }

        // 报工

        public string MaxEl() {
            return Mes(svc => {
                var record = svc.MaxEl(Profile);
                var has = record != null;
                // The response always contains has. With no record, key and serial_nbr are null
                // and aiid is 0, so callers must check has before using the other fields.
                var data = new { has, key = has ? record.Key : null, aiid = has ? record.aiid : 0, serial_nbr = has ? record.serial_nbr : null };
                Response.Data = Json.From(data);
                return null;
            });
        }

        public string InsertEl() {
            return Mes(svc => {
                // The body is bound as an array of El records. An empty array returns an empty
                // string without calling InsertEl.
                var array = Model<El>();
                if (array.IsEmpty()) {
                    return "";
                }
                foreach (var el in array) {
                    // Each record is stamped with the current Profile, and el_visit is derived
                    // from el_stamp before the batch is inserted.
                    el.Profile = Profile;
                    el.el_visit = el.el_stamp.DateTime();
                }
                return svc.InsertEl(array);
            });
        }

        public string ElImgStatus1() {
            return Mes(svc => {
                // The service result for the current Profile, with a fixed second argument of
                // 1000, is serialized into Response.Data, and null is returned.
                var json = Json.From(svc.ElImgStatus1(Profile, 1000));
                Response.Data = json;
                return null;
            });
        }

        public string UploadEl() {
            // This action runs outside Mes until the image status is recorded, so the parameter
            // and file checks return without any service call.
            var aiid = Request.Parameter("aiid").Int64();
            if (aiid < 1) {
                return "没有指定 aiid 参数。";
            }
            // The file arrives as a base64 string in the data member base64 and must decode to at
            // least one byte.
            var base64 = Request.Data["base64"];
            var bytes = BytesUtility.FromBase64(base64);
            if (bytes == null || bytes.Length < 1) {
                return "文件为空。";
            }
            var ext = Request.Parameter("ext");
            var urlpath = OneFiles.Upload(bytes, ext, 600000);
            // When the upload yields no path, status 3 is recorded for the aiid, the result of
            // that call is discarded, and the failure message is returned instead.
            if (urlpath.IsEmpty()) {
                Mes(svc => {
                    return svc.SetElImg(Profile, aiid, 3);
                });
                return "保存文件失败。";
            }
            // On a successful upload, status 2 is recorded together with the returned path.
            // IgnoreEl records the same status 3 as a failed upload.
            return Mes(svc => {
                return svc.SetElImg(Profile, aiid, 2, urlpath);
            });
        }

        public string IgnoreEl() {
            return Mes(svc => {
                var aiid = Request.Parameter("aiid").Int64();
                if (aiid < 1) {
                    return "没有指定 aiid 参数。";
                }
                return svc.SetElImg(Profile, aiid, 3);
            });
        }

        // 母批

        [Caption("保存母批")]
        public string SaveBatch() {
            return Mes(svc => {
                var workorder = Request.Parameter("workorder");
                // The batches member of the body is bound to Batch models. The workorder is passed
                // on as read, with no check here.
                var batches = Model<Batch>("batches");
                return svc.SaveBatch(Profile, workorder, batches);
            });
        }

        [Caption("查询母批表中的所有工单号")]
        public void QueryBatchWorkorders() {
            Mes(svc => {
                // The assignment stores the workorder list in Response.Data. Its value, converted
                // to string, becomes the lambda's result. The action returns void, so Mes's result
                // is discarded.
                return (string)(Response.Data = Json.From(svc.QueryBatchWorkorders(Profile)));
            });
        }

        // 班次

        [Caption("保存班次")]
        public string SaveShift() {
            return Mes(svc => {
                // The body is bound to a Shift model and saved under the current Profile, and the
                // service's message is returned.
                return svc.SaveShift(Profile, Model<Shift>());
            });
        }

        // 不良品

        [Caption("保存不良大类")]
        public string SaveDefectGroup() {
            // Each defect save binds the body to its own model, passes it with Profile to the
            // matching service method, and returns that method's message as is.
            return Mes(svc => {
                return svc.SaveDefectGroup(Profile, Model<DefectGroup>());
            });
        }

        [Caption("保存不良小类")]
        public string SaveDefectType() {
            return Mes(svc => {
                return svc.SaveDefectType(Profile, Model<DefectType>());
            });
        }

        [Caption("保存不良站点")]
        public string SaveDefectProcess() {
            return Mes(svc => {
                return svc.SaveDefectProcess(Profile, Model<DefectProcess>());
            });
        }

    }

}
