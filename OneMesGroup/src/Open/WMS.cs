/*
 * Takes ERP-side requests and writes them into the WMS database. It covers stocks and locations,
 * finished-goods delivery plans with batches and pallets, rework requisitions, raw-material sales,
 * outsourcing material lists, distributed allocations and purchase arrival notices. Each public
 * operation follows the same path: validate the request, read current rows through the private
 * query helpers over WmsDB, then write inside SourceUtility.InTransaction. Some operations report
 * failure as a non-empty returned string and others throw. The Factory given to the constructor
 * supplies the Alias and Profile stamped on new rows. Pallets move between status 2 (selectable)
 * and status 3 (tied to a delivery batch).
 */
using System;
using System.Security;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using One.MesGroup.Open.Models;
using One.MesGroup.Poly;
using One.Wms;
using static One.OneExtensions;
using static Extensions;

namespace One.MesGroup.Open
{
    /// <summary>
    /// One instance holds a Service, a Factory and a database client for its whole life. Dispose
    /// releases the Service and the client but leaves Factory alone, so the caller keeps ownership
    /// of the Factory.
    /// </summary>
    public class WMS : IDisposable
    {
        private Service Poly;
        private Factory Factory;
        /// <summary>
        /// Every query and write in this class goes through this client. The instance takes
        /// ownership of it, and Dispose disposes it.
        /// </summary>
        private Apewer.Source.IDbClient WmsDB;

        /// <summary>
        /// Both arguments are checked before the Service is created, so a null argument throws
        /// before anything needs disposing.
        /// </summary>
        public WMS(Factory factory, Apewer.Source.IDbClient wmsDb)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (wmsDb == null) throw new ArgumentNullException(nameof(wmsDb));
            Poly = new Service();

            WmsDB = wmsDb;
            Factory = factory;
        }
        public void Dispose()
        {
            // Each field is set to null after it is disposed, so a second Dispose call does
            // nothing.
            if (Poly != null) { Poly.Dispose(); Poly = null; }
            if (WmsDB != null) { WmsDB.Dispose(); WmsDB = null; }
        }

        /// <summary>
        /// 对象参数安全校验。
        /// </summary>
        public static void AntiInject(object instance, string fieldName = null, Apewer.ArrayBuilder<object> chain = null)
        {
            // Walks an object graph and applies the string check to every string it reaches.
            // Arrays are walked element by element and other objects through their public instance
            // properties. Null values anywhere in the graph are skipped.
            if (instance == null) return;
            // A string is checked directly and never enters chain, so equal strings in different
            // places are each checked.
            if (instance is string str) { AntiInject(str, fieldName); return; }
            // chain holds the objects on the current path from the root. The outermost call
            // creates it with capacity 256, and recursive calls pass the same builder down.
            if (chain == null) {
                chain = new Apewer.ArrayBuilder<object>(256);
            }
            else {
                // An object already in chain is skipped. This stops the walk on cycles such as
                // A.Child = B and B.Parent = A, which would otherwise recurse without end.
                if (chain.Contains(instance)) { return; }
            }
            chain.Add(instance);
            // Array elements are visited with no field name, so a failing element is reported
            // under the default label instead of a property name.
            if (instance is Array array) { for (int i = 0; i < array.Length; i++) { AntiInject(array.GetValue(i), null, chain); } }
            else { foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty)) { AntiInject(property.GetValue(instance), property.Name, chain); } }
            // The instance is popped once its children are visited, so chain only ever holds
            // ancestors of the object being checked.
            chain.Pop();
        }

        /// <summary>
        /// 字符串参数安全校验。
        /// </summary>
        public static void AntiInject(string value, string fieldName = null)
        {
            // The default label is used only to build the exception text when no field name is
            // passed.
            if (fieldName.IsEmpty()) fieldName = "字段值";
            // Null and empty strings pass without any check.
            if (value.IsEmpty()) return;
            // The checks run in order: single quote, backtick or double quote first, then anything
            // escaping would change, then surrounding whitespace. Each failure throws
            // SecurityException naming the label and the value. For example, "O'Neil" fails this
            // first test.
            if (value.Contains("'") || value.Contains("`") || value.Contains("\"")) throw new SecurityException(fieldName + "【" + value + "】含有无效字符。");
            // The value is rejected when SourceUtility.Escape would alter it, instead of being
            // escaped. Any character that needs SQL escaping therefore stops the request.
            if (Apewer.Source.SourceUtility.Escape(value) != value) throw new SecurityException(fieldName + "【" + value + "】含有需要 SQL 转义的字符。");
            // A value that trimming would change, such as " A01", is rejected here after passing
            // both checks above.
            if (Apewer.TextUtility.Trim(value, true) != value) throw new SecurityException(fieldName + "【" + value + "】首尾含有多余的空字符。");
        }

        /// <summary>
        /// 文本转换为数值。
        /// </summary>
        /// <param name="text">数值形式的文本。可为空。</param>
        /// <param name="fieldName">字段名。用于描述异常。</param>
        /// <exception cref="Exception"></exception>
        decimal ToDec(string text, string fieldName = null)
        {
            // Empty text counts as zero. Other text must parse with decimal.TryParse under the
            // current culture: "12.5" gives 12.5m, while "abc" throws with the field label in the
            // message.
            if (text.IsEmpty()) return 0m;
            if (decimal.TryParse(text, out decimal value)) return value;
            if (fieldName.IsEmpty()) fieldName = "数值";
            throw new Exception("【" + text + "】不是有效的" + fieldName + "。");
        }

        /// <summary>
        /// 文本转换为整数。
        /// </summary>
        /// <param name="text">数值形式的文本。可为空。</param>
        /// <param name="fieldName">字段名。用于描述异常。</param>
        /// <exception cref="Exception"></exception>
        int ToInt(string text, string fieldName = null)
        {
            // Same rules as ToDec but parsed with int.TryParse. "3.0" or "2147483648" fails and
            // throws, and empty text gives 0.
            if (text.IsEmpty()) return 0;
            if (int.TryParse(text, out int value)) return value;
            if (fieldName.IsEmpty()) fieldName = "数值";
            throw new Exception("【" + text + "】不是有效的" + fieldName + "。");
        }

        /// <summary>
        /// Reads the table name from T's TableAttribute. It throws ModelException when T has no
        /// attribute or the name is empty. GetPalletsByCode uses it to build its FROM clause.
        /// </summary>
        private static string Table<T>() where T : class, Apewer.Source.IRecord, new()
        {
            Type type = typeof(T);
            Apewer.Source.TableAttribute info = Apewer.Source.TableAttribute.Parse<T>(true);
            if (info == null) throw new Apewer.Source.ModelException("类型【" + type.Name + "】不是有效的表数据模型。");
            if (info.Name.IsEmpty()) throw new Apewer.Source.ModelException("类型【" + type.Name + "】不包含有效的表名。");
            return info.Name;
        }

        /// <summary>
        /// 转义 SQL 字符串中的值。
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Null becomes "" and any other value is passed through SourceUtility.Escape. Callers
            // place the result inside quotes in SQL text, so a null order number produces the
            // condition ord_no = ''.
            return value == null ? "" : Apewer.Source.SourceUtility.Escape(value);
        }

        #region Stock And Location

        /// <summary>
        /// Adds the stocks whose Code is not yet in rm_stock, then the locations whose stock key
        /// and name pair is not yet in rm_stock_location. Rows that already exist are left as they
        /// are. The whole request is validated first, so a bad entry anywhere throws before any
        /// insert. On success it returns an empty ResponseBase.
        /// </summary>
        public ResponseBase AddStockAndLocation(StockInfoRequest request)
        {
            #region Verify

            // Every stock needs Code, Name and Type, and every location needs StockCode and Name.
            // request.Stocks and request.Locations must both be present for these loops.
            foreach (Stock stock in request.Stocks)
            {
                if (stock.Code.IsEmpty() || stock.Name.IsEmpty())
                {
                    throw new ArgumentException("存在仓库没有编码或者名称");
                }

                if (stock.Type.IsEmpty())
                {
                    throw new ArgumentException("存在仓库没有传递类型字段");
                }
            }

            foreach (Location location in request.Locations)
            {
                if (location.StockCode.IsEmpty() || location.Name.IsEmpty())
                {
                    throw new ArgumentException("存在库位没有所属仓库或者名称");
                }
            }

            #endregion

            List<Stock> addStocks = new List<Stock>();
            List<Location> addLocations = new List<Location>();

            var stocks = QueryDbStocks();
            // Live stocks are keyed by Code, and ToDictionary throws if two live rows share a
            // code. Stocks inserted below are added to the same dictionary so that locations in
            // this request can refer to them.
            var dbStockDictionary = stocks?.ToDictionary(a => a.Code);
            if (!dbStockDictionary.IsNull())
            {
                foreach (Stock inStock in request.Stocks)
                {
                    // A code already in the database is skipped. A code repeated inside the
                    // request passes this test twice, and the second dictionary Add at the end of
                    // the insert loop then throws after the first row was written.
                    if (!dbStockDictionary.ContainsKey(inStock.Code))
                    {
                        addStocks.Add(inStock);
                    }
                }
            }

            if (addStocks.Count() > 0)
            {
                // Stock type options are loaded once and reused for every new stock.
                var stockTypes = QueryStockTypes();

                foreach (var stock in addStocks)
                {
                    RStock newStock = new RStock();
                    newStock.Code = stock.Code;
                    newStock.Name = stock.Name;
                    // The request's type text is mapped to an rm_options key by HandleStockType.
                    // An unrecognised type is stored as "".
                    newStock.Type = HandleStockType(stock.Type, stockTypes);
                    // New stocks start active (Status 1) with creator ERP, and they take the alias
                    // and profile from the Factory.
                    newStock.Status = 1;
                    newStock.Factory = Factory.Alias;
                    newStock.Profile = Factory.Profile;
                    newStock.CreateUserName = "ERP";
                    WmsDB.Insert(newStock);
                    // The location loop below reads this record's Key as the StockId for locations
                    // under the new code.
                    dbStockDictionary.Add(newStock.Code, newStock);
                }
            }

            var locations = QueryDbLocations();
            if (!locations.IsNull())
            {
                foreach (Location inLocation in request.Locations)
                {
                    // The location's stock code is resolved to a stock row key. A code known
                    // neither in the database nor in this request throws here, after any new
                    // stocks were already inserted.
                    var stockKey = dbStockDictionary.ContainsKey(inLocation.StockCode) ? dbStockDictionary[inLocation.StockCode].Key : "";
                    if (stockKey == "")
                    {
                        throw new ArgumentException("库位" + inLocation.Name + "传递的仓库" + inLocation.StockCode + "不存在");
                    }

                    // A location counts as existing when a live row has the same stock key and the
                    // same name. The same name under two different stocks gives two distinct
                    // locations.
                    if (locations.Where(x => x.StockId == stockKey && x.LocationName == inLocation.Name).Count() <= 0)
                    {
                        addLocations.Add(inLocation);
                    }
                }
            }

            if (addLocations.Count() > 0)
            {
                foreach (var location in addLocations)
                {
                    RStockLocation newLocation = new RStockLocation();

                    // Every code reaching this point resolved in the loop above, so StockId is
                    // always a real stock key.
                    newLocation.StockId = dbStockDictionary.ContainsKey(location.StockCode) ? dbStockDictionary[location.StockCode].Key : "";
                    newLocation.LocationName = location.Name;
                    newLocation.Status = 1;
                    newLocation.Profile = Factory.Profile;
                    newLocation.Creator = "ERP";
                    // A FullNumber of 0, which includes a value that was not sent, is stored as
                    // 9999. FullNumber 50 stays 50.
                    newLocation.FullNumber = location.FullNumber == 0 ? 9999 : location.FullNumber;
                    newLocation.ERPDistrict = location.District;
                    WmsDB.Insert(newLocation);
                }
            }
            ResponseBase response = new ResponseBase();

            return response;
        }

        /// <summary>
        /// Soft-deletes one stock or one location by setting _flag to 2. Type "STOCK" looks up Code
        /// as a stock code, and Type "LOC" looks up Code as a location name. Any other Type passes
        /// validation, deletes nothing and still returns an empty response.
        /// </summary>
        public ResponseBase DeleteStockOrLocation(StockDeleteInfo request)
        {
          

            #region Verify

            if (request.Code.IsEmpty())
            {
                throw new ArgumentNullException("请填写对应的仓库代码或库位名称");
            }

            if (request.Type.IsEmpty())
            {
                throw new ArgumentNullException("请填写要删除仓库或库位类型");
            }
            #endregion
            // The comparison is case-sensitive, so "stock" matches neither branch.
            if ("STOCK".Equals(request.Type))
            {
                // Live stocks are keyed by Code, and duplicate live codes make ToDictionary throw
                // before any lookup.
                var dbStockDictionary = QueryDbStocks().ToDictionary(a => a.Code);

                if (!dbStockDictionary.ContainsKey(request.Code))
                {
                    throw new Exception("该编号对应仓库不存在或已删除");
                }

                var dbStockInfo = dbStockDictionary[request.Code];
                // Status 1 is the value AddStockAndLocation gives new stocks. A stock must
                // therefore have another status before it can be deleted here.
                if (dbStockInfo.Status == 1)
                {
                    throw new Exception("该仓库正在使用，无法删除");
                }

                // DeleteStock returns the success flag of the update, and false becomes an
                // exception.
                var result = DeleteStock(dbStockInfo.Key);
                if (!result)
                {
                    throw new Exception("仓库删除失败");
                }
            }
           
            if ("LOC".Equals(request.Type))
            {
                // Locations are keyed by name alone across every stock. If two stocks each have a
                // live location with the same name, ToDictionary throws here.
                var dbLocationDictionary = QueryDbLocations().ToDictionary(a => a.LocationName);

                if (!dbLocationDictionary.ContainsKey(request.Code))
                {
                    throw new Exception("该编号对应库位不存在或已删除");
                }

                var dbLocationInfo = dbLocationDictionary[request.Code];
                // The same rule as for stocks applies: a location with Status 1 is refused.
                if (dbLocationInfo.Status == 1)
                {
                    throw new Exception("该库位正在使用，无法删除");
                }

                // Only the location's own row gets _flag 2; its stock is untouched.
                var result = DeleteLocation(dbLocationInfo.Key);
                if (!result)
                {
                    throw new Exception("库位删除失败");
                }
            }

            return new ResponseBase();
        }

        /// <summary>
        /// Resolves type text to the Key of one of the given rm_options rows. Empty text returns
        /// the first option's key. YLC, CPC, XBC or their Chinese labels match the first option
        /// whose Code or Remark holds either spelling. For example, "CPC" against an option with
        /// Remark "CPC" and Key "k2" returns "k2". Unknown text, or no matching option, returns "".
        /// </summary>
        public string HandleStockType(string type, ROptions[] stockTypes)
        {
            if (type.IsEmpty())
            {
                // With an empty options array, FirstOrDefault gives null and the result is "".
                return stockTypes.FirstOrDefault()?.Key ?? "";
            }
            else if ("YLC".Equals(type) || "原料仓".Equals(type))
            {
                return stockTypes.FirstOrDefault(a => (a.Remark == "YLC" || a.Code == "YLC" || a.Code == "原料仓" || a.Remark == "原料仓"))?.Key ?? "";
            }
            else if ("CPC".Equals(type) || "成品仓".Equals(type))
            {
                return stockTypes.FirstOrDefault(a => (a.Remark == "CPC" || a.Code == "CPC" || a.Code == "成品仓" || a.Remark == "成品仓"))?.Key ?? "";
            }
            else if ("XBC".Equals(type) || "线边仓".Equals(type))
            {
                return stockTypes.FirstOrDefault(a => (a.Remark == "XBC" || a.Code == "XBC" || a.Code == "线边仓" || a.Remark == "线边仓"))?.Key ?? "";
            }
            return "";
        }

        #endregion

        #region Delivery

        //新增发货计划
        public string AddDeliveryPlan(Models.DeliveryOrder.Request request)
        {
            

            #region Verify

            // Delivery plan creation: writes a wh_delivery_ord header and one wh_delivery_batch
            // per request batch in one InTransaction call. Batches that list pallets also get
            // wh_delivery_batch_detail rows, and their pallets move to status 3. The result is ""
            // or a message. This first step returns a message for a missing order number.
            if (request.OrdNo.IsEmpty()) { return "缺少通知单号"; }
            WhDeliveryOrder ord;
            // An order number already present as a live row is refused.
            if (CheckIsExistByOrderNo(request.OrdNo, out ord)) return "该发货通知单号已经存在";

            // At least one batch is required; a header with no batches is refused.
            if (request.Batches.IsNull() || request.Batches.Length == 0) return "该发货通知单号未传递发货批次明细信息";

            #endregion

            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {

                #region DeliveryInfo

                var order = new WhDeliveryOrder();
                order.ord_no = request.OrdNo;
                order.Profile = request.Profile;
                order.power = request.Power;
                order.current_grade = request.CurrentGrade;
                order.final_grade = request.FinalGrade;
                order.Color = request.Color;
                order.customer_code = request.CustomerCode;
                order.customer = request.Customer;
                // The sum of the batch numbers always wins. If it equals request.Number that value
                // is kept, otherwise the sum is stored. For example, batches of 100 and 200 with
                // Number 250 store 300.
                order.number = request.Batches.Sum(x => x.Number) == request.Number ? request.Number : request.Batches.Sum(x => x.Number);
                order.delivery_type = request.DeliveryType;
                // 格式不正确导致时间字段状态 “_valid” 为 False，影响创建和提交，特别处理。
                order.PredictDeliveryTime = request.DeliveryTime.IsNull() ? Lucid(DateTime.Now, true, true, true, false) : request.DeliveryTime;
                // When a time is sent it must be readable by DateTime.Parse, or a FormatException
                // leaves the lambda. A missing time uses now.
                order.delivery_time = request.DeliveryTime.IsNull() ? Stamp(DateTime.Now) : Stamp(DateTime.Parse(request.DeliveryTime));
                // New plans start at status 1 with source ERP.
                order.status = 1;
                order.source = "ERP";
                order.only_number = request.OnlyNumber;
                order.goodsCode = request.GoodsCode;
                order.goodsDesc = request.GoodsDesc;
                order.contract_no = request.ContractNo;

                order.BusinessType = request.BusinessType;
                order.erp_status = request.ERP_Status;
                order.erp_ship_to = request.ERP_ShipTo;

                WmsDB.Insert(order);

                #endregion

                #region Details
                if (request.Batches.NotNull() && request.Batches.Length != 0)
                {
                    // batchCount is reset for every batch and adds up the pallet quantities of
                    // that batch only.
                    int batchCount = 0;
                    foreach (var item in request.Batches)
                    {
                        batchCount = 0;
                        var batch = new WhDeliveryBatch();
                        batch.batch_no = item.BatchNo;
                        batch.Profile = request.Profile;
                        batch.ord_key = order.Key;
                        batch.ord_no = order.ord_no;
                        batch.status = 1;
                        batch.MaterialCode = item.MaterialCode;
                        batch.DeliveryNeed = item.DeliveryNeed;
                        // Customer, contract, power, grades, color and predicted time fall back to
                        // the header values when the batch leaves them empty. For Power the
                        // fallback applies when the value is not positive.
                        batch.CustomerCode = item.CustomerCode.NotEmpty() ? item.CustomerCode : order.customer_code;
                        batch.Customer = item.Customer.NotEmpty() ? item.Customer : order.customer;
                        batch.ContractNo = item.ContractNo.NotEmpty() ? item.ContractNo : order.contract_no;
                        batch.BillNo = item.BillNo;
                        //批次需求中的属性内容
                        batch.DiscripTionOfGoods = item.GoodsDesc;
                        batch.Power = item.Power > 0 ? item.Power : order.power;
                        batch.CurrentGrade = item.CurrentGrade.NotEmpty() ? item.CurrentGrade : order.current_grade;
                        batch.FinalGrade = item.FinalGrade.NotEmpty() ? item.FinalGrade : order.final_grade;
                        batch.Color = item.Color.NotEmpty() ? item.Color : order.Color;
                        batch.Number = item.Number;
                        batch.IsGift = item.IsGift;
                        batch.predict_delivery_time = item.DeliveryTime.NotEmpty() ? item.DeliveryTime : order.PredictDeliveryTime;
                        batch.fpqty = 0;
                        batch.ywy = item.SalesMan;
                        batch.erp_ship_to = item.ERP_ShipTo;
                        // Pallet codes are made distinct first, so a pallet listed twice is linked
                        // and counted once.
                        var pallets = Apewer.TextUtility.Distinct(item.Pallets);

                        if (pallets.NotEmpty())
                        {
                            // Only live pallets in status 2 come back, keyed by pallet number.
                            // ToDictionary throws if two such rows share a number. Codes that
                            // match nothing are simply not linked, and the quantity check below
                            // then catches the shortfall.
                            var datas = GetPalletsByCode(pallets).ToDictionary(a => a.pallet_nbr);

                            List<WhDeliveryBatchDetail> addInfo = new List<WhDeliveryBatchDetail>();
                            var palletKeys = string.Empty;
                            Apewer.CollectionUtility.ForEach(pallets, pallet =>
                            {
                                if (datas.TryGetValue(pallet, out var data))
                                {
                                    var detail = new WhDeliveryBatchDetail();
                                    detail.OrdKey = order.Key;
                                    detail.batch_key = batch.Key;
                                    detail.batch_no = batch.batch_no;
                                    detail.pallet_key = data.Key;
                                    detail.pallet_nbr = data.pallet_nbr;
                                    addInfo.Add(detail);
                                    batchCount += data.pallet_qty;
                                    // palletKeys grows as k1','k2',' and so on. UpdatePalletStatus
                                    // wraps it as ('k1','k2',''), so the IN list ends with an
                                    // empty literal that matches no normal key.
                                    palletKeys = palletKeys + data.Key + "','";
                                }
                            });
                            // The found pallets' quantities must add up to exactly the batch
                            // Number. Two pallets of 30 pass for a batch of 60 but not for 62. The
                            // message is returned from inside the lambda after the header and any
                            // earlier batches were written.
                            if (batchCount != item.Number)
                            {
                                return string.Format("通知单{0}中批次{1}关联的托盘组件数量{2}与批次数量{3}不一致", request.OrdNo, item.BatchNo, batchCount, item.Number);
                            }
                            // Pallets move from status 2 to 3, which keeps them out of later
                            // GetPalletsByCode results and so stops a second plan from linking
                            // them.
                            UpdatePalletStatus(palletKeys, 3);
                            WmsDB.BulkCopy(addInfo);
                            //数据中有批次时，默认要求分配
                            batch.fpqty = batchCount;
                            // Status 2 marks a batch whose pallets are already allocated, with
                            // fpqty holding that quantity. Batches without pallets stay at status
                            // 1 with fpqty 0.
                            batch.status = 2;
                        }
                        // The batch is inserted after its detail rows, which already carry
                        // batch.Key.
                        WmsDB.Insert(batch);
                    }
                }


                #endregion
                return "";
            });
        }

        //变更发货计划
        public string UpdateDeliveryPlan(Models.DeliveryOrder.Request request)
        {
           

            #region Verify

            // Delivery plan change: loads the stored batches of an existing order and sorts each
            // request batch into an update or an insert. All the planning happens before
            // InTransaction, so a validation message returns with nothing written.
            if (request.OrdNo.IsEmpty()) { return "缺少通知单号"; }

            WhDeliveryOrder ord;
            // The header row found here supplies the key and the fallback values for new batches.
            if (CheckIsExistByOrderNo(request.OrdNo, out ord) == false) return "该发货通知单号" + request.OrdNo + "不存在，请检查！";

            if (request.Batches.IsNull() || request.Batches.Length == 0) return "该发货通知单号未传递发货批次明细信息";

            #endregion

            #region 变更
            // Batches are matched to request entries by batch_no. Stored batches that are missing
            // from the request stay untouched.
            List<WhDeliveryBatch> DetailList = GetWhDeliveryBatch(ord.Key);
            List<WhDeliveryBatch> updateDetailList = new List<WhDeliveryBatch>();
            List<WhDeliveryBatch> insertDetailList = new List<WhDeliveryBatch>();
            foreach (Models.DeliveryOrder.DeliveryOrderBatch item in request.Batches)
            {
                var updatedetails = DetailList.Find(x => x.batch_no == item.BatchNo);

                // An existing batch is updated only when three things hold: it was found, the
                // requested Number is larger than the stored one, and it has no pallet detail
                // rows. Stored 100 with request 120 becomes 120, while request 80 is ignored.
                if (updatedetails && item.Number.Double() > updatedetails.Number && GetWhDeliveryBatchDetail(updatedetails.Key).Count == 0)
                {
                    updatedetails.Number = item.Number;
                    updateDetailList.Add(updatedetails);
                }


                // The record converts to false when Find returned null, so only unknown batch
                // numbers reach the insert branch.
                if (!updatedetails)
                {
                    int batchCount = 0;
                    var batch = new WhDeliveryBatch();
                    batch.batch_no = item.BatchNo;
                    batch.Profile = request.Profile;
                    batch.ord_key = ord.Key;
                    batch.ord_no = ord.ord_no;
                    batch.status = 1;
                    batch.MaterialCode = item.MaterialCode;
                    batch.DeliveryNeed = item.DeliveryNeed;
                    batch.CustomerCode = item.CustomerCode.NotEmpty() ? item.CustomerCode : ord.customer_code;
                    batch.Customer = item.Customer.NotEmpty() ? item.Customer : ord.customer;
                    batch.ContractNo = item.ContractNo.NotEmpty() ? item.ContractNo : ord.contract_no;
                    batch.BillNo = item.BillNo;
                    //批次需求中的属性内容
                    batch.DiscripTionOfGoods = item.GoodsDesc;
                    batch.Power = item.Power > 0 ? item.Power : ord.power;
                    batch.CurrentGrade = item.CurrentGrade.NotEmpty() ? item.CurrentGrade : ord.current_grade;
                    batch.FinalGrade = item.FinalGrade.NotEmpty() ? item.FinalGrade : ord.final_grade;
                    batch.Color = item.Color.NotEmpty() ? item.Color : ord.Color;
                    batch.Number = item.Number;
                    batch.IsGift = item.IsGift;
                    batch.predict_delivery_time = item.DeliveryTime.NotEmpty() ? item.DeliveryTime : ord.PredictDeliveryTime;
                    batch.fpqty = 0;
                    batch.ywy = item.SalesMan;
                    batch.erp_ship_to = item.ERP_ShipTo;
                    var pallets = Apewer.TextUtility.Distinct(item.Pallets);

                    if (pallets.NotEmpty())
                    {
                        var datas = GetPalletsByCode(pallets).ToDictionary(a => a.pallet_nbr);

                        List<WhDeliveryBatchDetail> addInfo = new List<WhDeliveryBatchDetail>();
                        // The details are attached to batch_detail; as in AddDeliveryPlan, the
                        // insert below moves their pallets to status 3 and bulk-copies them.
                        Apewer.CollectionUtility.ForEach(pallets, pallet =>
                        {
                            if (datas.TryGetValue(pallet, out var data))
                            {
                                var detail = new WhDeliveryBatchDetail();
                                detail.OrdKey = ord.Key;
                                detail.batch_key = batch.Key;
                                detail.batch_no = batch.batch_no;
                                detail.pallet_key = data.Key;
                                detail.pallet_nbr = data.pallet_nbr;
                                addInfo.Add(detail);
                                batchCount += data.pallet_qty;
                            }
                        });
                        if (batchCount != item.Number)
                        {
                            // This message returns before the transaction opens, so none of the
                            // request's batches are written.
                            return string.Format("通知单{0}中批次{1}关联的托盘组件数量{2}与批次数量{3}不一致", request.OrdNo, item.BatchNo, batchCount, item.Number);
                        }
                        batch.fpqty = batchCount;
                        batch.status = 2;
                        // The pallet lookup matches the create path: only live status-2 pallets,
                        // deduplicated codes, and an exact quantity match.
                        batch.batch_detail = addInfo;
                    }
                    insertDetailList.Add(batch);
                }

            }


            #endregion

            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {
                if (updateDetailList.Count > 0)
                {
                    foreach (WhDeliveryBatch item in updateDetailList)
                    {
                        // A non-empty result from Update is treated as failure and reported with
                        // the batch number. The remaining batches are then not written.
                        if (WmsDB.Update(item).NotEmpty())
                        {
                            return "成品发货通知单" + ord.ord_no + "明细行" + item.batch_no + "更新失败！";
                        }
                    }
                }
                if (insertDetailList.Count > 0)
                {
                    foreach (WhDeliveryBatch item in insertDetailList)
                    {
                        if (WmsDB.Insert(item).NotEmpty())
                        {
                            return "成品发货通知单" + ord.ord_no + "明细行" + item.batch_no + "新增失败！";
                        }
                        if (item.batch_detail != null)
                        {
                            // Pallet keys are joined with "','", and UpdatePalletStatus wraps them
                            // as ('k1','k2'). The pallets move to status 3 before their detail
                            // rows are bulk-copied.
                            UpdatePalletStatus(string.Join("','", item.batch_detail.Select(x => x.pallet_key)), 3);
                            WmsDB.BulkCopy(item.batch_detail);
                        }
                    }
                }
                return "";
            });

        }

        //变更发货计划ERP状态
        public string UpdateDeliveryPlanErpStatus(string OrdNo,int ERP_Status)
        {

            #region Verify

            // ERP status change: an empty order number is refused before any query.
            if (OrdNo.IsEmpty()) { return "缺少通知单号"; }

            var DeliveryOrder = GetWhDeliveryOrder(OrdNo);
            // Every live order with this number is fetched, but only the first one is updated.
            if (DeliveryOrder.Count()==0) return "通知单 " + OrdNo + " 不存在！"; 

            #endregion


            var order = DeliveryOrder.First();
            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {
                //1:待取消 2：已取消 0：未处理 3:忽略取消
                order.erp_status = ERP_Status;
                // The whole stored row is written back with the new erp_status, and a non-empty
                // Update result becomes the failure message.
                if (WmsDB.Update(order).NotEmpty())
                {
                    return "发货通知单" + order.ord_no + "更新失败！";
                }

                return "";
            });

        }

        //删除
        public string DeleteDeliveryPlan(string OrdNo)
        {

            #region Verify
            // Delivery plan removal, which is refused once containers exist for any of its
            // batches. There is no empty-number check, so an empty number looks up ord_no = ''.
            var DeliveryOrder = GetWhDeliveryOrder(OrdNo);
            if (DeliveryOrder.Count() == 0) return "通知单 " + OrdNo + " 不存在！";
            List<WhDeliveryBatch> DeliveryBatch = GetWhDeliveryBatch(DeliveryOrder.First().Key);
            // The batch keys are joined into one IN list. With no batches the list is a single
            // empty literal.
            List<WhDeliveryBatchDetail> DeliveryBatchDetail = GetWhDeliveryBatchDetail(string.Join("','", DeliveryBatch.Select(x => x.Key)));

            List<WhContainer> containers = new List<WhContainer>();
            if (DeliveryBatch.Count() > 0)
            {
                containers = GetWhContainer(string.Join("','", DeliveryBatch.Select(x => x.Key)));
            }
            // Any live wh_container row on any batch of this plan blocks the delete.
            if (containers.Count() > 0) return "发货通知单 " + OrdNo + " 已经生成发货柜号，不允许进行反审核删除";

            #endregion

            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {
               
                bool palletres = true;
                if (DeliveryBatchDetail.Count() > 0)
                {
                    // Pallets linked to the plan go back to status 2, so GetPalletsByCode can
                    // return them again.
                    palletres = UpdatePalletStatus(string.Join("','", DeliveryBatchDetail.Select(x => x.pallet_key)), 2);
                }

                bool batchres = true;
                bool batchdetailres = true;
                if (DeliveryBatch.Count() > 0)
                {
                    // Batches are deleted by order key, while detail rows are deleted by their own
                    // keys.
                    batchres= DeleteBatch(DeliveryOrder.First().Key);
                    batchdetailres = DeleteBatchDetail(string.Join("','", DeliveryBatchDetail.Select(x => x.Key)));
                }
                bool orderres=true;
                // This holds whenever execution gets here, because an empty list already returned
                // above.
                if (DeliveryOrder.Count >0)
                {
                    orderres = DeleteDeliveryOrder(DeliveryOrder.First().Key);
                }

                #region 删除
                // The four result flags are checked only after every write has run, so one failure
                // does not stop the others.
                if (!palletres || !batchres || !batchdetailres || !orderres)
                {
                    return "通知单 " + OrdNo + " 删除存在异常，未能完成反审核删除！"; 
                }


                #endregion

                return "";
            });

        }


        #endregion

        #region Rework

        /// <summary>
        /// 新增返工领料通知单
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns>返回值：返回空代表成功，返回“有内容的文字”代表错误及原因</returns>
        public string AddReworkAccept(Models.ReworkAccept.Request request)
        {


            #region Verify

            // Rework requisition creation: a bill number, a new bill and at least one pallet are
            // required. All pallets must currently be live and in status 2.
            if (request.billNo.IsEmpty())
            {
                return "缺少返工领料申请单号";
            }

            if (CheckIsExistByBillNo(request.billNo))
            {
                return "该发货通知单号已经存在";
            }

            if (request.Batches.IsNull() || request.Batches.Length == 0)
            {
                return "该返工领料单据未传递领料托盘明细信息";
            }

            // Only live status-2 pallets come back. The length comparison therefore refuses
            // unknown pallet codes or pallets that are not in stock, and the message lists the
            // codes missing from the result.
            var palletList = GetPalletsByCode(request.Batches);

            if (palletList.Length != request.Batches.Length)
            {
                return
                    $"该返工领料单据托盘明细中存在不是库存状态的托盘号{string.Join(",", request.Batches.Where(x => !palletList.Select(y => y.pallet_nbr).Contains(x)).ToArray())}";
            }

            #endregion

            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {
                var accept = new WhReworkAccept();

                accept.bill_no = request.billNo;
                // The requested acceptance time is converted with Lucid before it is stored.
                accept.accept_time = request.acceptTime.Lucid();
                accept.accept_operator = request.acceptOperator;
                accept.workorder = request.workorder;
                accept.Profile = request.Profile;
                // New requisitions start at status 1 with source ERP.
                accept.status = 1;
                accept.source = "ERP";

                WmsDB.Insert(accept);

                if (request.Batches.NotNull() && request.Batches.Length != 0)
                {
                    foreach (var item in request.Batches)
                    {
                        // Each requested pallet code becomes one detail row. Pallet status is not
                        // changed by this method.
                        WhReworkAcceptDeatil detail = new WhReworkAcceptDeatil
                        {
                            pallet_nbr = item,
                            pallet_key = Apewer.CollectionUtility.Find(palletList, x => x.pallet_nbr == item).Key,
                            Profile = request.Profile
                        };

                        WmsDB.Insert(detail);
                    }
                }

                return "";
            });
        }
        #endregion

        #region Raw Material Sales

        /// <summary>
        /// 新增销售发货通知单
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns>返回值：返回空代表成功，返回“有内容的文字”代表错误及原因</returns>
        public string AddMaterialDeliveryPlan(AddMaterialDeliveryPlanRequest request)
        {

            #region Verify

            // Raw-material sale creation: writes an rm_material_sale header and one detail row per
            // line in one InTransaction call.
            if (request.SaleNo.IsEmpty()) { return "缺少通知单号"; }
            RMMaterialSale ord;
            // A sale number that already has a live header is refused.
            if (CheckMaterialIsExistByOrderNo(request.SaleNo, out ord)) return "该原材料销售发货通知单号已经存在";

            if (request.MaterialDeliveryDetail.IsNull() || request.MaterialDeliveryDetail.Count == 0) return "该原材料销售发货通知单号未传递发货批次明细信息";

            #endregion

            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {

                #region DeliveryInfo

                var order = new RMMaterialSale();
                order.saleNo = request.SaleNo;
                order.materialSaleTime = request.MaterialSaleTime;
                // deliveryTime is always the moment of insert; the request supplies only
                // materialSaleTime.
                order.deliveryTime = Stamp(DateTime.Now);
                // New sales start enabled with source ERP and take Profile from the request, not
                // from the Factory.
                order.Enable = 1;
                order.Source = "ERP";

                order.BusinessType = request.BusinessType;
                order.Profile = request.Profile;
                WmsDB.Insert(order);

                #endregion

                #region Details
                if (request.MaterialDeliveryDetail.NotNull() && request.MaterialDeliveryDetail.Count > 0)
                {
                    foreach (var item in request.MaterialDeliveryDetail)
                    {
                        var batch = new RMMaterialSaleDetail();
                        batch.saleNoKey = order.Key;
                        batch.saleNo = order.saleNo;
                        // The ERP LineId is stored as onlyNumber, which the update path later uses
                        // to match lines.
                        batch.onlyNumber = item.LineId;
                        batch.vsourcebillcode = item.BillNo;
                        batch.materialCode = item.MaterialCode;
                        batch.discripTionOfGoods = item.discripTionOfGoods;
                        batch.number = item.Number;
                        batch.customerCode = item.CustomerCode;
                        batch.isGift = item.IsGift;
                        batch.cell_grade = item.CellGrade;
                        batch.cell_color = item.CellColor;
                        batch.cell_eff = item.CellEff;
                        batch.cell_uop = item.CellUop;
                        batch.current_grade = item.CurrentGrade;
                        // A missing ERP sale order reference is stored as "".
                        batch.vsourcerowno = item.ERPSaleOrder ?? "";

                        batch.Profile = request.Profile;
                        WmsDB.Insert(batch);
                    }
                }


                #endregion
                return "";
            });
        }

        /// <summary>
        /// 变更销售出库通知单
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns>返回值：返回空代表成功，返回“有内容的文字”代表错误及原因</returns>
        public string UpdateMaterialDeliveryPlan(AddMaterialDeliveryPlanRequest request)
        {

            #region Verify

            // Raw-material sale change: lines are matched by LineId against onlyNumber, then
            // sorted into updates and inserts before any write.
            if (request.SaleNo.IsEmpty()) { return "缺少通知单号"; }

            RMMaterialSale ord;
            if (CheckMaterialIsExistByOrderNo(request.SaleNo, out ord) == false) return "该原材料销售发货通知单号不存在，请检查！";

            if (request.MaterialDeliveryDetail.IsNull() || request.MaterialDeliveryDetail.Count == 0) return "该原材料销售发货通知单号未传递发货批次明细信息";

            #endregion

            #region 变更

            List<RMMaterialSaleDetail> DetailList = GetRMMaterialSaleDetail(ord.Key);
            List<RMMaterialSaleDetail> updateDetailList = new List<RMMaterialSaleDetail>();
            List<RMMaterialSaleDetail> insertDetailList = new List<RMMaterialSaleDetail>();
            foreach (MaterialDeliveryDetail item in request.MaterialDeliveryDetail)
            {
                // Stored lines that the request does not mention stay untouched.
                var batch = DetailList.Find(x => x.onlyNumber == item.LineId);

                // A stored line is raised only when the new number is larger and no live sale log
                // rows exist for it. Stored 50 with request 70 becomes 70, and request 40 is
                // ignored.
                if (batch && item.Number.Double() > batch.number && GetRMMaterialSaleLog(batch.Key).Count == 0)
                {
                    batch.number = item.Number;
                    updateDetailList.Add(batch);
                }


                // The record converts to false when no stored line matched, so only unknown
                // LineIds are inserted.
                if (!batch)
                {
                    var newbatch = new RMMaterialSaleDetail();
                    newbatch.saleNoKey = ord.Key;
                    newbatch.saleNo = ord.saleNo;
                    newbatch.onlyNumber = item.LineId;
                    newbatch.vsourcebillcode = item.BillNo;
                    newbatch.materialCode = item.MaterialCode;
                    newbatch.discripTionOfGoods = item.discripTionOfGoods;
                    newbatch.number = item.Number;
                    newbatch.customerCode = item.CustomerCode;
                    newbatch.isGift = item.IsGift;
                    newbatch.cell_grade = item.CellGrade;
                    newbatch.cell_color = item.CellColor;
                    newbatch.cell_eff = item.CellEff;
                    newbatch.cell_uop = item.CellUop;
                    newbatch.current_grade = item.CurrentGrade;
                    newbatch.vsourcerowno = item.ERPSaleOrder;

                    newbatch.Profile = request.Profile;
                    insertDetailList.Add(newbatch);
                }

            }


            #endregion

            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {
                if (updateDetailList.Count > 0)
                {
                    foreach (RMMaterialSaleDetail item in updateDetailList)
                    {
                        // The first update or insert with a non-empty result ends the lambda with
                        // a message.
                        if (WmsDB.Update(item).NotEmpty())
                        {
                            return "成品发货通知单" + ord.saleNo + "明细行" + item.onlyNumber + "更新失败！";
                        }
                    }
                }
                if (insertDetailList.Count > 0)
                {
                    foreach (RMMaterialSaleDetail item in insertDetailList)
                    {
                        if (WmsDB.Insert(item).NotEmpty())
                        {
                            return "成品发货通知单" + ord.saleNo + "明细行" + item.onlyNumber + "新增失败！";
                        }
                    }
                }
                return "";
            });

        }

        /// <summary>
        /// 删除销售出库通知单
        /// </summary>
        /// <param name="OrdNo">通知单号</param>
        /// <returns>返回值：返回空代表成功，返回“有内容的文字”代表错误及原因</returns>
        public string DeleteMaterialDeliveryPlan(string OrdNo)
        {
            #region Verify
            RMMaterialSale ord;
            // Raw-material sale removal: an empty number is refused and an unknown number gets a
            // message.
            if (OrdNo.IsEmpty()) { return "缺少通知单号"; }

            if (CheckMaterialIsExistByOrderNo(OrdNo, out ord) == false) return "该原材料销售发货通知单号不存在，请检查！";
            List<RMMaterialSaleDetail> DetailList = GetRMMaterialSaleDetail(ord.Key);
            // Any line with a positive sendNumber blocks the delete.
            List<RMMaterialSaleDetail> outbatches = DetailList.FindAll(x => x.sendNumber > 0);
            if (outbatches.Count() > 0) return "该原材料销售发货通知单号存在已经销售出库的情况，通知单禁止删除！";

            #endregion

            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {
                bool orderres = true;
                {
                    // The header row is removed with a parameterised statement. Unlike the stock
                    // deletes, this is a real delete, not a _flag change.
                    orderres = WmsDB.Execute("delete from rm_material_sale where _flag = 1 and _key = @key", new { key = ord.Key }).Success;
                }

                bool saleres = true;
                {
                    // All live detail lines of the sale are removed by the header key.
                    if(!DeleteMaterialSaleDetail(ord.Key))
                    {
                        saleres = false;
                    }
                }

                #region 删除
                // Both flags are checked only after both deletes have run.
                if (!saleres|| !orderres)
                {
                    return "通知单 " + OrdNo + " 删除存在异常，未能完成反审核删除！";
                }


                #endregion

                return "";
            });

        }
        #endregion

        #region Outsource

        /// <summary>
        /// 新增委外领料信息
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns></returns>
        public ROutsourceMaterial AddListOfOutsourcedMaterials(Models.WmsOutsourceMaterials.AddListOfOutsourcedMaterials request)
        {

            // Outsourcing list: a list already open for the same order (status 1) is updated in
            // place, otherwise a new list is inserted. Each write failure is thrown, and the saved
            // list is returned with its detail lines. These checks throw ArgumentException for the
            // first missing header field.
            if (request.BillNo.IsNull() || request.BillNo.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【单据编号】为空或未传递参数，请检查！");
            }

            if (request.OutsourceOrd.IsNull() || request.OutsourceOrd.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【订单编号】为空或未传递参数，请检查！");
            }

            if (request.OutsourceOrdId.IsNull() || request.OutsourceOrdId.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【订单行号】为空或未传递参数，请检查！");
            }

            if (request.OutsourceInCode.IsNull() || request.OutsourceInCode.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【订单内码】为空或未传递参数，请检查！");
            }

            if (request.OutsourceLineInCode.IsNull() || request.OutsourceLineInCode.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【订单行内码】为空或未传递参数，请检查！");
            }

            if (request.OutsourceOrdType.IsNull() || request.OutsourceOrdType.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【订单类型】为空或未传递参数，请检查！");
            }

            if (request.OutsourceMaterialInCode.IsNull() || request.OutsourceMaterialInCode.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【清单内码】为空或未传递参数，请检查！");
            }

            if (request.ProductCode.IsNull() || request.ProductCode.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【产品编码】为空或未传递参数，请检查！");
            }

            // Number is checked as text here and stored as sent.
            if (request.Number.IsNull() || request.Number.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【数量】为空或未传递参数，请检查！");
            }

            if (request.OutsourcePoOrd.IsNull() || request.OutsourcePoOrd.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【采购订单单号】为空或未传递参数，请检查！");
            }

            if (request.OutsourcePoOrdId.IsNull() || request.OutsourcePoOrdId.IsEmpty())
            {
                throw new ArgumentException("委外用料清单【采购订单行号】为空或未传递参数，请检查！");
            }

            // Every detail line needs a line id, material, issue quantity, owner type and owner.
            foreach (var item in request.OutsourcedMaterialsDetail)
            {
                if (item.LineId.IsNull() || item.LineId.IsEmpty())
                {
                    throw new ArgumentException("委外用料清单【单据体行内码】为空或未传递参数，请检查！");
                }

                if (item.MaterialCode.IsNull() || item.MaterialCode.IsEmpty())
                {
                    throw new ArgumentException("委外用料清单【单据体物料编码】为空或未传递参数，请检查！");
                }

                if (item.ShoudIssued.IsNull() || item.ShoudIssued.IsEmpty())
                {
                    throw new ArgumentException("委外用料清单【单据体应发数量】为空或未传递参数，请检查！");
                }

                if (item.OwnerType.IsNull() || item.OwnerType.IsEmpty())
                {
                    throw new ArgumentException("委外用料清单【单据体货主类型】为空或未传递参数，请检查！");
                }

                if (item.OwnerCode.IsNull() || item.OwnerCode.IsEmpty())
                {
                    throw new ArgumentException("委外用料清单【单据体货主】为空或未传递参数，请检查！");
                }
            }

            // Every live outsourcing list is loaded and then filtered in memory by outsource_ord,
            // status 1 and Flag 1. A match switches to the update path, and only the first match
            // is updated.
            var data = QueryDbOutsourceMaterial()?.Where(x => x.outsource_ord == request.OutsourceOrd && x.status == 1 && x.Flag == 1);
            if (data?.Count() > 0)
            {
                var outsourceMaterialinfo = data.FirstOrDefault();
                //根据 单据编号+订单编号 修改保存主表信息
                outsourceMaterialinfo.product_code = request.ProductCode;
                outsourceMaterialinfo.number = request.Number;
                outsourceMaterialinfo.unit_id = request.UnitId;
                outsourceMaterialinfo.astunit_id = request.AstUnitId;
                outsourceMaterialinfo.change_rate = request.ChangeRate;
                outsourceMaterialinfo.remark = request.Remark;
                outsourceMaterialinfo.outsource_po_ord = request.OutsourcePoOrd;
                // Int64.Parse throws FormatException for non-numeric text, and this happens before
                // any write.
                outsourceMaterialinfo.outsource_po_ord_id = Int64.Parse(request.OutsourcePoOrdId);
                // The returned list is rebuilt to hold only the lines of this request, each either
                // updated or new.
                outsourceMaterialinfo.OutsourcedMaterialsDetail = new List<ROutsourceMaterialsDetail>();
                //根据 External Key和单据体行号 修改或保存明细行信息
                List<ROutsourceMaterialsDetail> DetailInfoUpdate = new List<ROutsourceMaterialsDetail>();
                List<ROutsourceMaterialsDetail> DetailInfoInsert = new List<ROutsourceMaterialsDetail>();
                // Stored detail lines are fetched by parent key and matched by line_id. Stored
                // lines missing from the request stay in the database unchanged.
                ROutsourceMaterialsDetail[] DbInfo= QueryDbOutsourceMaterialDetailByParent(outsourceMaterialinfo.Key);
                foreach (var item in request.OutsourcedMaterialsDetail)
                {
                    if(DbInfo.Select(x=>x.line_id).Contains(item.LineId))
                    {
                        var updateDetail = Apewer.CollectionUtility.Find(DbInfo, x => x.line_id == item.LineId);
                        updateDetail.material_code = item.MaterialCode;
                        updateDetail.shoud_issued = Convert.ToDouble(item.ShoudIssued);
                        updateDetail.unit_id = item.UnitId;
                        updateDetail.astunit_id = item.AstUnitId;
                        updateDetail.change_rate = item.ChangeRate;
                        updateDetail.owner_type = item.OwnerType;
                        updateDetail.owner_code = item.OwnerCode;
                        DetailInfoUpdate.Add(updateDetail);
                        outsourceMaterialinfo.OutsourcedMaterialsDetail.Add(updateDetail);

                    }
                    else
                    {
                        ROutsourceMaterialsDetail InsertDetail = new ROutsourceMaterialsDetail();
                        // New lines point at the existing header key and take the Factory profile.
                        InsertDetail.parent_key = outsourceMaterialinfo.Key;
                        InsertDetail.line_id = item.LineId;
                        InsertDetail.material_code = item.MaterialCode;
                        InsertDetail.shoud_issued = Convert.ToDouble(item.ShoudIssued);
                        InsertDetail.unit_id = item.UnitId;
                        InsertDetail.astunit_id = item.AstUnitId;
                        InsertDetail.change_rate = item.ChangeRate;
                        InsertDetail.owner_type = item.OwnerType;
                        InsertDetail.owner_code = item.OwnerCode;
                        InsertDetail.Profile = Factory.Profile;
                        DetailInfoInsert.Add(InsertDetail);
                        outsourceMaterialinfo.OutsourcedMaterialsDetail.Add(InsertDetail);
                    }
                }

                // The header update runs first, then the line updates, then the line inserts. The
                // first non-empty result returns a message, which is thrown after the transaction.
                var res = Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
                {
                    var mainres = WmsDB.Update(outsourceMaterialinfo);
                    if (mainres.NotEmpty())
                    {
                        return "委外用料清单数据更新失败"+mainres;
                    }

                    if (DetailInfoUpdate.Count() > 0)
                    {
                        foreach (var item in DetailInfoUpdate)
                        {
                            var detailsres = WmsDB.Update(item);
                            if (detailsres.NotEmpty())
                            {
                                return "委外用料清单数据明细行新增失败" + detailsres;
                            }
                        }
                    }
                    if (DetailInfoInsert.Count() > 0)
                    {
                        foreach (var item in DetailInfoInsert)
                        {
                            var detailsres = WmsDB.Insert(item);
                            if (detailsres.NotEmpty())
                            {
                                return "委外用料清单数据明细行新增失败" + detailsres;
                            }
                        }
                    }

                    return "";
                });

                if (!string.IsNullOrWhiteSpace(res))
                {
                    throw new Exception(res);
                }
                // The returned header object has its detail list filled from this request.
                return outsourceMaterialinfo;
            }
            else
            {
                // The new header gets its Key before insert, and the detail rows below read it as
                // parent_key.
                ROutsourceMaterial outsourceMaterialinfo = new ROutsourceMaterial();
                outsourceMaterialinfo.bill_no = request.BillNo;
                outsourceMaterialinfo.outsource_ord = request.OutsourceOrd;
                outsourceMaterialinfo.outsource_ord_id = request.OutsourceOrdId;
                outsourceMaterialinfo.outsourc_in_code = request.OutsourceInCode;
                outsourceMaterialinfo.outsource_line_in_code = request.OutsourceLineInCode;
                outsourceMaterialinfo.outsource_ord_type = request.OutsourceOrdType;
                outsourceMaterialinfo.outsource_material_in_code = request.OutsourceMaterialInCode;
                outsourceMaterialinfo.product_code = request.ProductCode;
                outsourceMaterialinfo.status = Convert.ToInt32(request.Status);
                outsourceMaterialinfo.number = request.Number;
                outsourceMaterialinfo.unit_id = request.UnitId;
                outsourceMaterialinfo.astunit_id = request.AstUnitId;
                outsourceMaterialinfo.change_rate = request.ChangeRate;
                outsourceMaterialinfo.remark = request.Remark;
                outsourceMaterialinfo.Profile = Factory.Profile;
                // Lists created through this path record ERP as creator and take the Factory
                // profile.
                outsourceMaterialinfo.create_username = "ERP";
                outsourceMaterialinfo.outsource_po_ord = request.OutsourcePoOrd;
                outsourceMaterialinfo.outsource_po_ord_id = Int64.Parse(request.OutsourcePoOrdId);
                outsourceMaterialinfo.OutsourcedMaterialsDetail = new List<ROutsourceMaterialsDetail>();

                foreach (var item in request.OutsourcedMaterialsDetail)
                {
                    ROutsourceMaterialsDetail outsourceMaterialsDetailinfo = new ROutsourceMaterialsDetail();
                    outsourceMaterialsDetailinfo.parent_key = outsourceMaterialinfo.Key;
                    outsourceMaterialsDetailinfo.line_id = item.LineId;
                    outsourceMaterialsDetailinfo.material_code = item.MaterialCode;
                    outsourceMaterialsDetailinfo.shoud_issued = Convert.ToDouble(item.ShoudIssued);
                    outsourceMaterialsDetailinfo.unit_id = item.UnitId;
                    outsourceMaterialsDetailinfo.astunit_id = item.AstUnitId;
                    outsourceMaterialsDetailinfo.change_rate = item.ChangeRate;
                    outsourceMaterialsDetailinfo.owner_type = item.OwnerType;
                    outsourceMaterialsDetailinfo.owner_code = item.OwnerCode;
                    outsourceMaterialsDetailinfo.Profile = Factory.Profile;

                    outsourceMaterialinfo.OutsourcedMaterialsDetail.Add(outsourceMaterialsDetailinfo);
                }

                // The header is inserted before its lines, and the first failure comes back as a
                // message that is thrown below.
                var res = Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
                {
                    var mainres = WmsDB.Insert(outsourceMaterialinfo);
                    if (mainres.NotEmpty())
                    {
                        return "委外用料清单数据新增失败"+ mainres;
                    }
                    foreach (var item in outsourceMaterialinfo.OutsourcedMaterialsDetail)
                    {
                        var detailsres = WmsDB.Insert(item);
                        if (detailsres.NotEmpty())
                        {
                            return "委外用料清单数据明细行新增失败" + detailsres;
                        }
                    }

                    return "";
                });

                if (!string.IsNullOrWhiteSpace(res))
                {
                    throw new Exception(res);
                }
                
                return outsourceMaterialinfo;
            }
        }

        #endregion

        #region WmsDistribute

        /// <summary>
        /// 新增分布式调入、调出信息
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns></returns>
        public RDistributeAllocation AddDistributedAllocation(Models.WmsDistributeAllocation.AddWmsDistributeAllocation request)
        {
            // Distributed allocation creation: after validation the bill is inserted with its
            // lines in one InTransaction call, and the new header is returned. These header checks
            // throw for the first missing field.
            if (request.BillInCode.IsNull() || request.BillInCode.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【单据内码】为空或未传递参数，请检查！");
            }

            if (request.AllotType.IsNull() || request.AllotType.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【单据类型】为空或未传递参数，请检查！");
            }

            if (request.BillNo.IsNull() || request.BillNo.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【单据编号】为空或未传递参数，请检查！");
            }

            if (request.ApplyDate.IsNull() || request.ApplyDate.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【申请日期】为空或未传递参数，请检查！");
            }

            if (request.ApplyOrg.IsNull() || request.ApplyOrg.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【申请组织】为空或未传递参数，请检查！");
            }

            if (request.CalloutOwnerType.IsNull() || request.CalloutOwnerType.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【调出货主类型】为空或未传递参数，请检查！");
            }

            if (request.CallinOwnerType.IsNull() || request.CallinOwnerType.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【调入货主类型】为空或未传递参数，请检查！");
            }

            if (request.Type.IsNull() || request.Type.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【类型】为空或未传递参数，请检查！");
            }
            // A null detail list is refused, but an empty one passes and gives a header with no
            // lines.
            if (request.WmsDistributeAllocationDetail.IsNull())
            {
                throw new ArgumentException("分布式调入、调出【单据体参数】为空或未传递参数，请检查！");
            }
            // A missing Status defaults to "1". Convert.ToInt32 below turns it into the stored
            // status.
            if (request.Status.IsNull() || request.Status.IsEmpty())
            {
                request.Status = "1";
            }

            foreach (var item in request.WmsDistributeAllocationDetail)
            {
                if (item.LineId.IsNull() || item.LineId.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体行内码】为空或未传递参数，请检查！");
                }
                if (item.MaterialCode.IsNull() || item.MaterialCode.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体物料编码】为空或未传递参数，请检查！");
                }

                if (item.ApplyNumber.IsNull() || item.ApplyNumber.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体申请数量】为空或未传递参数，请检查！");
                }

                if (item.CalloutStock.IsNull() || item.CalloutStock.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调出仓库】为空或未传递参数，请检查！");
                }

                if (item.CalloutOwnerCode.IsNull() || item.CalloutOwnerCode.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调出货主】为空或未传递参数，请检查！");
                }

                if (item.CalloutInventoryStatus.IsNull() || item.CalloutInventoryStatus.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调出库存状态】为空或未传递参数，请检查！");
                }

                if (item.CallinStock.IsNull() || item.CallinStock.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调入仓库】为空或未传递参数，请检查！");
                }

                if (item.CallinOwnerCode.IsNull() || item.CallinOwnerCode.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调入货主】为空或未传递参数，请检查！");
                }

                if (item.CallinInventoryStatus.IsNull() || item.CallinInventoryStatus.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调入库存状态】为空或未传递参数，请检查！");
                }
            }

            // Only a live bill with the same number and status 1 counts as a duplicate. A bill at
            // status 2 does not block this path, while the cell path below checks both statuses.
            var data = QueryDbDistributeAllocation()?.Where(x => x.bill_no == request.BillNo && x.status == 1 && x.Flag == 1);
            if (data?.Count() > 0)
            {
                throw new ArgumentException("分布式调入、调出单据号 " + request.BillNo + " 已经存在，请检查！");
            }
            else
            {
                RDistributeAllocation distributeallocationinfo = new RDistributeAllocation();
                distributeallocationinfo.bill_in_code = request.BillInCode;
                distributeallocationinfo.allot_type = request.AllotType;
                distributeallocationinfo.bill_no = request.BillNo;
                distributeallocationinfo.apply_date = request.ApplyDate;
                distributeallocationinfo.apply_org = request.ApplyOrg;
                distributeallocationinfo.callout_owner_type = request.CalloutOwnerType;
                distributeallocationinfo.callin_owner_type = request.CallinOwnerType;
                distributeallocationinfo.status = Convert.ToInt32(request.Status);
                distributeallocationinfo.type = request.Type;
                distributeallocationinfo.remark = request.Remark;
                distributeallocationinfo.Profile = Factory.Profile;
                distributeallocationinfo.create_username = "ERP";
                distributeallocationinfo.type_of_goods = request.TypeOfGoods;
                // Lines are built first and inserted after the header inside the transaction.
                distributeallocationinfo.DistributeAllocationDetail = new List<RDistributeAllocationDetail>();

                foreach (var item in request.WmsDistributeAllocationDetail)
                {
                    RDistributeAllocationDetail distributeallocationdetailinfo = new RDistributeAllocationDetail();
                    // Each line reads the header Key before the header is inserted.
                    distributeallocationdetailinfo.parent_key = distributeallocationinfo.Key;
                    distributeallocationdetailinfo.line_id = item.LineId;
                    distributeallocationdetailinfo.material_code = item.MaterialCode;
                    distributeallocationdetailinfo.final_grade = item.FinalGrade;
                    distributeallocationdetailinfo.color = item.Color;
                    distributeallocationdetailinfo.efficient = item.Efficient;
                    distributeallocationdetailinfo.power_grade = item.PowerGrade;
                    distributeallocationdetailinfo.current_grade = item.CurrentGrade;
                    distributeallocationdetailinfo.unit_id = item.UnitId;
                    distributeallocationdetailinfo.astunit_id = item.AstUnitId;
                    distributeallocationdetailinfo.change_rate = item.ChangeRate;
                    distributeallocationdetailinfo.apply_number = Convert.ToDouble(item.ApplyNumber);
                    // BatchNo is trimmed here; a line without a batch number keeps none.
                    distributeallocationdetailinfo.batch_no = item.BatchNo?.Trim();
                    distributeallocationdetailinfo.valid_days = item.ValidDays;
                    distributeallocationdetailinfo.callout_org = item.CalloutOrg;
                    distributeallocationdetailinfo.callout_stock = item.CalloutStock;
                    distributeallocationdetailinfo.callout_owner_type = item.CalloutOwnerType;
                    distributeallocationdetailinfo.callout_owner_code = item.CalloutOwnerCode;
                    distributeallocationdetailinfo.callout_inventory_status = item.CalloutInventoryStatus;
                    distributeallocationdetailinfo.callin_org = item.CallinOrg;
                    distributeallocationdetailinfo.callin_stock = item.CallinStock;
                    distributeallocationdetailinfo.callin_owner_type = item.CallinOwnerType;
                    distributeallocationdetailinfo.callin_owner_code = item.CallinOwnerCode;
                    distributeallocationdetailinfo.callin_inventory_status = item.CallinInventoryStatus;
                    distributeallocationdetailinfo.remark = item.Remark;
                    distributeallocationdetailinfo.Profile = Factory.Profile;
                    distributeallocationdetailinfo.SupplierId = item.SupplierId;
                    distributeallocationdetailinfo.AgentSupplierId = item.AgentSupplierId;

                    distributeallocationinfo.DistributeAllocationDetail.Add(distributeallocationdetailinfo);
                }

                // A failed header or line insert returns a message, which is then thrown.
                var res = Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
                {
                    var mainres = WmsDB.Insert(distributeallocationinfo);
                    if (mainres.NotEmpty())
                    {
                        return "分布式调入、调出数据新增失败" + mainres;
                    }
                    foreach (var item in distributeallocationinfo.DistributeAllocationDetail)
                    {
                        var detailsres = WmsDB.Insert(item);
                        if (detailsres.NotEmpty())
                        {
                            return "分布式调入、调出数据明细行新增失败" + detailsres;
                        }
                    }

                    return "";
                });

                if (!string.IsNullOrWhiteSpace(res))
                {
                    throw new Exception(res);
                }

                return distributeallocationinfo;
            }

        }


        /// <summary>
        /// 新增分布式调入、调出信息(cell)-收货
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns></returns>
        public RDistributeAllocation AddDistributedAllocationCellWms(Models.WmsDistributeAllocation.AddWmsDistributeAllocation request)
        {
            // Receiving variant for cells: besides the header and lines it writes one box row per
            // package and one rm_material_batch per line, then forces the bill status to 2. Its
            // checks are stricter than the plain version: supplier, agent supplier, batch number,
            // package list and a parseable production date are all required on each line.
            if (request.BillInCode.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【单据内码】为空或未传递参数，请检查！");
            }

            if (request.AllotType.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【单据类型】为空或未传递参数，请检查！");
            }

            if (request.BillNo.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【单据编号】为空或未传递参数，请检查！");
            }

            if (request.ApplyDate.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【申请日期】为空或未传递参数，请检查！");
            }

            if (request.ApplyOrg.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【申请组织】为空或未传递参数，请检查！");
            }

            if (request.CalloutOwnerType.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【调出货主类型】为空或未传递参数，请检查！");
            }

            if (request.CallinOwnerType.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【调入货主类型】为空或未传递参数，请检查！");
            }

            if (request.Type.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【类型】为空或未传递参数，请检查！");
            }
            // IsEmpty is used here on the detail list itself, so an empty list is refused as well
            // as a null one.
            if (request.WmsDistributeAllocationDetail.IsEmpty())
            {
                throw new ArgumentException("分布式调入、调出【单据体参数】为空或未传递参数，请检查！");
            }
            if (request.Status.IsEmpty())
            {
                request.Status = "1";
            }

            foreach (var item in request.WmsDistributeAllocationDetail)
            {
                if (item.LineId.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体行内码】为空或未传递参数，请检查！");
                }
                if (item.MaterialCode.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体物料编码】为空或未传递参数，请检查！");
                }

                if (item.ApplyNumber.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体申请数量】为空或未传递参数，请检查！");
                }

                if (item.CalloutStock.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调出仓库】为空或未传递参数，请检查！");
                }

                if (item.CalloutOwnerCode.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调出货主】为空或未传递参数，请检查！");
                }

                if (item.CalloutInventoryStatus.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调出库存状态】为空或未传递参数，请检查！");
                }

                if (item.CallinStock.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调入仓库】为空或未传递参数，请检查！");
                }

                if (item.CallinOwnerCode.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调入货主】为空或未传递参数，请检查！");
                }

                if (item.CallinInventoryStatus.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体调入库存状态】为空或未传递参数，请检查！");
                }

                if (item.SupplierId.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体原厂供应商】为空或未传递参数，请检查！");
                }

                if (item.AgentSupplierId.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体入库供应商】为空或未传递参数，请检查！");
                }

                if (item.BatchNo.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体批次号】为空或未传递参数，请检查！");
                }
                if (item.RDistributeAllocationPackageNo.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体箱号明细】为空或未传递参数，请检查！");
                }
                if (item.ProductionTime.IsEmpty())
                {
                    throw new ArgumentException("分布式调入、调出【单据体生产日期】为空或未传递参数，请检查！");
                }

                // The parsed date is only a format check; the line keeps the original text in
                // production_time.
                if (!DateTime.TryParse(item.ProductionTime, out DateTime productionTime))
                {
                    throw new ArgumentException("分布式调入、调出【单据体生产日期】格式传递错误，请检查！");
                }
            }

            // A live bill with this number at status 1 or 2 counts as already existing.
            var data = QueryDbDistributeAllocation()?.Where(x => x.bill_no == request.BillNo && (x.status == 1 || x.status == 2) && x.Flag == 1);
            if (data?.Count() > 0)
            {
                throw new ArgumentException("分布式调入、调出单据号 " + request.BillNo + " 已经存在，请检查！");
            }
            else
            {
                //物料
                RMaterial mm_material = new RMaterial();

                // isCheck is set to 1 and never changed, so the material, stock and batch block
                // always runs.
                int isCheck = 1;
                List<RMaterialBatch> InsertBatches = new List<RMaterialBatch>();

                // Stocks, locations and suppliers are each loaded once and searched in memory for
                // every line.
                var stocks = QueryDbStocks();

                var locations = QueryDbLocations();

                var supplier = new Business.Service().ListSupplier(false, true);

                #region 送货单新增
                RDistributeAllocation distributeallocationinfo = new RDistributeAllocation();
                distributeallocationinfo.bill_in_code = request.BillInCode;
                distributeallocationinfo.allot_type = request.AllotType;
                distributeallocationinfo.bill_no = request.BillNo;
                distributeallocationinfo.apply_date = request.ApplyDate;
                distributeallocationinfo.apply_org = request.ApplyOrg;
                distributeallocationinfo.callout_owner_type = request.CalloutOwnerType;
                distributeallocationinfo.callin_owner_type = request.CallinOwnerType;
                distributeallocationinfo.status = Convert.ToInt32(request.Status);
                distributeallocationinfo.type = request.Type;
                distributeallocationinfo.remark = request.Remark;
                distributeallocationinfo.Profile = Factory.Profile;
                distributeallocationinfo.create_username = "WMS-CELL";
                distributeallocationinfo.type_of_goods = request.TypeOfGoods;
                distributeallocationinfo.DistributeAllocationDetail = new List<RDistributeAllocationDetail>();

                foreach (var item in request.WmsDistributeAllocationDetail)
                {
                    // The trimmed value drives the batch numbering below, while the untrimmed
                    // BatchNo is stored on the detail row and as the batch's source numbers.
                    string BatchNo = item.BatchNo.Trim();
                    #region 调拨单详情新增
                    RDistributeAllocationDetail distributeallocationdetailinfo = new RDistributeAllocationDetail();
                    distributeallocationdetailinfo.parent_key = distributeallocationinfo.Key;
                    distributeallocationdetailinfo.line_id = item.LineId;
                    distributeallocationdetailinfo.material_code = item.MaterialCode;
                    distributeallocationdetailinfo.final_grade = item.FinalGrade;
                    distributeallocationdetailinfo.color = item.Color;
                    distributeallocationdetailinfo.efficient = item.Efficient;
                    distributeallocationdetailinfo.power_grade = item.PowerGrade;
                    distributeallocationdetailinfo.current_grade = item.CurrentGrade;
                    distributeallocationdetailinfo.unit_id = item.UnitId;
                    distributeallocationdetailinfo.astunit_id = item.AstUnitId;
                    distributeallocationdetailinfo.change_rate = item.ChangeRate;
                    distributeallocationdetailinfo.apply_number = Convert.ToDouble(item.ApplyNumber);
                    distributeallocationdetailinfo.batch_no = item.BatchNo;
                    distributeallocationdetailinfo.valid_days = item.ValidDays;
                    distributeallocationdetailinfo.callout_org = item.CalloutOrg;
                    distributeallocationdetailinfo.callout_stock = item.CalloutStock;
                    distributeallocationdetailinfo.callout_owner_type = item.CalloutOwnerType;
                    distributeallocationdetailinfo.callout_owner_code = item.CalloutOwnerCode;
                    distributeallocationdetailinfo.callout_inventory_status = item.CalloutInventoryStatus;
                    distributeallocationdetailinfo.callin_org = item.CallinOrg;
                    distributeallocationdetailinfo.callin_stock = item.CallinStock;
                    distributeallocationdetailinfo.callin_owner_type = item.CallinOwnerType;
                    distributeallocationdetailinfo.callin_owner_code = item.CallinOwnerCode;
                    distributeallocationdetailinfo.callin_inventory_status = item.CallinInventoryStatus;
                    distributeallocationdetailinfo.remark = item.Remark;
                    distributeallocationdetailinfo.Profile = Factory.Profile;
                    distributeallocationdetailinfo.SupplierId = item.SupplierId;
                    distributeallocationdetailinfo.AgentSupplierId = item.AgentSupplierId;
                    distributeallocationdetailinfo.production_time = item.ProductionTime;//cell


                    // Each line gets its own box list, which is filled from the request's package
                    // entries further down.
                    distributeallocationdetailinfo.RDistributeAllocationPackageNo = new List<RDistributeAllocationPackageNo>();

                    //在库批次信息 - 物料批次
                    RMaterialBatch batch = new RMaterialBatch();

                    #region 时间
                    DateTime now = DateTime.Now;
                    // The millisecond timestamp is the suffix used to make batch numbers unique,
                    // as in "B01_" followed by the stamp.
                    long longTimetemp = now.Stamp();//输出毫秒级时间戳
                    #endregion


                    if (isCheck == 1)
                    {
                        #region 物料情况
                        // An unknown material code stops the whole request with an exception.
                        mm_material = GetMaterialByCode(item.MaterialCode);


                        if (mm_material.IsNull())
                        {
                            throw new ArgumentException("物料" + item.MaterialCode + "不存在！");
                        }
                        #endregion

                        #region 库存批次情况
                        //在途箱（批次）
                        var WareHousingBatch = GetStockInBatch(BatchNo).ToList();
                        #endregion

                        //仓库情况
                        RStock stockinfo = Apewer.CollectionUtility.Find(stocks, x => x.Code == item.CallinStock);
                        if (stockinfo.IsNull())
                        {
                            throw new ArgumentException("明细行" + item.LineId + "仓库" + item.CallinStock + "不存在，请检查");
                        }

                        //查询库位
                        var stockLocations = Apewer.CollectionUtility.FindAll(locations, x => x.StockId == stockinfo.Key);
                        if (stockLocations.Count() == 0)
                        {
                            throw new ArgumentException("明细行" + item.LineId + "仓库" + item.CallinStock + "未查询到库位数据，请检查");
                        }
                        // The new batch is put in the first location of the receiving stock.
                        RStockLocation location = stockLocations.First();

                        //是否存在供应商
                        Business.Supplier SupplierInfo = Apewer.CollectionUtility.Find(supplier, x => x.Company.Code == item.SupplierId);

                        if (SupplierInfo.IsNull())
                        {
                            throw new ArgumentException("明细行" + item.LineId + "原厂供应商" + item.SupplierId + "未查询到数据，请检查");
                        }

                        //是否存在供应商
                        Business.Supplier agenSupplierInfo = Apewer.CollectionUtility.Find(supplier, x => x.Company.Code == item.AgentSupplierId);

                        if (agenSupplierInfo.IsNull())
                        {
                            throw new ArgumentException("明细行" + item.LineId + "原厂供应商" + item.AgentSupplierId + "未查询到数据，请检查");
                        }

                        // When no stored batch has the number, the batch keeps BatchNo, for
                        // example "B01". If an earlier line of this request already took "B01",
                        // the new one becomes "B01_" followed by the timestamp. If trimming left
                        // an empty string, the number is the material code plus the timestamp.
                        if (WareHousingBatch.Count == 0)
                        {
                            #region 批次Add

                            //物料批次
                            if (BatchNo == "")
                            {
                                batch.Number = mm_material.Code + "_" + longTimetemp.ToString();
                            }
                            else
                            {
                                batch.Number = BatchNo;
                            }

                            // This test only looks at batches created earlier in the same request.
                            if (InsertBatches.FindAll(x => x.Number == batch.Number).Count > 0)
                            {
                                if (BatchNo == "")
                                {
                                    batch.Number = mm_material.Code + "_" + longTimetemp.ToString();
                                }
                                else
                                {
                                    batch.Number = BatchNo + "_" + longTimetemp.ToString();
                                }


                            }
                            #endregion
                        }
                        else
                        {
                            //物料批次
                            if (BatchNo == "")
                            {
                                batch.Number = mm_material.Code + "_" + longTimetemp.ToString();
                            }
                            else
                            {
                                batch.Number = BatchNo + "_" + longTimetemp.ToString();
                            }
                        }

                        #region 批次情况
                        batch.MaterialTypeId = mm_material.MaterialTypeId;//物料类型
                        batch.MaterialCode = mm_material.Code;//物料编码
                        // The batch starts at status 5 with nothing actually received. The
                        // original receipt quantity and the stock quantity both equal ApplyNumber.
                        batch.ReceiveNum = 0;//实收数量
                        batch.FormerReceiveNum = Convert.ToDouble(item.ApplyNumber);//原始收货数量
                        batch.SupplierBatchNumber = "";//供应商批次外号
                        batch.SupplierId = SupplierInfo.Id;
                        batch.AgentSupplierId = agenSupplierInfo.Id;
                        batch.StockId = stockinfo.Key;
                        batch.LocationId = location.Key;
                        batch.Status = 5;//收货状态
                        batch.ReceiveUserId = "";//收货人ID
                        batch.ReceiveTime = now.Lucid();//收货时间
                        batch.ProductionTime = item.ProductionTime;//生产日期
                        batch.TimeType = mm_material.timeType;//时间类型
                        batch.ValidTime = item.ValidDays;//有效期
                        batch.CreateTime = now.Lucid();//创建时间
                        batch.WarehousingTime = now.Lucid();//入库时间
                        // The batch is marked as not needing inspection, and its unit data is
                        // copied from the material record.
                        batch.NeedCheck = 0;//是否要检验
                        batch.IsValid = 2;//是否过期
                        batch.DateStr = "";//业务日期 - 来源单据写入
                        batch.WaterCode = -1;// 流水号
                        batch.StockNum = Convert.ToDouble(item.ApplyNumber);//库存数量 - 来源单据写入
                        batch.BusinessType = "";//业绩类型 - 来源单据写入
                        batch.Purchasing = "";//采购人员 - 来源单据写入
                        batch.Receipttype = "";//收货类型 - 来源单据写入
                        batch.cunitid = mm_material.cunitid;
                        batch.castunitid = mm_material.castunitid;
                        batch.vchangerate = mm_material.vchangerate;
                        batch.OrangeBatchNo = item.BatchNo;//合同单号 - 来源单据写入
                        batch.OriginalBatchNo = item.BatchNo;//来源单据批次号 - 来源单据写入
                        //挑选件中的属性处理
                        batch.Grade = item.FinalGrade ?? "";
                        batch.Color = item.Color ?? "";
                        batch.Eff = item.Efficient ?? "";
                        batch.Power = item.PowerGrade ?? "";
                        batch.Current1 = item.CurrentGrade ?? "";

                        batch.Profile = Factory.Profile ?? "";


                        InsertBatches.Add(batch);


                        #endregion


                    }

                    #region 明细箱子装入箱子条码表

                    // Every box row points at both this allocation line and the batch created for
                    // it, so a box can be traced to the WMS batch number.
                    if (item.RDistributeAllocationPackageNo.Count > 0)
                    {
                        foreach (var itemBoxSub in item.RDistributeAllocationPackageNo)
                        {
                            RDistributeAllocationPackageNo BindingInfo = new RDistributeAllocationPackageNo();

                            BindingInfo.parent_key = distributeallocationdetailinfo.Key;//明细
                            BindingInfo.package_no = itemBoxSub.package_no;//箱号
                            BindingInfo.material_spec = itemBoxSub.material_spec;//物料规格
                            BindingInfo.material_code = itemBoxSub.material_code;//物料编码
                            BindingInfo.material_name = itemBoxSub.material_name;//物料名称
                            BindingInfo.batch_no = itemBoxSub.batch_no;//批次号
                            BindingInfo.grade = itemBoxSub.grade;//档位
                            BindingInfo.eff = itemBoxSub.eff;//效率
                            BindingInfo.color = itemBoxSub.color;//颜色
                            BindingInfo.power = itemBoxSub.power;//功率
                            BindingInfo.number = itemBoxSub.number;//数量
                            BindingInfo.ocv = itemBoxSub.ocv;//电压

                            // batch.Key is read before the batch row is inserted, so the key must
                            // be set on the new object already.
                            BindingInfo.batch_key = batch.Key;//批次KEY
                            BindingInfo.batch_number = batch.Number;//批次号 - Wms
                            BindingInfo.Profile = Factory.Profile;

                            distributeallocationdetailinfo.RDistributeAllocationPackageNo.Add(BindingInfo);
                        }
                    }

                    #endregion


                    distributeallocationinfo.DistributeAllocationDetail.Add(distributeallocationdetailinfo);

                    #endregion

                }



                #endregion



                var res = Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
                {
                    // The stored status is always 2 on this path, whatever Status the request
                    // carried or defaulted to.
                    if (isCheck == 1)
                    {
                        distributeallocationinfo.status = 2;
                    }

                    // Failures inside this transaction are thrown as ArgumentException instead of
                    // being returned as text.
                    var mainres = WmsDB.Insert(distributeallocationinfo);
                    if (mainres.NotEmpty())
                    {
                        throw new ArgumentException("分布式调入数据新增失败" + mainres);
                    }
                    foreach (var item in distributeallocationinfo.DistributeAllocationDetail)
                    {
                        var detailsres = WmsDB.Insert(item);
                        if (detailsres.NotEmpty())
                        {
                            throw new ArgumentException("分布式调入数据明细行新增失败" + detailsres);
                        }

                        // The box rows of each line are inserted right after that line.
                        foreach (var itemBox in item.RDistributeAllocationPackageNo)
                        {
                            //明细对应箱子信息
                            var detailBoxsRes = WmsDB.Insert(itemBox);
                            if (detailBoxsRes.NotEmpty())
                            {
                                throw new ArgumentException("分布式调入数据明细行批次信息新增失败" + detailBoxsRes);
                            }

                        }
                    }

                    // The material batches are inserted last, after the header, the lines and the
                    // boxes.
                    if (isCheck == 1)
                    {
                        if (InsertBatches.Count > 0)
                        {
                            foreach (var item in InsertBatches)
                            {
                                var BatchRes = WmsDB.Insert(item);
                                if (BatchRes.NotEmpty())
                                {
                                    throw new ArgumentException("批次数据新增失败" + BatchRes);
                                }
                            }

                        }
                    }

                    return "";
                });

                if (!string.IsNullOrWhiteSpace(res))
                {
                    throw new Exception(res);
                }

                return distributeallocationinfo;
            }

        }
        #endregion
        /// <summary>
        /// Returns all live stocks with no profile or factory filter; stock lookups depend on this.
        /// </summary>
        private RStock[] QueryDbStocks()
        {
            return WmsDB.Query<RStock>("select * from rm_stock where _flag = 1");
        }

        /// <summary>
        /// Returns all live locations with no profile filter. AddStockAndLocation and
        /// DeleteStockOrLocation search these in memory.
        /// </summary>
        private RStockLocation[] QueryDbLocations()
        {
            return WmsDB.Query<RStockLocation>("select * from rm_stock_location where _flag = 1");
        }

        /// <summary>
        /// An option counts as a stock type when its type name, remark or code contains the
        /// stock-type label text. Rows with Status '9' are left out, and the row order decides what
        /// HandleStockType picks first.
        /// </summary>
        private ROptions[] QueryStockTypes()
        {
            return WmsDB.Query<ROptions>(@"SELECT o.* from rm_options o
                left join rm_options_type ot on o.Type = ot._key
                where o.Status<>'9' and (ot.Name like '%仓库类型%' or o.Remark like '%仓库类型%' or o.Code like '%仓库类型%')");
        }
        /// <summary>
        /// Soft delete: the row stays but gets _flag 2, which every live-row query here filters
        /// out.
        /// </summary>
        private bool DeleteStock(string key)
        {
            string sql = $" update rm_stock set _flag = 2 where _key = '{key}'";
            return WmsDB.Execute(sql).Success;
        }
        /// <summary>
        /// Location soft delete, setting _flag 2 in the same way as for stocks.
        /// </summary>
        private bool DeleteLocation(string key)
        {
            string sql = $" update rm_stock_location set _flag = 2 where _key = '{key}'";
            return WmsDB.Execute(sql).Success;
        }



        /// <summary>
        /// Empty input returns null instead of an empty array. Otherwise each code is escaped and
        /// joined into an IN list, so ["P1","P2"] becomes ('P1', 'P2'). Only live pallets in status
        /// 2 are returned, newest first.
        /// </summary>
        public WhPackPallets[] GetPalletsByCode(string[] codes)
        {
            if (codes.IsEmpty()) return null;
            var sql = $"select * from {Table<WhPackPallets>()} where _flag = 1  and pallet_nbr in ('{(codes.Select(x => EscapeSql(x)).ToArray().Join("', '"))}') and status = 2 order by _created desc";
            return WmsDB.Query<WhPackPallets>(sql);
        }


        /// <summary>
        /// Counts live batches with this order key and batch number; any row at all means the batch
        /// exists.
        /// </summary>
        public bool CheckIsExistByBatchNo(string orderKey, string batchNo)
        {
            string sql = $"select * from wh_delivery_batch where ord_key = '{EscapeSql(orderKey)}' and batch_no = '{EscapeSql(batchNo)}' and _flag = 1 ";
            using (var res = WmsDB.Query(sql))
                return res.Rows > 0;
        }
        /// <summary>
        /// ord is the first live sale with this number, or null when there is none, and the return
        /// value tells which case applies.
        /// </summary>
        public bool CheckMaterialIsExistByOrderNo(string orderNo, out RMMaterialSale ord)
        {
            ord = null;
            string sql = $"select * from rm_material_sale where _flag = 1 and sale_no = '{EscapeSql(orderNo)}'";

            var orders = WmsDB.Query<RMMaterialSale>(sql);
            if (orders.Count() > 0)
            {
                ord = orders.First();
            }
            return orders.Count() > 0;
        }
        /// <summary>
        /// Returns all live lines of one sale by header key.
        /// </summary>
        public List<RMMaterialSaleDetail> GetRMMaterialSaleDetail(string orderKey)
        {
            string sql = $"select * from rm_material_sale_detail where _flag = 1 and sale_no_key = '{orderKey}'";
            return WmsDB.Query<RMMaterialSaleDetail>(sql).ToList();
        }
        /// <summary>
        /// The key is compared with the onlynumber column of the log. A "','"-joined text would act
        /// as a list of several keys.
        /// </summary>
        public List<RMMaterialSaleLog> GetRMMaterialSaleLog(string batchKey)
        {
            string sql = $"select * from rm_material_sale_log where _flag = 1 and onlynumber in ('{batchKey}')";
            return WmsDB.Query<RMMaterialSaleLog>(sql).ToList();
        }

        /// <summary>
        /// Hard delete of every live line under the sale header.
        /// </summary>
        private bool DeleteMaterialSaleDetail(string ordKey)
        {
            string sql = $" delete from rm_material_sale_detail where _flag = 1 and sale_no_key = '{ordKey}'";
            return WmsDB.Execute(sql).Success;
        }

        /// <summary>
        /// Same pattern as the sale lookup: ord is the first live order with this number, or null.
        /// </summary>
        public bool CheckIsExistByOrderNo(string orderNo, out WhDeliveryOrder ord)
        {
            ord = null;
            string sql = $"select * from wh_delivery_ord where _flag = 1 and ord_no = '{EscapeSql(orderNo)}'";

            var orders = WmsDB.Query<WhDeliveryOrder>(sql);
            if (orders.Count() > 0)
            {
                ord = orders.First();
            }
            return orders.Count() > 0;
        }
        /// <summary>
        /// All live orders with this number, as a list that callers check for emptiness.
        /// </summary>
        public List<WhDeliveryOrder> GetWhDeliveryOrder(string orderNo)
        {
            string sql = $"select * from wh_delivery_ord where _flag = 1 and ord_no = '{EscapeSql(orderNo)}'";
            return WmsDB.Query<WhDeliveryOrder>(sql).ToList();
        }
        /// <summary>
        /// All live batches of one order, keyed by the order's _key.
        /// </summary>
        public List<WhDeliveryBatch> GetWhDeliveryBatch(string orderKey)
        {
            string sql = $"select * from wh_delivery_batch where _flag = 1 and ord_key = '{orderKey}'";
            return WmsDB.Query<WhDeliveryBatch>(sql).ToList();
        }
        /// <summary>
        /// batchKey can hold several keys joined with "','". They become one IN list, as
        /// DeleteDeliveryPlan does.
        /// </summary>
        public List<WhDeliveryBatchDetail> GetWhDeliveryBatchDetail(string batchKey)
        {
            string sql = $"select * from wh_delivery_batch_detail where _flag = 1 and batch_key in ('{batchKey}')";
            return WmsDB.Query<WhDeliveryBatchDetail>(sql).ToList();
        }
        /// <summary>
        /// Takes the same joined key list as the detail lookup and returns the live containers on
        /// those batches.
        /// </summary>
        public List<WhContainer> GetWhContainer(string batchKey)
        {
            string sql = $"select * from wh_container where _flag = 1 and batch_key in ('{batchKey}')";
            return WmsDB.Query<WhContainer>(sql).ToList();
        }
        /// <summary>
        /// palletKeys is either one key or keys joined with "','". The default status 2 puts the
        /// pallets back into the state GetPalletsByCode selects.
        /// </summary>
        private bool UpdatePalletStatus(string palletKeys, int status = 2)
        {
            string sql = $" update wh_pack_pallets set status = {status} where _flag = 1 and _key in ('{palletKeys}')";
            return WmsDB.Execute(sql).Success;
        }

        /// <summary>
        /// Hard delete of all live batches under one order.
        /// </summary>
        private bool DeleteBatch(string ordKey)
        {
            string sql = $" delete from wh_delivery_batch where _flag = 1 and ord_key = '{ordKey}'";
            return WmsDB.Execute(sql).Success;
        }
        /// <summary>
        /// Deletes detail rows by their own _key values, given as a "','"-joined list.
        /// </summary>
        private bool DeleteBatchDetail(string batchKeys)
        {
            string sql = $" delete from wh_delivery_batch_detail where _flag = 1 and _key in ('{batchKeys}')";
            return WmsDB.Execute(sql).Success;
        }
        private bool DeleteDeliveryOrder(string ordKey)
        {
            string sql = $" delete from wh_delivery_ord where _flag = 1 and _key = '{ordKey}'";
            return WmsDB.Execute(sql).Success;
        }
        /// <summary>
        /// Checks for a live rework requisition whose ord_no equals the given bill number.
        /// </summary>
        public bool CheckIsExistByBillNo(string billNo)
        {
            string sql = $"select * from wh_rework_accept where _flag = 1 and ord_no = '{EscapeSql(billNo)}'";
            using (var res = WmsDB.Query(sql))
                return res.Rows > 0;
        }

        /// <summary>
        /// 采购到货通知单添加
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns>返回空代表成功，单据号已存在时返回提示信息</returns>
        public String AddPurChaseOrder(AddPurchaseOrderRequest request)
        {
            // Purchase arrival notice creation: the duplicate check runs first and returns a
            // message. Every later problem throws, including a failed insert, so success always
            // returns "".
            String result = "";
            NoticeOfArrival ord;
            if (CheckPurChaseOrderIsExisit(request.DocumentNo, out ord))
            {
                result = "单据号：" + request.DocumentNo + "，已存在";
                return result;
            }

            // These checks run after the existence lookup, so an empty number first looks up
            // document_no = ''.
            if (request.DocumentNo.IsEmpty() || request.DocumentNo.IsNull())
            {
                throw new ArgumentException("到货通知单号为空或未传递，请检查");
            }
            if (request.Type.IsEmpty() || request.Type.IsNull())
            {
                throw new ArgumentException("单据类型为空或未传递，请检查");
            }

            if (request.DocumentDetail.IsNull() || request.DocumentDetail.Count() <= 0)
            {
                throw new Exception("单据体明细为空或未传递，请检查");
            }
            // The document number and document ID must pass the character checks in AntiInject.
            AntiInject(request.DocumentNo, "到货通知单号");
            AntiInject(request.DocumentId, "单据Id");

            foreach (var item in request.DocumentDetail)
            {
                if (item.LineId.IsNull() || item.LineId.IsEmpty())
                {
                    throw new ArgumentException("单据体【唯一行号】为空或未传递，请检查");
                }
                if (item.ContractNo.IsNull() || item.ContractNo.IsEmpty())
                {
                    throw new ArgumentException("单据体【合同号】为空或未传递，请检查");
                }
                if (item.PurchaseOrderNo.IsNull() || item.PurchaseOrderNo.IsEmpty())
                {
                    throw new ArgumentException("单据体【采购订单号】为空或未传递，请检查");
                }
                if (item.MaterialCode.IsNull() || item.MaterialCode.IsEmpty())
                {
                    throw new ArgumentException("单据体【物料编码】为空或未传递，请检查");
                }
                if (item.SupplierCode.IsNull() || item.SupplierCode.IsEmpty())
                {
                    throw new ArgumentException("单据体【原始供应商】为空或未传递，请检查");
                }
                if (item.PlanArrivalNumber.IsNull() || item.PlanArrivalNumber.IsEmpty())
                {
                    throw new ArgumentException("单据体【计划到货数量】为空或未传递，请检查");
                }
                if (item.PlanArrivalTime.IsNull() || item.PlanArrivalTime.IsEmpty())
                {
                    throw new ArgumentException("单据体【计划到货日期】为空或未传递，请检查");
                }
                if (item.UnitId.IsNull() || item.UnitId.IsEmpty())
                {
                    throw new ArgumentException("单据体【主单位】为空或未传递，请检查");
                }
                // A missing auxiliary unit takes the main unit with rate "1/1", so a request can
                // omit both fields.
                if (item.AstUnitId.IsNull() || item.AstUnitId.IsEmpty())
                {
                    item.AstUnitId = item.UnitId;
                    item.ChangeRate = "1/1";
                }
                if (item.AstUnitId.IsNull() || item.AstUnitId.IsEmpty())
                {
                    throw new ArgumentException("单据体【辅单位】为空或未传递，请检查");
                }
                if (item.ChangeRate.IsNull() || item.ChangeRate.IsEmpty())
                {
                    throw new ArgumentException("单据体【换算率】为空或未传递，请检查");
                }
                if (item.Profile.IsNull() || item.Profile.IsEmpty())
                {
                    throw new ArgumentException("单据体【组织】为空或未传递，请检查");
                }
                if (item.BuyerCode.IsNull() || item.BuyerCode.IsEmpty())
                {
                    throw new ArgumentException("单据体【采购员】为空或未传递，请检查");
                }

            }
            // The header takes the Factory profile, while each line keeps the Profile sent on it.
            RMNoticeOfArrival mainRecord = new RMNoticeOfArrival()
            {
                document_no = request.DocumentNo,
                document_id = request.DocumentId,
                type = request.Type,
                Profile = Factory.Profile
            };

            List<RmNoticeOfArrivalDetail> detailList = new List<RmNoticeOfArrivalDetail>();
            foreach (var detail in request.DocumentDetail)
            {
                // Lines copy the header Key before the header is inserted. The planned time is
                // re-formatted through Convert.ToDateTime(...).ToString() under the current
                // culture, and an unreadable date throws here before any write.
                detailList.Add(new RmNoticeOfArrivalDetail()
                {
                    document_key = mainRecord.Key,
                    document_no = mainRecord.document_no,
                    onlyNumber = detail.LineId,
                    contract_no = detail.ContractNo,
                    sale_order = detail.PurchaseOrderNo,
                    material_code = detail.MaterialCode,
                    supplier_code = detail.SupplierCode,
                    agency_supplier_code = ((detail.AgencySupplierCode.IsEmpty() || detail.AgencySupplierCode.IsNull()) ? detail.SupplierCode : detail.AgencySupplierCode),
                    planArrivalNumber = detail.PlanArrivalNumber.Double(),
                    planArrivalTime = Convert.ToDateTime(detail.PlanArrivalTime).ToString(),
                    cunitid = detail.UnitId,
                    castunitid = detail.AstUnitId,
                    vchangerate = detail.ChangeRate,
                    Profile = detail.Profile,
                    csourcetype = detail.OrderBillType,
                    csourcetranstype = detail.OrderBusinessType,
                    cfirsttype = detail.ContractBillType,
                    cfirsttranstype = detail.ContractBusinessType,
                    ywy = detail.BuyerCode,
                    ywy_department = detail.BuyerDepartmentCode,
                    cell_color = detail.CellColor,
                    cell_eff = detail.CellEff,
                    cell_grade = detail.CellGrade,
                    cell_uop = detail.CellUop,
                    current_grade = detail.CurrentGrade,
                    is_gift = detail.IsGiveAway
                });
            }
            // Every insert runs. The last failing line's message is kept, and a header failure
            // takes precedence over line failures.
            result = Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {
                string inserMainResult = WmsDB.Insert(mainRecord);
                string insertDetailsResult = "";
                foreach (var detail in detailList)
                {
                    string detailRes = WmsDB.Insert(detail);
                    if (!string.IsNullOrWhiteSpace(detailRes))
                    {
                        insertDetailsResult = detailRes;
                    }
                }

                if (string.IsNullOrWhiteSpace(inserMainResult))
                {
                    if (string.IsNullOrWhiteSpace(insertDetailsResult))
                    {
                        return "";
                    }
                    else
                    {
                        return insertDetailsResult;
                    }
                }
                else
                {
                    return inserMainResult;
                }
            });
            if (!string.IsNullOrWhiteSpace(result))
            {
                throw new Exception(result);
            }
            return result;
        }

        /// <summary>
        /// 采购到货通知单修改
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns>返回空代表成功，返回报错信息代表失败</returns>
        public String UpdatePurChaseOrder(AddPurchaseOrderRequest request)
        {
            // Purchase arrival notice change: an unknown document returns a message before the
            // request is validated.
            NoticeOfArrival ord;
            if (CheckPurChaseOrderIsExisit(request.DocumentNo, out ord) == false) return "单据号：" + request.DocumentNo + "不存在，请检查！";

            // Lines are loaded by the document, whatever profile (organisation) each line was stored with.
            List<RmNoticeOfArrivalDetail> DetailList = GetRmNoticeOfArrivalDetails(ord.Key);

            if (request.DocumentNo.IsEmpty() || request.DocumentNo.IsNull())
            {
                throw new ArgumentException("到货通知单号为空或未传递，请检查");
            }
            if (request.Type.IsEmpty() || request.Type.IsNull())
            {
                throw new ArgumentException("单据类型为空或未传递，请检查");
            }

            if (request.DocumentDetail.IsNull() || request.DocumentDetail.Count() <= 0)
            {
                throw new Exception("单据体明细为空或未传递，请检查");
            }

            AntiInject(request.DocumentNo, "到货通知单号");
            AntiInject(request.DocumentId, "单据Id");

            foreach (var item in request.DocumentDetail)
            {
                if (item.LineId.IsNull() || item.LineId.IsEmpty())
                {
                    throw new ArgumentException("单据体【唯一行号】为空或未传递，请检查");
                }
                if (item.ContractNo.IsNull() || item.ContractNo.IsEmpty())
                {
                    throw new ArgumentException("单据体【合同号】为空或未传递，请检查");
                }
                if (item.PurchaseOrderNo.IsNull() || item.PurchaseOrderNo.IsEmpty())
                {
                    throw new ArgumentException("单据体【采购订单号】为空或未传递，请检查");
                }
                if (item.MaterialCode.IsNull() || item.MaterialCode.IsEmpty())
                {
                    throw new ArgumentException("单据体【物料编码】为空或未传递，请检查");
                }
                if (item.SupplierCode.IsNull() || item.SupplierCode.IsEmpty())
                {
                    throw new ArgumentException("单据体【原始供应商】为空或未传递，请检查");
                }
                if (item.PlanArrivalNumber.IsNull() || item.PlanArrivalNumber.IsEmpty())
                {
                    throw new ArgumentException("单据体【计划到货数量】为空或未传递，请检查");
                }
                if (item.PlanArrivalTime.IsNull() || item.PlanArrivalTime.IsEmpty())
                {
                    throw new ArgumentException("单据体【计划到货日期】为空或未传递，请检查");
                }
                if (item.UnitId.IsNull() || item.UnitId.IsEmpty())
                {
                    throw new ArgumentException("单据体【主单位】为空或未传递，请检查");
                }
                if (item.AstUnitId.IsNull() || item.AstUnitId.IsEmpty())
                {
                    item.AstUnitId = item.UnitId;
                    item.ChangeRate = "1/1";
                }
                if (item.AstUnitId.IsNull() || item.AstUnitId.IsEmpty())
                {
                    throw new ArgumentException("单据体【辅单位】为空或未传递，请检查");
                }
                if (item.ChangeRate.IsNull() || item.ChangeRate.IsEmpty())
                {
                    throw new ArgumentException("单据体【换算率】为空或未传递，请检查");
                }
                if (item.Profile.IsNull() || item.Profile.IsEmpty())
                {
                    throw new ArgumentException("单据体【组织】为空或未传递，请检查");
                }
                if (item.BuyerCode.IsNull() || item.BuyerCode.IsEmpty())
                {
                    throw new ArgumentException("单据体【采购员】为空或未传递，请检查");
                }

            }

            List<RmNoticeOfArrivalDetail> updateDetailList = new List<RmNoticeOfArrivalDetail>();
            List<RmNoticeOfArrivalDetail> insertDetailList = new List<RmNoticeOfArrivalDetail>();
            foreach (var detail in request.DocumentDetail)
            {
                var itemDetailExist = DetailList.Find(x => x.onlyNumber == detail.LineId);

                // A stored line is raised only when the new planned quantity is larger. Stored 500
                // with request 600 becomes 600, and request 400 is ignored.
                if (itemDetailExist && detail.PlanArrivalNumber.Double() > itemDetailExist.planArrivalNumber)
                {
                    itemDetailExist.planArrivalNumber = detail.PlanArrivalNumber.Double();
                    updateDetailList.Add(itemDetailExist);
                }

                // The record converts to false when no stored line has this LineId, so such lines
                // are inserted under the existing header.
                if (!itemDetailExist)
                {
                    insertDetailList.Add(new RmNoticeOfArrivalDetail()
                    {
                        document_key = ord.Key,
                        document_no = ord.document_no,
                        onlyNumber = detail.LineId,
                        contract_no = detail.ContractNo,
                        sale_order = detail.PurchaseOrderNo,
                        material_code = detail.MaterialCode,
                        supplier_code = detail.SupplierCode,
                        agency_supplier_code = ((detail.AgencySupplierCode.IsEmpty() || detail.AgencySupplierCode.IsNull()) ? detail.SupplierCode : detail.AgencySupplierCode),
                        planArrivalNumber = detail.PlanArrivalNumber.Double(),
                        planArrivalTime = Convert.ToDateTime(detail.PlanArrivalTime).ToString(),
                        cunitid = detail.UnitId,
                        castunitid = detail.AstUnitId,
                        vchangerate = detail.ChangeRate,
                        Profile = detail.Profile,
                        csourcetype = detail.OrderBillType,
                        csourcetranstype = detail.OrderBusinessType,
                        cfirsttype = detail.ContractBillType,
                        cfirsttranstype = detail.ContractBusinessType,
                        ywy = detail.BuyerCode,
                        ywy_department = detail.BuyerDepartmentCode,
                        cell_color = detail.CellColor,
                        cell_eff = detail.CellEff,
                        cell_grade = detail.CellGrade,
                        cell_uop = detail.CellUop,
                        current_grade = detail.CurrentGrade,
                        is_gift = detail.IsGiveAway
                    });
                }


            }

            return Apewer.Source.SourceUtility.InTransaction(WmsDB, () =>
            {
                if (updateDetailList.Count > 0)
                {
                    foreach (RmNoticeOfArrivalDetail item in updateDetailList)
                    {
                        if (WmsDB.Update(item).NotEmpty())
                        {
                            return "采购到货通知单" + ord.document_no + "明细行" + item.onlyNumber + "更新失败！";
                        }
                    }
                }
                if (insertDetailList.Count > 0)
                {
                    foreach (RmNoticeOfArrivalDetail item in insertDetailList)
                    {
                        if (WmsDB.Insert(item).NotEmpty())
                        {
                            return "采购到货通知单" + ord.document_no + "明细行" + item.onlyNumber + "更新失败！";
                        }
                    }
                }

                // Success returns null here, where the create path returns "".
                return null;
            });
        }

        /// <summary>
        /// 采购到货通知单删除
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns>返回空代表成功，返回报错信息代表失败</returns>
        public string DeletePurChaseOrder(DeletePurchaseOrderRequest request)
        {
            // Purchase arrival notice removal: it throws when the document is unknown or has
            // already been used by a live wh_apply row.
            NoticeOfArrival ord;
            if (CheckPurChaseOrderIsExisit(request.DocumentNo, out ord) == false)
            {
                throw new Exception("单据号：" + request.DocumentNo + "不存在，无法进行删除");
            }
            if (CheckPurChaseOrderIsUsed(request.DocumentNo))
            {
                throw new Exception("单据号：" + request.DocumentNo + "已经使用，无法进行删除");
            }

            //执行删除操作
            string detailSql = $"update rm_notice_of_arrival set _flag = 2 where _key = '{ord.Key}';\r\nUPDATE rm_notice_of_arrival_detail set _flag = 2 where document_key = '{ord.Key}';";
            // One Execute call sends two statements that soft-delete the header and all its lines,
            // and Execute's message is returned.
            return WmsDB.Execute(detailSql).Message;
        }

        /// <summary>
        /// 判断到货通知单是否存在
        /// </summary>
        /// <param name="num">到货通知单单据号</param>
        /// <returns></returns>
        public bool CheckPurChaseOrderIsExisit(string num, out NoticeOfArrival ord)
        {
            ord = null;
            // Only live notices match. The first one fills ord and the return value tells whether
            // any exists.
            string sql = "select * from rm_notice_of_arrival where _flag = 1 and document_no = '" + EscapeSql(num) + "'";

            var orders = WmsDB.Query<NoticeOfArrival>(sql);
            if (orders.Count() > 0)
            {
                ord = orders.First();
            }
            return orders.Count() > 0;
        }

        /// <summary>
        /// 通过到货通知单号查询该到货通知单是否已经被消耗
        /// </summary>
        /// <param name="docNo">到货通知单单据号</param>
        /// <returns></returns>
        public bool CheckPurChaseOrderIsUsed(string docNo)
        {
            #region Check
            // A document counts as used only when a live wh_apply row references it under this
            // factory's profile.
            string sql = "SELECT * from wh_apply  where _flag = 1 and document_no = '" + EscapeSql(docNo) + "' and _profile = '" + EscapeSql(Factory.Profile) + "'";
            using (var res = WmsDB.Query(sql))
                return res.Rows > 0;
            #endregion

        }

        /// <summary>
        /// 获取到货通知单明细
        /// </summary>
        /// <param name="docNoKey"></param>
        /// <returns></returns>
        public List<RmNoticeOfArrivalDetail> GetRmNoticeOfArrivalDetails(string docNoKey)
        {
            // Returns all live lines of one notice by header key, whatever profile each line
            // carries.
            string sql = "SELECT * from rm_notice_of_arrival_detail where _flag = 1 and document_key = '" + EscapeSql(docNoKey) + "'";

            return WmsDB.Query<RmNoticeOfArrivalDetail>(sql).ToList();
        }


        /// <summary>
        /// Loads every live outsourcing list; callers filter them in memory.
        /// </summary>
        private ROutsourceMaterial[] QueryDbOutsourceMaterial()
        {
            return WmsDB.Query<ROutsourceMaterial>("select * from rm_outsource_materials where _flag = 1");
        }

        /// <summary>
        /// Returns the live detail lines of one outsourcing list, by parent key.
        /// </summary>
        private ROutsourceMaterialsDetail[] QueryDbOutsourceMaterialDetailByParent(string ParentKey)
        {
            return WmsDB.Query<ROutsourceMaterialsDetail>("select * from rm_outsource_material_detail where _flag = 1 and parent_key = '" + ParentKey + "'");
        }
        
        private RDistributeAllocation[] QueryDbDistributeAllocation()
        {
            // Loads every live allocation bill; both Add paths filter this array in memory by bill
            // number.
            return WmsDB.Query<RDistributeAllocation>("select * from rm_distribute_allocation where _flag = 1");
        }

        public RMaterial GetMaterialByCode(string material)
        {
            // Returns the first live material whose Code matches.
            return WmsDB.Query<RMaterial>("SELECT * from  rm_material where Code = '" + EscapeSql(material) + "' and _flag = 1 ").First();
        }

        public RMaterialBatch[] GetStockInBatch(string inBatchNo)
        {
            // The escaped number sits alone inside the IN list, so this matches one exact batch
            // Number.
            return WmsDB.Query<RMaterialBatch>("SELECT * from rm_material_batch where _flag = 1 and Number in ('" + EscapeSql(inBatchNo) + "')");
        }
        public List<RMaterialSubBatch> GetMaterialSubBatchByNo(string number)
        {
            // Returns every live sub-batch whose SubNumber equals the escaped number.
            return WmsDB.Query<RMaterialSubBatch>("select * from rm_material_sub_batch where SubNumber = '" + EscapeSql(number) + "'  and _flag = 1").ToList();
        }

    }
}
