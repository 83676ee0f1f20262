/*
 * Exposes MES endpoints that hand ERP and third-party calls to a different backend service
 * depending on the caller's configuration profile. Before any action runs, the constructor hands
 * Init to the base controller; Init reads the profile from the request and resolves a Factory
 * through a Poly service, storing Profile, Factory, Poly and Lang on the instance. Each action
 * then switches on Profile, opens the matching service in a using block, and writes the result or
 * an error to Response. Profiles with no branch get an error saying the feature is not supported
 * for that profile.
 */
using Apewer;
using Apewer.Web;
using System;
using System.Linq;
using One.MesGroup.Peldanor;
using One.MesGroup.Poly;
using One.MesGroup.Dormevex;
using One.Excel;
using One.MesGroup.Velvetor;
using One.MesGroup.Custom;
using One.MesGroup.VelriVex;
using One.MesGroup.Wellalin;
using One.MesGroup.Jalvirio;

namespace One.MesGroup.Web
{
    /// <summary>
    /// Each request gets its own controller, whose state is filled in by Init; Dispose releases the
    /// Poly service that Init creates.
    /// </summary>
    [Api(Name = "MES")]
    public sealed class MesController : ApiController, IDisposable
    {
        /// <summary>
        /// Profile name taken from the request in Init; every action branches on this exact string,
        /// so a value must match a case label character for character.
        /// </summary>
        public string Profile { get; private set; }

        /// <summary>
        /// Factory resolved from Profile in Init; the return-material branches that use the
        /// Velvetor, VelriVex and Jalvirio services are given it.
        /// </summary>
        public Factory Factory { get; private set; }

        /// <summary>
        /// Created in Init for each request and used there to look up the factory; Dispose releases
        /// it.
        /// </summary>
        public One.MesGroup.Poly.Service Poly { get; private set; }

        /// <summary>
        /// Init is passed to the base constructor as the setup step for this controller; it returns
        /// false and stops the response when the profile is missing or invalid.
        /// </summary>
        public MesController() : base((i) => ((MesController)i).Init())
        {
        }



        public void Dispose()
        {
            RuntimeUtility.Dispose(Poly, false);
        }

        /// <summary>
        /// Language resolved from the request in Init; only the Velvetor return-material service
        /// receives it.
        /// </summary>
        public OneLanguage Lang { get; private set; }
        // 初始化

        bool Init()
        {
            // 语言。
            Lang = OneLanguage.GetInstance(Request);
            // 配置文件
            var text = Request.Parameter("profile");
            // The query or form parameter wins; the header is the fallback and is URL-decoded, so
            // a profile name with non-ASCII characters can be sent percent-encoded.
            if (text.IsEmpty()) text = Request.Headers.GetValue("profile").DecodeUrl();
            if (text.IsEmpty())
            {
                Response.Error("未指定配置文件。");
                ApiUtility.StopReturn(Response);
                return false;
            }
            Profile = text;
            // 获取工厂。
            Poly = new One.MesGroup.Poly.Service();
            // The returned factory is tested with the Factory type's own boolean conversion; a
            // failing result is reported as an invalid profile.
            var factory = Poly.GetFactoryByProfile(text);
            if (!factory)
            {
                Response.Error("配置文件【" + text + "】无效。");
                ApiUtility.StopReturn(Response);
                return false;
            }
            Factory = factory;
            return true;
        }

        [Caption("列出仓库")]
        public void ListErpStock()
        {
            var username = Request.Parameter("username");
            switch (Profile)
            {
                case "talbenix":
                case "taltevel":
                case "obnonor":
                case "龙启测试":
                case "龙嘉测试":
                case "宇辉测试":
                    {
                        using (var erp = new ErpSource())
                        {
                            // The organization found for the profile scopes the stock query
                            // through its id.
                            var organization = erp.GetOrganization(Profile);
                            var locations = erp.ListStock(organization.id);
                            var list = locations.Select(x => new { v = x.id.ToString(), t = x.name });
                            Response.Set(list.ToArray());
                        }
                    }
                    break;
                case "norvanix":
                    {
                        using (var erp = new Dormevex.ErpService(Profile))
                        {
                            var locations = erp.ListLocation(username);
                            // The value joins warehouse id and location group with "|", e.g.
                            // "W01|G2"; ListErpLocation splits it back apart.
                            var list = erp.GroupLocation(locations).Select(x =>
                                new { v = $"{x.WAREHOUSE_ID}|{x.LOCATION_GROUP}", t = $"{x.WAREHOUSE_DESC} - {x.LOCATION_GROUP_DESC}" });
                            Response.Set(list.ToArray());
                        }
                    }
                    break;

                default:
                    Response.Error($"【{Profile}】暂未支持 ERP 对接。");
                    break;

            }
        }


        [Caption("列出库位")]
        public void ListErpLocation()
        {
            // 参数。
            var stock = Request.Parameter("stock");
            var username = Request.Parameter("username");
            if (stock.IsEmpty()) { Response.Error("未指定仓库。"); return; }
            // 分支。
            switch (Profile)
            {

                case "talbenix":
                case "taltevel":
                case "obnonor":
                case "龙启测试":
                case "龙嘉测试":
                case "宇辉测试":
                    {
                        using (var erp = new ErpSource())
                        {
                            erp.GetOrganization(Profile);
                            // In this branch "stock" is a numeric id taken from ListErpStock's "v"
                            // value.
                            var locations = erp.ListLocation(stock.Int64());
                            var list = locations.Select(x => new { v = x.bin.ToString(), p = x.warehouse.ToString(), t = x.binname });
                            Response.Set(list.ToArray());
                        }
                    }
                    break;
                case "norvanix":
                    {
                        using (var erp = new Dormevex.ErpService(Profile))
                        {
                            // Reverses the composite key from ListErpStock: "W01|G2" gives stockid
                            // "W01" and bin "G2"; with no "|" both First and Last return the whole
                            // string.
                            var values = stock.Split("|");
                            var stockid = values.First();
                            var bin = values.Last();
                            var locations = erp.ListLocation(username, stockid, bin);
                            // p echoes the full composite key instead of a single warehouse id, so
                            // the client can match bins to the entry it picked.
                            var list = locations.Select(x => new { v = x.LOCATION_NO, p = stock, t = $"{x.LOCATION_NO} {x.LOCATION_DESC}" });
                            Response.Set(list.ToArray());
                        }
                    }
                    break;

                default:
                    Response.Error($"【{Profile}】暂未支持 ERP 对接。");
                    break;

            }
        }


        [Caption("列出订单")]
        public void ListErpOrder()
        {
            var username = Request.Parameter("username");
            if (Profile == "norvanix")
            {
                using (var erp = new Dormevex.ErpService(Profile))
                {
                    Json json = erp.ListOrder(username);
                    Response.Set(json);
                }
            }
            else
            {
                Response.Error($"【{Profile}】暂未支持 ERP 对接。");
            }
        }

        [Caption("列出 ERP 业务员")]
        public void ListErpSalesman()
        {
            switch (Profile)
            {
                case "talbenix":
                case "龙启测试":
                case "taltevel":
                case "龙嘉测试":
                case "obnonor":
                case "宇辉测试":
                    {
                        using (var erp = new ErpSource())
                        {
                            var organization = erp.GetOrganization(Profile);
                            var rcvs = erp.ListOperators(organization.id);
                            // Operators are grouped by ID so an ID that occurs more than once
                            // yields one entry, named after the first record; a null first record
                            // gives an empty name.
                            var list = rcvs.Group(x => x.ID).Select(x => new { v = x.Key.ToString(), t = x.Value.First()?.Name ?? "" });
                            Response.Set(list.ToArray());
                        }
                    }
                    break;

                default:
                    Response.Error($"【{Profile}】暂未支持 ERP 对接。");
                    break;

            }
        }


        [Caption("列出 ERP 入库类型")]
        public void ListErpStockInType()
        {
            switch (Profile)
            {
                case "talbenix":
                case "龙启测试":
                case "taltevel":
                case "龙嘉测试":
                case "obnonor":
                case "宇辉测试":
                    {
                        using (var erp = new ErpSource())
                        {
                            var organization = erp.GetOrganization(Profile);
                            var docs =
                                erp.ListRptDocType(organization.id).Where(x => x.name.Contains("入库")).ToArray();
                            var list = docs.Select(x => new { v = x.id.ToString(), t = x.name });
                            Response.Set(list.ToArray());
                        }
                    }
                    break;

                default:
                    Response.Error($"【{Profile}】暂未支持 ERP 对接。");
                    break;

            }
        }


        [Caption("调用 ERP 入库")]
        public void CallErpStockIn()
        {
            Logger.Write("CallErpStockIn", Profile, Request.Url?.OriginalString, Request.PostText);
            // 参数。
            var user = Request.Parameter("user", "username");
            var stock = Request.Parameter("stock");
            var location = Request.Parameter("location");
            var type = Request.Parameter("type");
            var pallet = Request.Parameter("pallet", "pallet_nbr");
            var doc = Request.Parameter("doc", "doctype");
            var lotNO = Request.Parameter("lotNO");
            switch (Profile)
            {

                case "talbenix":
                case "龙启测试":
                case "taltevel":
                case "龙嘉测试":
                case "obnonor":
                case "宇辉测试":
                    // When no document type is given, the "type" parameter is used instead; the
                    // value is then parsed with Int64 for the ERP call.
                    if(doc.IsEmpty())doc =type;
                    // The salesman may arrive under any of three parameter names.
                    string _hr = Request.Parameter("ywy", "rcv", "salesman");
                    using (var erp = new Peldanor.ErpService(Profile))
                    {
                        erp.RcvRptDoc(pallet, user, _hr, doc.Int64(), lotNO);
                    }
                    break;

                case "norvanix":
                    {
                        using (var erp = new Dormevex.ErpService(Profile))
                        {
                            // The pallet parameter can carry several pallet numbers, split into a
                            // list so one call stocks them all into the same location.
                            var pallets = pallet.SplitValues();
                            var json =erp.StockIn(user, location, pallets);
                            // The ERP's JSON reply becomes the response data directly.
                            Response.Data= json;
                        }
                    }
                    break;


                default:
                    Response.Error($"【{Profile}】暂未支持 ERP 对接。");
                    break;

            }
        }

        [Caption("调用 ERP 退料")]
        public void CallErpReturnMaterial()
        {
            Logger.Write("CallErpReturnMaterial", Profile, Request.Url?.OriginalString, Request.PostText);
            // 参数。
            var backNum = Request.Parameter("backNum");
            var backType = Request.Parameter("backType");
            var workcode = Request.Parameter("workcode");
            // newWorkorder is read for every profile but only the Jalvirio branch passes it on.
            var newWorkorder = Request.Parameter("newWorkorder");
            switch (Profile)
            {

                case "talbenix":
                case "taltevel":
                case "obnonor":
                case "龙启测试":
                case "龙嘉测试":
                case "宇辉测试":
                    {
                        using (var erp = new Peldanor.ErpService(Profile))
                        {
                            // The Peldanor service gets the profile name as its second argument
                            // and ignores the return type and work order.
                            erp.MaterialDeliveryDoc(backNum, Profile);
                        }
                    }
                    break;
                case "telvofen":
                case "丽瀑测试":
                    // The Velvetor service is built from the factory and language resolved in
                    // Init, not from the profile string.
                    using (var erp = new Velvetor.ErpService(Factory, Lang))
                    {
                        erp.CreatRecedeIssueDocSV(backNum, backType, workcode);
                    }
                    break;
                case "alralor":
                case "晶旭测试":
                    using (var erp = new VelriVex.ErpService(Factory))
                    {
                        erp.MaterialReturnBack(workcode, backNum);
                    }
                    break;
                case "jalvirio":
                case "segtest":
                    using (var erp = new Jalvirio.ErpService(Factory))
                    {
                        erp.OnStockReturn(workcode, backNum, newWorkorder);
                    }
                    break;
                default:
                    Response.Error($"【{Profile}】暂未支持 ERP 对接。");
                    break;

            }
        }

        [Caption("同步母批信息至第三方")]
        public void SyncBatchInfo()
        {
            var data = Request.Data.Object<BatchSyncModel>();

            // The model is converted back to JSON only so it can be written to the console log
            // below.
            Json jjj = Json.From(data, false, -1, false);

            Console.WriteLine("SyncBatchInfo:进来啦");

            Console.WriteLine($"SyncBatchInfo:{jjj}");

            if (Profile == "sylerex")
            {
                using (var w = new Wellalin.Service())
                {
                    w.SyncBatchInfo(data);
                }
            }
            else
            {
                Response.Error($"【{Profile}】暂未支持同步母批信息");
            }
        }


        [Caption("同步物料信息至第三方")]
        public void SyncMaterialInfo()
        {
            var data = Request.Data.Object<MaterialSyncModel>();

            if (Profile == "sylerex")
            {
                using (var w = new Wellalin.Service())
                {
                    w.SyncMaterialInfo(data);
                }
            }
            else
            {
                Response.Error($"【{Profile}】暂未支持同步物料信息");
            }
        }

        [Caption("同步供应商信息至第三方")]
        public void SyncSupplierInfo()
        {
            var data = Request.Data.Object<SupplierSyncModel>();
            if (Profile == "sylerex")
            {
                using (var w = new Wellalin.Service())
                {
                    w.SyncSupplierInfo(data);
                }
            }
            else
            {
                Response.Error($"【{Profile}】暂未支持同步供应商信息");
            }
        }


        [Caption("呼叫Agv叫料")]
        public void CallAgv()
        {
            var data = Request.Data.Object<AgvCallModel>();
            if (Profile == "sylerex")
            {
                using (var w = new Wellalin.Service())
                {
                    var res = w.CallAgv(data, out var backData);
                    // A non-empty message is reported as the error text.
                    if (res.NotEmpty())
                    {
                        Response.Error(res);
                    }
                    // The AGV reply is wrapped under a DATA key and set on the response after the
                    // message check.
                    Response.Set(new { DATA = backData }.Json());
                }
            }
            else
            {
                Response.Error($"【{Profile}】暂未支持AGV叫料功能");
            }


        }
    }
}
