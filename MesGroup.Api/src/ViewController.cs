/*
 * Serves the site's view and dashboard endpoints. DataSync checks a sync tool's key and token
 * against Poly.Service, then hands the posted spreadsheet bytes and date parts to
 * Service.SyncDataToLocal. ListResult, GetResult and GetResultJson look up stored result records
 * and the files they point to. The remaining actions query reports or dashboards and put the
 * results on Response. Each action creates its own Service in a using block, so nothing is shared
 * between calls.
 */
using Apewer;
using Apewer.Network;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup.View;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace One.MesGroup.Web {
    // [接口] 站点视图。

    [Caption("视图")]
    [Api("View")]
    public class ViewController : ControllerBase {

        public override void Dispose() {
            base.Dispose();
        }

        // [接口] 同步服务器程序的 EXCEL 结果到 MES 系统

        [Caption("库存数据同步接口", "此 API 仅由同步工具调用")]
        public string DataSync() {
            // Any method other than POST is refused with a message before parameters are read.
            if (Request.Method != HttpMethod.Post) return "仅接收POST方法";
            // The key may arrive under either parameter name and is passed through SafeKey; an
            // empty result is rejected.
            var requestKey = Request.Parameter("sync-key", "key").SafeKey();
            if (requestKey.IsEmpty()) return "未指定同步工具。";
            var requestToken = Request.Parameter("sync-token", "token").SafeKey();
            if (requestToken.IsEmpty()) return "未指定令牌。";
            // The Poly service is used only for the credential check and is disposed before the
            // sync work starts.
            using (var poly = new Poly.Service()) {
                var sync = poly.GetSync(requestKey);
                if (!sync) return "指定的同步工具不存在。";
                // Both tokens are lowered before comparing, so the check ignores case: "AbC"
                // matches "abc".
                if (sync.Token.Lower() != requestToken.Lower()) return "验证令牌失败，拒绝访问。";
            }
            string template = Request.Parameter("template");
            string profile = Request.Parameter("profile");
            string year = Request.Parameter("year");
            string month = Request.Parameter("month");
            string day = Request.Parameter("day");
            string hour = Request.Parameter("hour");
            // The request body is the workbook itself; a zero-length body is rejected.
            byte[] xlsx = Request.PostData;
            if (xlsx.Length == 0) return "文件内容为空";
            using (var service = new Service()) {
                // Date parts are passed on as raw strings, unparsed.
                return service.SyncDataToLocal(xlsx, profile, template, year, month, day, hour);
            }
        }

        // [接口] 列出视图结果

        [Caption("列出视图的文件")]
        public void ListResult() {
            string profile = Request.Parameter("profile");
            string template = Request.Parameter("template");
            // Date parts are converted to integers here, unlike DataSync, which keeps them as
            // strings.
            int year = Request.Parameter("year").Int32();
            int month = Request.Parameter("month").Int32();
            int day = Request.Parameter("day").Int32();
            int hour = Request.Parameter("hour").Int32();
            using (var service = new Service()) {
                Result[] results = service.ListResult(year, month, day, hour, profile, template);
                Response.Set(results);
            }
        }

        // [接口] 通知站点，展示 MES 提供的 EXCEL 结果

        [Caption("获取视图的文件")]
        public ApiModel GetResult() {
            string key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) return new ApiStatusModel(400);
            // 取 MIME 代码
            string type = Request.Parameter("contenttype", "content-type");
            string attach = Request.Parameter("attachment");
            // An attachment name sets the MIME type only when no explicit content type was given;
            // for example, "report.xlsx" maps through NetworkUtility.Mime.
            if (type.IsEmpty() && attach.NotEmpty()) type = NetworkUtility.Mime(attach);
            // Falls back to plain text when neither parameter gives a type.
            if (type.IsEmpty()) type = "text/plain";
            using (var service = new Service()) {
                Result result = service.GetResult(key);
                if (!result) return new ApiStatusModel(404);
                // A record whose file is gone from disk gets the same 404 as a missing record.
                if (!File.Exists(result.FilePath)) return new ApiStatusModel(404);
                var model = new ApiFileModel(result.FilePath);
                model.ContentType = type;
                return model;
            }
        }

        [Caption("获取视图的文件")]
        public string GetResultJson() {
            using (var service = new Service()) {
                var key = Request.Parameter("key").SafeKey();
                if (key.IsEmpty()) {
                    var template = Request.Parameter("template");
                    var profile = Request.Parameter("profile");
                    if (!template.IsEmpty()) {
                        // With no key, results are listed using zero for every date part plus the
                        // profile and template, and the first one's key is used.
                        Result[] results = service.ListResult(0, 0, 0, 0, profile, template);
                        if (results.NotEmpty()) key = results.First(null).Key;
                    }
                    // Reached when neither a key nor a matching template result is available.
                    if (key.IsEmpty()) return "没有指定要获取的视图。";
                }
                Result result = service.GetResult(key);
                if (!result) return "视图不存在。";
                if (!File.Exists(result.FilePath)) return "视图不存在。";
                var file = Apewer.StorageUtility.ReadFile(result.FilePath);
                var text = file.Text();
                // The stored file's text is parsed as JSON and returned through Response.Set.
                var json = Json.From(text);
                return Response.Set(json);
            }
        }
        [Caption("库存时点报表查询api")]
        public string QueryInventoryDetail() {

            // The factory parameter is expected as a JSON array of factory names, for example
            // ["A","B"].
            List<string> factoryname = Json.DeserializeObject<List<string>>(Request.Parameter("factory"));


            using (var service = new Service()) {
                // The report is chosen by its name string, passed alongside the factory filter.
                List<InventoryModel> result = service.QueryInventoryDetail("库存（时点）表", factoryname);
                Response.SetData(result);
            }
            return null;


        }

        [Caption("成品库龄分析日报表查询api")]
        public string QueryProductStockTimeReprt() {

            List<string> factoryname = Json.DeserializeObject<List<string>>(Request.Parameter("factory"));


            using (var service = new Service()) {
                List<CPKLFXRBB> result = service.QueryProductStockTimeReprt("成品库龄分析日报表", factoryname);
                Response.SetData(result);
            }
            return null;


        }
        [Caption("成品库龄分析历史报表查询api")]
        public string QueryProductStockHistoryReprt() {

            List<string> factoryname = Json.DeserializeObject<List<string>>(Request.Parameter("factory"));

            // Dates arrive as a JSON array; they and the factories go to the same report name as
            // the daily query.
            List<DateTime> dates = Json.DeserializeObject<List<DateTime>>(Request.Parameter("dates"));


            using (var service = new Service()) {
                List<CPKLFXRBBHistory> result = service.QueryProductStockHistoryReprt("成品库龄分析日报表", factoryname, dates);

                Response.SetData(result);
            }
            return null;


        }

        [Caption("设备利用率看板查询api")]
        public string EquimentUseRatioKanban() {

            string factoryname = Request.Parameter("factory");

            

            using (var service = new Service()) {
                EquimentUseRatioResponseM result = service.QueryEquimentUseRatioData(factoryname);

                Response.SetData(result);

                // Runs after SetData, so yDatas is added to the data just set, serialized
                // separately as JSON.
                Response.Data.SetProperty("yDatas", result.YDatas.ToJson());
              
            }
            return null;


        }

        [Caption("各基地订单生产情况")]
        public string QueryFactorySaleorderProductionData() {

            using (var service = new Service()) {

                List<viewData> result = service.QueryManagerSynDashboard("高管看板");

                // Only the first view returned is used; an empty list returns a message instead of
                // data.
                if (result.Count > 0) {
                    // 使用Linq的GroupBy方法对customData列表按factoryname属性值分组
                    var groupedData = result[0].CustomData.GroupBy(x => x.factoryname)
                                                  .Select(group => group.ToList())
                                                  .ToList();

                    // 将分组结果转换为List<factorycustomData>形式
                    var finalResult = new List<factorycustomData>();
                    foreach (var group in groupedData) {
                        // Every group has at least one item, so First() gives the factory name
                        // used as the group key.
                        var item = new factorycustomData {
                            key = group.First().factoryname,
                            list = group
                        };
                        finalResult.Add(item);
                    }
                    // 输出分组后的结果
                    Response.SetData(finalResult);
                }
                else {
                    return "没有数据";
                }
            }
            return null;
        }

        [Caption("各基地车间周计划")]
        public string QueryFactoryProductionPlan() {


            using (var service = new Service()) {

                List<viewData> result = service.QueryManagerSynDashboard("高管看板");

                if (result.Count > 0) {

                    // Week labels are rewritten in place with the server's current month before
                    // grouping; for example, in March, weeknum "2" becomes "3月/第2周".
                    int nowMonth = DateTime.Now.Month;
                    foreach (var item in result[0].MountData) {
                        item.weeknum = nowMonth.ToString() + "月/第" + item.weeknum + "周";
                    }

                    // 使用Linq的GroupBy方法对MountData列表按factoryname属性值分组
                    var groupedData = result[0].MountData.GroupBy(x => x.factoryname)
                                                  .Select(group => group.ToList())
                                                  .ToList();

                    // 将分组结果转换为List<factoryMonthData>形式
                    var finalResult = new List<factoryMonthData>();
                    // Same grouping as the order data, applied to the relabelled plan rows.
                    foreach (var group in groupedData) {
                        var item = new factoryMonthData {
                            key = group.First().factoryname,
                            list = group
                        };
                        finalResult.Add(item);
                    }
                    // 输出分组后的结果
                    Response.SetData(finalResult);
                }
                else {
                    return "没有数据";
                }
            }
            return null;
        }

        [Caption("成品库存看板总")]
        public string InventoryOfFinishedProductsAllDashboard() {


            // Dates are a JSON array passed unchanged to the all-factory overload.
            List<DateTime> dates = Json.DeserializeObject<List<DateTime>>(Request.Parameter("dates"));


            using (var service = new Service()) {
                InventoryOfFinishedResponseM result = service.InventoryOfFinishedProductsDashboard(dates);
                Response.SetData(result);
            }
            return null;


        }

        [Caption("成品库存看板-单个")]
        public string InventoryOfFinishedProductsDashboard() {

            string startTime = Request.Parameter("start");

            string endTime = Request.Parameter("end");

            string factory = Request.Parameter("factory");
            List<DateTime> dates = new List<DateTime>();
            // A range is added only when both start and end are present; otherwise the list stays
            // empty. DateTime.Parse throws on unparsable text.
            if (startTime.NotEmpty() && endTime.NotEmpty()) {
                dates.Add(DateTime.Parse(startTime));
                dates.Add(DateTime.Parse(endTime));
            }


            using (var service = new Service()) {
                // The factory overload receives the single factory name and the zero- or two-item
                // date list.
                InventoryOfFinishedSingleResponseM result = service.InventoryOfFinishedProductsDashboard(factory, dates);
                Response.SetData(result);
            }
            return null;


        }
    }
}
