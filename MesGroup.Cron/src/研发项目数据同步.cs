/*
 * Runs as a scheduled job that copies research project codes and names from an HTTP service into
 * option_source under group code ResearchProject. Only the profiles 英利集团 and 英利集团测试 do any work. A
 * first request reads the status message and the page count. Each page is then fetched, and each
 * item either updates the row with the same code or is inserted, with failures logged and skipped.
 * The number of saved items is logged at the end.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Business;
using One.MesGroup.Option;

namespace One.MesGroup.Cron
{
    [Apewer.Cron(10)]
    public class 研发项目数据同步
    {
        public 研发项目数据同步()
        {
            // Any other profile returns at once, leaving the table untouched.
            switch (OneProgram.ProfileName) //配置名
            {
                case "英利集团":
                    break;
                case "英利集团测试":
                    break;
                default:
                    return;
            }

            // Page 1 is requested only for its message and page fields; the loop below requests
            // page 1 again for its data.
            var searchDataString = GerResearchProject(1);
            if (searchDataString.IsEmpty())
                throw new Exception("查询失败：没有收到 HTTP 响应。");

            Json jsonresult = Json.From(searchDataString);
            if (jsonresult["message"] == "OK")
            {
                int totalCount = 0;
                using (var service = new Service())
                {
                    // The page count is converted from the first response on every iteration. A
                    // count of 0 runs no pages and logs 0 saved.
                    for (int pageindex = 1; pageindex <= Convert.ToInt32(jsonresult["page"]); pageindex++)//插入数据
                    {
                        var pagesearchDataString = GerResearchProject(pageindex);
                        if (pagesearchDataString.IsEmpty())
                            throw new Exception("查询失败：没有收到 HTTP 响应。");

                        Newtonsoft.Json.Linq.JArray data = Newtonsoft.Json.Linq.JArray.Parse(Json.From(pagesearchDataString)["data"].ToString());
                        var record = new OptionSource();
                        foreach (var item in data)
                        {
                            record.Code = Convert.ToString(item["code"]);
                            record.Description = Convert.ToString(item["name"]);
                            record.GroupCode = "ResearchProject";
                            // The whole ResearchProject group is queried again for each item and
                            // matched by Code in memory, so an item inserted earlier in the run is
                            // found as existing.
                            string s1 = "select * from option_source where group_code = 'ResearchProject'";
                            var currentprodectoption = service.Dao.Query<OptionSource>(s1, null).ToList().Find(s => s.Code == record.Code);
                            if (!currentprodectoption.IsNull())
                            {
                                record.Key = currentprodectoption.Key;
                                // An empty result means success. A non-empty one is the error
                                // text, which is logged, and the item is not counted.
                                string updateins = service.Dao.Update(record);
                                if (!updateins.IsEmpty())
                                {
                                    Logger.Write(this, "更新数据失败。", updateins);
                                    continue;
                                }
                            }
                            else
                            {
                                string ins = service.Dao.Insert(record, true);
                                if (!ins.IsEmpty())
                                {
                                    Logger.Write(this, "保存数据失败。", ins);
                                    continue;
                                }
                            }
                         
                            totalCount++;
                        }
                       
                    }
                }
                Logger.Write(this, string.Format("保存成功 {0} 项。", totalCount));
            }
        }
        static string GerResearchProject(object page)
        {
            // The base setting is joined directly with the path, so it needs a trailing slash. For
            // example, page 3 gives the base followed by bd_defdoc6/3/.
            var url = string.Format("{0}bd_defdoc6/{1}/", OneProgram.Settings("ncc-defdoc-url") ?? "http://203.0.113.69:9922/", page);
            var request = new Apewer.Network.HttpClient
            {
                Url = url,
                Method = Apewer.Network.HttpMethod.Post,
                RequestContentType = "application/x-www-form-urlencoded; charset=utf-8",
                RequestHeaders = new Apewer.StringPairs() { },
                Timeout = 5000,
            };
            // Send returns the failure instead of throwing it, and rethrowing here ends the whole
            // run.
            var exception = request.Send(true);    // 发送请求（同步）。
            if (exception != null)
                throw exception;
            return request.ResponseData.Text();
        }
    }
}
