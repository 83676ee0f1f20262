/*
 * Reads and writes raw-material warehouse data by building SQL text and running it through the
 * base accessor's Query, Execute, Insert, Update, Get, Delete and InTransaction helpers. It covers
 * material master rows with their attributes and opening stock, batch and sub-batch inspection
 * state, other stock-in, stock-out and return bills with their entries, sales records, arrival
 * notices and pallets. Most methods are standalone single queries, while SaveRMaterialData and
 * materialBackToCheck run several writes inside InTransaction and return the first failure message
 * or null. Reads mostly keep rows with _flag = 1, and the delete methods here mark rows with _flag
 * = 2. SaveRMaterialData expects CheckMaterialOpeningData to have passed first, because it parses
 * opening quantities with double.Parse.
 */
namespace One.Wms.Rm
{
    using Apewer;
    using Apewer.Source;
    using One;
    using One.MesGroup;
    using One.MesGroup.Business;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using static One.OneLanguageExtensions;

    /// <summary>
    /// Accessor for material, batch and bill tables. It holds no fields of its own: the profile
    /// passed to the constructors, exposed as RmProfile, is written into new rows and used to scope
    /// a few queries.
    /// </summary>
    public class RmMaterialAccessor : RmAccessorBase
    {
        public RmMaterialAccessor(string profile, OneLanguage lang) : base(profile, lang)
        {
        }
        /// <summary>
        /// The overload taking an IDbClient passes an existing source to the base instead of
        /// letting the base open its own from the profile.
        /// </summary>
        public RmMaterialAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang) { }

        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL literal by doubling each apostrophe;
        /// for example O'Neil becomes O''Neil, and null becomes an empty string. Only some
        /// concatenated values below go through it, so the ones that don't are spliced in as given.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
        /// <summary>
        /// Returns one page of materials plus the total count. The filtered query loads every
        /// matching row, then sorting and paging happen in memory, so the cost grows with the whole
        /// result and not with the page size.
        /// </summary>
        public PageItem<RMaterialPageModel> GetList(string materialType, string key, int page, string status, int size)
        {
            PageItem<RMaterialPageModel> result = new PageItem<RMaterialPageModel>();
            // Rows with Status 9 are excluded because DeleteMaterial writes Status 9 together with
            // _flag 2, and only _flag = 1 rows are read here anyway.
            string sql = @"select m._key Id, m.Code, m.Description, 
                m.MaterialTypeId, m.Remark, m.Unit, m.MaxStockNum, 
                m.Specification, m.RetailPrice, m.TradePrice, 
                m.MinRetailPrice, m.BuyPrice, m.Picture, 
                m.FormerStock, m.FormerStockNum, m.FormerCostPrice, 
                m.FormerTotal, m.FormerRemark, m.MinStockNum, 
                m.Status, m.CreateTime, m.CreateUserId, 
                m.CreateUserName
                from rm_material m 
                --left join WHS_Base.dbo.Users u on m.CreateUserId = u.Id 
               where m._flag = 1   and  m.Status <> 9 ";
            // Each filter is added only when its argument is non-empty, so passing all three empty
            // lists every live, non-deleted material.
            if (!string.IsNullOrEmpty(materialType))
            {
                sql += @" and m.MaterialTypeId ='" + materialType + "'";
            }
            if (!string.IsNullOrEmpty(key))
            {
                // The key is matched as a substring of either Code or Description, so a key of 12
                // finds codes and descriptions that contain 12 anywhere.
                sql += " and (m.Code like '%" + SqlText(key) + "%' or m.Description like '%" + SqlText(key) + "%')";
            }
            if (!string.IsNullOrEmpty(status))
            {
                sql += " and m.Status = '" + SqlText(status) + "'";
            }
            using (IQuery q = Query(sql))
            {
                // Skip and Take run after sorting by Id; for page 3 and size 20 the list skips 40
                // rows and keeps at most 20. A page of 0 or less gives a zero or negative skip
                // count, which LINQ treats as zero, so the first page comes back.
                var list = q.Fill<RMaterialPageModel>().OrderBy(s => s.Id).Skip((page - 1) * size).Take(size).ToList();
                result.Page = page;
                result.PageSize = size;
                // Total is the row count of the whole filtered query, not the size of the returned
                // page, so callers can work out the page count from it.
                result.Total = q.Rows;
                result.DataList = list;
                return result;
            }
        }

        /// <summary>
        /// Lists active materials of the given type keys together with a date string and the
        /// highest existing batch water code for that string, so callers can carry on a daily
        /// sequence.
        /// </summary>
        public List<RMaterialMode> GetList(List<string> materialType, string fcode)
        {
            var now = DateTime.Now;
            // datastring is fcode followed by the last two digits of the year and a two-digit
            // month and day; {1:00} pads month 3 to 03. The year part is already a two-character
            // string, so the format has no effect on it.
            string datastring = string.Format("{0}{1:00}{2:00}{3:00}", fcode, now.Year.ToString().Substring(2, 2), now.Month, now.Day);

            // The waterCode subquery looks in rm_material_batch for rows of this profile whose
            // DateStr equals the type code, or the material key when the type code is null, with
            // datastring appended, and takes the highest WaterCode. It is null when no batch
            // exists for that prefix yet.
            string sql = @"select distinct m._key as Id,n._key NId,m.Code,isnull(m.Description, '') Description,CONVERT(VARCHAR,m.Picture) as Picture,isnull(n.Name,'') Name,m.Unit,op.Remark as UnitName,m.cunitid,op2.Remark as castunit,m.castunitid,m.vchangerate,'" + datastring + @"' datastring, (SELECT top 1 WaterCode FROM  [rm_material_batch] where _flag =1 and rm_profile='" + RmProfile + "' and  DateStr=ISNULL(n.Code, m._key)+'" + datastring + @"'  ORDER BY WaterCode DESC) waterCode
                from rm_material m 
            left join rm_material_type n on m.MaterialTypeId = n._key and n.Status = 1
            left join rm_options op on op._key= m.Unit and op._flag = 1
            left join rm_options op2 on op2.Code= m.castunitid and op2._flag = 1
                where m._flag=1   and  n.ParentId!= '0' and m.Status=1 and n.Status=1 and  m.MaterialTypeId in ('" + string.Join("','", materialType) + "')";
            // Requires n.ParentId != '0' and n.Status = 1 in the WHERE clause, so only materials
            // whose type row exists and is not a top-level type are returned even though the join
            // is a left join. An empty type list becomes in (''), which only matches an empty type
            // key.
            return Query<RMaterialMode>(sql).ToList();
        }

        /// <summary>
        /// True when at least one active, live material has exactly this code. Inactive codes
        /// (Status 0) are not counted here, unlike the duplicate check in SaveRMaterialData.
        /// </summary>
        public bool CheckCode(string code)
        {
            string sql = @"select count(1) from rm_material where Status = 1 and Code = '" + code + "' and _flag = 1  ";
            using (IQuery q = Query(sql))
            {
                var count = (int)q.Value();
                return count > 0;
            }
        }

        /// <summary>
        /// True when any of the codes exists among active, live materials; it does not say which
        /// one, so callers needing the duplicates must query them separately.
        /// </summary>
        public bool CheckCode(List<string> code)
        {
            string sql = @"select count(1) from rm_material where Status = 1 and Code in ('" + string.Join("','", code) + "')  and _flag = 1";
            using (IQuery q = Query(sql))
            {
                var count = (int)q.Value();
                return count > 0;
            }
        }

        /// <summary>
        /// Validates the opening stock rows of a new material and returns null when they are fine
        /// or there is nothing to check. Edits, where model.Id is set, are not validated here.
        /// Checks run in order: duplicates within the request, numbers already stored, then
        /// required fields, and the first problem found is returned as a message from First.
        /// </summary>
        public string CheckMaterialOpeningData(EditRMaterialModel model)
        {
            if (model.OpeningData == null || model.OpeningData.Count < 1 || !string.IsNullOrEmpty(model.Id))
            {
                return null;
            }
            #region 校验
            var batchNos = model.OpeningData.Select(a => a.batchNO);
            // Compares the count of batch numbers with the count after TextUtility.Distinct; with
            // A, A and B the counts are 3 and 2, so the request is rejected before touching the
            // database.
            if (TextUtility.Distinct(batchNos).Count() != batchNos.Count())
            {
                return First(Lang, 320544, "期初库存内存在重复批次号");

            }
            // Looks up every requested batch number in rm_material_batch; any hit is reported as a
            // comma-joined list in the message.
            var cdata = CheckRepeatedBatchNo(batchNos);
            if (cdata.Count() > 0)
            {
                return First(Lang, 320545, "{0}：批次号存在重复", string.Join(",", cdata));
            }
            foreach (var item in model.OpeningData)
            {
                // Rows that already carry a key were stored earlier and are skipped; only new rows
                // must have batch number, original item number, stock and stock quantity.
                if (item.key.NotEmpty())
                {
                    continue;
                }
                if (item.batchNO.IsEmpty() || item.originalItemNo.IsEmpty() || item.formerStock.IsEmpty() || item.formerStockNum.IsEmpty())
                {
                    return First(Lang, 320546, "初期库存数据中批次号，原始料号，仓库，库存字段必须有值");
                }
            }
            #endregion
            return null;
        }

        /// <summary>
        /// Returns the batch numbers among the given ones that already exist in live
        /// rm_material_batch rows. The list has one entry per matching row, so a number stored
        /// twice appears twice, and an empty input becomes in ('').
        /// </summary>
        public List<string> CheckRepeatedBatchNo(IEnumerable<string> batchNos)
        {
            List<string> list = new List<string>();
            string sql = @"SELECT Number from rm_material_batch where _flag = 1 and Number in ('" + string.Join("','", batchNos) + "')";
            using (IQuery q = Query(sql))
            {
                if (q.Rows > 0)
                {
                    for (int i = 0; i < q.Rows; i++)
                    {
                        list.Add(q.Text(i, 0));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Creates or updates a material with its attributes, opening stock rows and opening
        /// batches, depending on whether model.Id is empty. Returns null on success or a message.
        /// All SQL text and batch objects are prepared first, then written inside InTransaction.
        /// </summary>
        public string SaveRMaterialData(EditRMaterialModel model, string userId, string UserName)
        {
            // Rejects the save when another material with Status 0 or 1 already uses the code; on
            // edit the row's own key is excluded so re-saving the same code is allowed.
            string sql = @"select 1 from rm_material where ( Status = 1 or Status = 0 ) and Code = '" + SqlText(model.Code) + "'   and _flag = 1 ";
            if (!string.IsNullOrEmpty(model.Id))
            {
                sql += @" and _key <> '" + SqlText(model.Id) + "'";
            }

            using (IQuery q = Query(sql))
            {
                if (q.Rows > 0)
                {
                    return First(Lang, 320547, "存在相同的料号，无法添加");
                }
            }
            if (!string.IsNullOrEmpty(model.Id))
            {
                // Rewrites every editable column of the existing row and sets _updated to the
                // current stamp. Numeric fields are written unquoted from their string form, so
                // they must format as plain SQL numbers.
                string up = string.Format(@"UPDATE [rm_material] SET  [_flag] = 1,  [Code] = N'{0}', [Description] = N'{1}', [MaterialTypeId] = N'{2}', [Status] = {3},  [Remark] = N'{4}', [Unit] = '{5}', [Specification] = N'{6}', [RetailPrice] = {7}, [TradePrice] = {8}, [MinRetailPrice] = {9}, [BuyPrice] = {10}, [Picture] = N'{11}', [FormerStock] = N'{12}', [FormerStockNum] = {13}, [FormerCostPrice] = {14}, [FormerTotal] = {15}, [FormerRemark] = N'{16}', [MinStockNum] = {17}, [MaxStockNum] = {18},  [_updated] = {19}  WHERE [_key] = N'{20}'",
                    SqlText(model.Code), SqlText(model.Description), SqlText(model.MaterialTypeId), model.Status, SqlText(model.Remark), SqlText(model.Unit),
                    SqlText(model.Specification), model.RetailPrice, model.TradePrice, model.MinRetailPrice, model.BuyPrice, SqlText(model.Picture),
                    SqlText(model.FormerStock), model.FormerStockNum, model.FormerCostPrice, model.FormerTotal, SqlText(model.FormerRemark), model.MinStockNum, model.MaxStockNum, DateTime.Now.Stamp(), SqlText(model.Id));

                // The delete text is only filled when attributes are sent, so an edit without
                // attributes keeps the stored ones, while an edit with attributes replaces all of
                // them.
                string delete = string.Empty;
                StringBuilder sqlBuilder = new StringBuilder();
                List<RMaterialBatch> batches = new List<RMaterialBatch>();
                if (model.Attributes?.Count() > 0)
                {
                    delete = "delete from rm_material_attribute where MaterialId = '" + model.Id + "';";
                    foreach (var item in model.Attributes)
                    {
                        // An attribute row is written only when AttributeId, AttrValue and
                        // AttrValueCode are all present; because the old rows are deleted first,
                        // an attribute sent with an empty value ends up removed.
                        if (item.AttributeId.NotEmpty() && !string.IsNullOrEmpty(item.AttrValue) && !string.IsNullOrEmpty(item.AttrValueCode))
                        {
                            sqlBuilder.Append(string.Format(" INSERT INTO [rm_material_attribute]([_key], [_flag], [MaterialId], [AttributeId], [AttrValue], [AttrValueCode], [_created], [_updated], [rm_profile])   VALUES (N'{0}', 1, '{1}', '{2}', N'{3}', N'{4}', {5}, null, N'{6}');",
                               Apewer.TextUtility.Key(), model.Id, item.AttributeId, item.AttrValue, item.AttrValueCode, DateTime.Now.Stamp(), RmProfile));
                        }
                    }
                }
                if (model.OpeningData?.Count > 0)
                {
                    foreach (var item in model.OpeningData)
                    {
                        // On edit, opening rows that already have a key are left as stored; only
                        // keyless rows are inserted and get a new batch.
                        if (item.key.IsEmpty())
                        {
                            sqlBuilder.Append(string.Format(@" INSERT INTO [rm_stock_initial_data]([_key], [_flag], [BatchNO], [OriginalItemNo], [FormerStock], [FormerStockNum], [FormerCostPrice], [FormerTotal], [FormerRemark], [CreateKey], [CreateName], [ItemKey], [ItemNo], [_created], [_updated], [rm_profile]) VALUES (
                                                   '{0}', 1,  '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', null, '{13}');", Apewer.TextUtility.Key(), item.batchNO, item.originalItemNo, item.formerStock, item.formerStockNum, item.formerCostPrice, item.formerTotal, SqlText(item.formerRemark), userId, UserName, model.Id, SqlText(model.Description), DateTime.Now.Stamp(), RmProfile));
                            // Each new opening row becomes a batch with Status 5 whose StockNum,
                            // ReceiveNum and FormerReceiveNum all equal the parsed quantity.
                            // double.Parse runs here, before the transaction starts, so a
                            // non-numeric quantity throws a FormatException and nothing is
                            // written.
                            batches.Add(new RMaterialBatch
                            {
                                Number = item.batchNO, MaterialTypeId = model.MaterialTypeId, MaterialCode = model.Code,
                                ReceiveNum = double.Parse(item.formerStockNum), FormerReceiveNum = double.Parse(item.formerStockNum),
                                SupplierBatchNumber = "", SupplierId = "", AgentSupplierId = "",
                                StockId = item.formerStock, LocationId = "", Status = 5, ReceiveUserId = "",
                                ReceiveTime = "", ProductionTime = "", TimeType = "", ValidTime = "", CreateTime = DateTime.Now.Lucid(true, true, true, true), NeedCheck = 0,
                                IsValid = 1, DateStr = "", StockNum = double.Parse(item.formerStockNum)
                            });
                        }
                    }
                }
                // Write order inside the transaction is the material update, the attribute delete,
                // the combined attribute and opening-stock inserts, then the batch inserts. Each
                // step returns its message on failure, so later steps do not run.
                return InTransaction(() =>
                {
                    var u = Execute(up);
                    if (!u.Success)
                    {
                        return u.Message;
                    }
                    if (delete.Length > 0)
                    {
                        IExecute d = Execute(delete);
                            if (!d.Success)
                            {
                                return d.Message;
                            }

                    }
                    if (sqlBuilder.Length > 0)
                    {
                        IExecute i = Execute(sqlBuilder.ToString());
                            if (!i.Success)
                            {
                                return i.Message;
                            }
                    }
                    if (batches.Count() > 0)
                    {
                        string msg = "";
                        // ForEach keeps inserting after a failed batch and only remembers that a
                        // failure happened, so one message is returned no matter how many batches
                        // failed.
                        batches.ForEach(batch =>
                        {
                            //写入批次表
                            if (Insert(batch, false).NotEmpty())
                            {
                                msg = First(Lang, 320548, "期初库存数据导入报错");
                            }
                        });
                        if (msg.NotEmpty())
                        {
                            return msg;
                        }
                    }
                    return null;
                });
            }
            else
            {
                // The new key is generated once and reused as MaterialId of the attributes and
                // ItemKey of the opening rows, which is what links the child rows to the new
                // material.
                string Key = Apewer.TextUtility.Key();

                // The insert also stores MaterialTypeIdName from model.MaterialTypeName, the
                // creator's id and name, the profile, and leaves _updated NULL.
                string insert = string.Format(@"  INSERT INTO [dbo].[rm_material]([_key], [_flag], [MaterialTypeId], [MaterialTypeIdName], [Code], [Description], [Status], [CreateTime], [CreateUserId], [Remark], [Unit], [Specification], [RetailPrice], [TradePrice], [MinRetailPrice], [BuyPrice], [Picture], [FormerStock], [FormerStockNum], [FormerCostPrice], [FormerTotal], [FormerRemark], [MinStockNum], [MaxStockNum], [_created], [_updated], [rm_profile], [CreateUserName]) VALUES 
                                    (N'{0}', 1, N'{1}', N'{2}', N'{3}', N'{4}', {5}, '{6}', '{7}', N'{8}', '{9}', N'{10}', {11}, {12}, {13}, {14}, N'{15}', N'{16}', {17}, {18}, {19}, N'{20}', {21}, {22}, {23}, NULL, N'{24}', '{25}');", Key, SqlText(model.MaterialTypeId), SqlText(model.MaterialTypeName), SqlText(model.Code), SqlText(model.Description), model.Status, DateTime.Now.Lucid(true, true, true, true), userId, SqlText(model.Remark), SqlText(model.Unit),
                     SqlText(model.Specification), model.RetailPrice, model.TradePrice, model.MinRetailPrice, model.BuyPrice, SqlText(model.Picture), SqlText(model.FormerStock), model.FormerStockNum, model.FormerCostPrice, model.FormerTotal, SqlText(model.FormerRemark), model.MinStockNum, model.MaxStockNum, DateTime.Now.Stamp(), RmProfile, UserName);
                StringBuilder sqlBuilder = new StringBuilder();
                List<RMaterialBatch> batches = new List<RMaterialBatch>();
                if (model.Attributes?.Count() > 0)
                {
                    foreach (var item in model.Attributes)
                    {
                        // AttributeId is tested through its string form here, whereas the edit
                        // path uses NotEmpty; the value and code still have to be non-empty.
                        if (!string.IsNullOrEmpty(item.AttributeId.ToString()) && !string.IsNullOrEmpty(item.AttrValue) && !string.IsNullOrEmpty(item.AttrValueCode))
                        {
                            sqlBuilder.Append(string.Format(@" INSERT INTO [rm_material_attribute]([_key], [_flag], [MaterialId], [AttributeId], [AttrValue], [AttrValueCode], [_created], [_updated], [rm_profile])   VALUES (
                                N'{0}', 1, '{1}', '{2}', N'{3}', N'{4}', {5}, null, N'{6}');", Apewer.TextUtility.Key(), Key, item.AttributeId, item.AttrValue, item.AttrValueCode, DateTime.Now.Stamp(), RmProfile));
                        }
                    }

                }
                if (model.OpeningData?.Count > 0)
                {
                    // On create every opening row is inserted and turned into a batch, whether or
                    // not it carries a key.
                    foreach (var item in model.OpeningData)
                    {
                        sqlBuilder.Append(string.Format(@" INSERT INTO [rm_stock_initial_data]([_key], [_flag], [BatchNO], [OriginalItemNo], [FormerStock], [FormerStockNum], [FormerCostPrice], [FormerTotal], [FormerRemark], [CreateKey], [CreateName], [ItemKey], [ItemNo], [_created], [_updated], [rm_profile]) VALUES (
                                                   '{0}', 1,  '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', null, '{13}');", Apewer.TextUtility.Key(), item.batchNO, item.originalItemNo, item.formerStock, item.formerStockNum, item.formerCostPrice, item.formerTotal, SqlText(item.formerRemark), userId, UserName, Key, SqlText(model.Description), DateTime.Now.Stamp(), RmProfile));

                        batches.Add(new RMaterialBatch
                        {
                            Number = item.batchNO, MaterialTypeId = model.MaterialTypeId, MaterialCode = model.Code,
                            ReceiveNum = double.Parse(item.formerStockNum), FormerReceiveNum = double.Parse(item.formerStockNum),
                            SupplierBatchNumber = "", SupplierId = "", AgentSupplierId = "",
                            StockId = item.formerStock, LocationId = "", Status = 5, ReceiveUserId = "",
                            ReceiveTime = "", ProductionTime = "", TimeType = "", ValidTime = "", CreateTime = DateTime.Now.Lucid(true, true, true, true), NeedCheck = 0,
                            IsValid = 1, DateStr = "", StockNum = double.Parse(item.formerStockNum)
                        });
                    }
                }
                // Same write order as the edit path minus the attribute delete: material insert,
                // child inserts in one statement, then batches.
                return InTransaction(() =>
                {
                    var i = Execute(insert);
                    if (!i.Success)
                    {
                        return i.Message;
                    }
                    if (sqlBuilder.Length > 0)
                    {
                        IExecute ii = Execute(sqlBuilder.ToString());
                        if (!ii.Success)
                        {
                            return ii.Message;
                        }

                    }
                    if (batches.Count() > 0)
                    {
                        string msg = "";
                        batches.ForEach(batch =>
                        {
                            //写入批次表
                            if (Insert(batch, false).NotEmpty())
                            {
                                msg = First(Lang, 320549, "期初数据关联母批报错");
                            }
                        });
                        if (msg.NotEmpty())
                        {
                            return msg;
                        }
                    }
                    return null;
                });
            }

        }



        /// <summary>
        /// Stamps CreateTime and the profile on each material of the caller's list, changing those
        /// objects, then inserts them in one call. True when the insert reports at least one row.
        /// </summary>
        public bool AddMaterial(List<RMaterial> model)
        {
            model.ForEach(a =>
            {
                a.CreateTime = DateTime.Now.Lucid(true, true, true, true);
                a.Profile = RmProfile;
            });
           return this.Insert(model).Rows > 0;
        }

        /// <summary>
        /// Imports one material with Status 0, which SaveRMaterialData's duplicate check still
        /// counts as taken. Returns 1 when Insert reports no error text and 0 otherwise.
        /// </summary>
        public int ImportMaterial(RMaterial item)
        {
            item.Status = 0;
            item.CreateTime = DateTime.Now.Lucid(true, true, true, true);
            item.Profile = RmProfile;
          return  this.Insert(item, false).IsEmpty() ? 1 : 0;
        }
        /// <summary>
        /// Loads the live row of this profile, copies the editable fields from the model and saves
        /// it with Update. Fields not copied, such as creation data, keep their stored values, and
        /// attributes and opening stock are not touched. False when the row is missing or Update
        /// returns a message.
        /// </summary>
        public bool UpdateMaterial(EditRMaterialModel model)
        {

            string sql = "select * from rm_material where _key = '" + SqlText(model.Id) + "' and _flag = 1 and rm_profile='" + RmProfile + "'";
            RMaterial entry = Query<RMaterial>(sql).FirstOrDefault();
            if (entry == null)
            {
                return false;
            }
            entry.MaterialTypeId = model.MaterialTypeId;
            entry.Code = model.Code;
            entry.Description = model.Description;
            entry.Status = model.Status;
            entry.Remark = model.Remark;
            entry.Unit = model.Unit;
            entry.Specification = model.Specification;
            entry.RetailPrice = model.RetailPrice;
            entry.TradePrice = model.TradePrice;
            entry.MinRetailPrice = model.MinRetailPrice;
            entry.BuyPrice = model.BuyPrice;
            entry.Picture = model.Picture;
            entry.FormerStock = model.FormerStock;
            entry.FormerStockNum = model.FormerStockNum;
            entry.FormerCostPrice = model.FormerCostPrice;
            entry.FormerTotal = model.FormerTotal;
            entry.FormerRemark = model.FormerRemark;
            entry.MinStockNum = model.MinStockNum;
            entry.MaxStockNum = model.MaxStockNum;
            return Update(entry).IsEmpty();
        }

        /// <summary>
        /// Returns materials with a non-null code whose type code is GLASS or GLASS2. The WHERE
        /// conditions on t make the left join behave like an inner join, so materials without a
        /// live type are left out.
        /// </summary>
        public RMaterial[] ListGlassMaterial()
        {
            return this.Query<RMaterial>(@"
select m.*
from rm_material m
left join rm_material_type t on t._key = m.materialtypeid and t._flag = 1
where m.code is not null and t._flag = 1 and t.code in ('GLASS', 'GLASS2')
");
        }

        /// <summary>
        /// Sets Status on the row whose key equals ids; the string is used as one key, not a list,
        /// and _flag is not checked. Returns null or the execute message.
        /// </summary>
        public string SetStatus(string ids, int status)
        {
            string sql = string.Format("update rm_material set Status ={0} where _key ='{1}'", status, ids);
            IExecute delete = Execute(sql);
            if (!delete.Success)
            {
                return delete.Message;
            }
            return null;
        }
        /// <summary>
        /// Loads the live rows for the numeric keys, sets Status in memory and saves them through
        /// Update. Keys that match no live row are ignored, and the result is true when at least
        /// one row was updated.
        /// </summary>
        public bool SetStatus(List<int> ids, int status)
        {

            string sql = "select * from rm_material where _key in (" + string.Join(",", ids) + ") and _flag = 1  ";
            var list = Query<RMaterial>(sql).ToList();
            list.ForEach(material =>
            {
                material.Status = status;
            });
            return Update(list).Rows > 0;
        }
        /// <summary>
        /// Marks one material deleted with Status 9 and _flag 2; queries that read _flag = 1 or
        /// exclude Status 9 then skip it.
        /// </summary>
        public string DeleteMaterial(string ids)
        {
            string sql = "update rm_material set Status = 9,_flag=2 where _key ='" + SqlText(ids) + "'";
            IExecute delete = Execute(sql);
            if (!delete.Success)
            {
                return delete.Message;
            }
            return null;
        }
        /// <summary>
        /// Same soft delete for several numeric keys, done by loading live rows and saving them
        /// through Update; keys already deleted are not loaded and so are not counted in the
        /// result.
        /// </summary>
        public bool DeleteMaterial(List<int> ids)
        {

            string sql = "select * from rm_material where _key in (" + string.Join(",", ids) + ") and _flag = 1  ";
            var list = Query<RMaterial>(sql).ToList();
            list.ForEach(material =>
            {
                material.Status = 9;
                material.Flag = 2;
            });
            return Update(list).Rows > 0;
        }
        /// <summary>
        /// Finds a live, non-deleted material by numeric key; the id is written unquoted. Returns
        /// null when none matches.
        /// </summary>
        public RMaterial GetById(int id)
        {
            string sql = string.Format(@"select * from rm_material where Status <> 9 and _key = {0} and _flag = 1  ", id);
            return Query<RMaterial>(sql).FirstOrDefault();
        }

        /// <summary>
        /// Filters on the Id column rather than _key and only returns active rows.
        /// </summary>
        public List<RMaterial> GetById(string dbName, List<int> ids)
        {
            string sql = @"select * from rm_material where Status = 1 and Id in (" + string.Join(",", ids) + ") and _flag = 1 ";
            return Query<RMaterial>(sql).ToList();
        }

        /// <summary>
        /// Returns every active, live material without paging.
        /// </summary>
        public List<RMaterial> GetMateria()
        {
            string sql = @"select * from rm_material where Status = 1  and _flag = 1  ";
            return Query<RMaterial>(sql).ToList();
        }

        /// <summary>
        /// Gathers what the edit form needs for one material: one row per attribute defined for its
        /// type with the stored value and code, or empty strings where nothing is stored, plus its
        /// live opening stock rows.
        /// </summary>
        public MaterialInfo GetMaterialList(string MaterialId)
        {
            // The WHERE clause keeps only rows where a type attribute matched, so a material whose
            // type defines no active attributes yields an empty attribute list.
            String sql = @"SELECT rm._key as MaterialId,rmta._key as AttributeId,ISNULL(rma.AttrValue, '') AttrValue,ISNULL(rma.AttrValueCode, '') AttrValueCode
                from rm_material rm
                left join rm_material_type_attribute rmta on rm.MaterialTypeId = rmta.MaterialTypeId and rmta._flag = 1 and rmta.Status = 1
                left join rm_material_attribute rma on rm._key = rma.MaterialId and rma.AttributeId = rmta._key and rma._flag =1
                WHERE rm._key='" + MaterialId + @"' and rm._flag = 1 and   rmta._key is not NULL ";

            var attInfo = Query<RMaterialAttributeClass>(sql).ToList();
            string sql2 = "select * from rm_stock_initial_data where ItemKey ='" + MaterialId + "' and _flag = 1 ";
            var initial = Query<RStockInitialData>(sql2).ToList();
            return new MaterialInfo
            {
                attInfo = attInfo,
                initial = initial
            };
        }

        /// <summary>
        /// 获取无源出库单子表列表
        /// </summary>
        /// <param name="bill_type">1：普通 2：补合格品标签单</param>
        public List<RWyStockOut> GetWyList(string bill_type)
        {
            // bill_type 1 also matches rows whose bill_type is null, 2 matches only 2, and any
            // other value applies no type filter. Rows are ordered by bill_no descending.
            string where = string.Empty;
            if (bill_type == "1")
            {
                where = " and (bill_type = 1 or bill_type is null)";
            }
            else if (bill_type == "2")
            {
                where = " and bill_type = 2";
            }
            string sql = @"select * from rm_wy_stockout where _flag = 1 " + where + " order by bill_no desc ";
            return Query<RWyStockOut>(sql).ToList();
        }
        /// <summary>
        /// 获取物料批次挑选列表
        /// </summary>
        public List<RMaterialExamineList> GetMaterialExamineList(
                   string code, string materialTypeId, string number, int type, string stockrole)
        {
            // type 2 selects batches with Status 2; any other type selects Status 3 or 4 with
            // IsValid 0 or 1. The fragments start with and because they are appended after where
            // 1=1 and A._flag = 1.
            string sql = "";
            if (type == 2)
            {
                sql += string.Format("and A.Status = {0} ", type);
            }
            else
            {
                sql += "and (A.Status=3 or A.Status=4  ) and (A.IsValid = 0 or A.IsValid = 1)";
            }
            if (!string.IsNullOrEmpty(code))
            {
                sql += "and B.Code = '" + code + "' ";
            }
            if (!string.IsNullOrEmpty(number))
            {
                sql += "and A.Number = '" + number + "' ";
            }
            if (!string.IsNullOrEmpty(materialTypeId))
            {
                sql += "and A.MaterialTypeId = '" + materialTypeId + "'";
            }
            // Batches are joined to materials by code and to unit options both by key (E) and by
            // code (u1, u2), so unit names appear only when those option rows are live.
            string list = @"select A._key as Id, A.Number, A.MaterialTypeId, A.FormerReceiveNum, A.SupplierBatchNumber, A.SupplierId, A.ReceiveTime, 
                        A.Status, A.IsValid, A.MaterialCode, B.Description, B.Unit, C.Name MaterialTypeName, A.SupplierId SuppliersName, E.Remark UnitName,B.vchangerate,u1.Remark as cunit,u2.Remark as castunit
                        from  rm_material_batch A
                        left join  rm_material B  on A.MaterialCode = B.Code and B.Status = 1 and B._flag=1
                        left join rm_material_type C on A.MaterialTypeId = C._key and C.Status = 1  and C._flag=1
                        --left join rm_suppliers D on A.SupplierId = D._key and D.Status = 1 
                        left join [rm_options] u1 on u1.Code = B.cunitid and u1._flag = 1
                        left join [rm_options] u2 on u2.Code = B.castunitid and u2._flag = 1
                        left join rm_options E on B.Unit = E._key and E.Status = 1  and E._flag=1
                        where 1=1 and A._flag = 1    " + sql + " ";
            // The text false turns the stock filter off; otherwise the comma list becomes a quoted
            // IN list, so S1,S2 turns into in ('S1','S2').
            if (stockrole != "false")
            {
                list += " and A.StockId in ('" + stockrole.Replace(",", "','") + "')";
            }
            return Query<RMaterialExamineList>(list).ToList();
        }
        /// <summary>
        /// 获取子批每钟检查项目名称
        /// </summary>
        /// <param name="id">批次Id</param>
        public List<string> GetSubBatchCheckName(string id)
        {
            // Returns the distinct rule names recorded for one id in rm_material_sub_batch_check,
            // using GROUP BY instead of DISTINCT; an empty list when there are none.
            List<string> Name = new List<string>();
            string sql = @" select RuleName from [rm_material_sub_batch_check] where SubBatchId= '" + id + "' GROUP BY SubBatchId,RuleName";
            using (IQuery q = Query(sql))
            {
                if (q.Rows < 1)
                {
                    return Name;
                }
                foreach (DataRow item in q.Table.Rows)
                {
                    Name.Add(item[0].ToString());
                }

                return Name;
            }
        }
        /// <summary>
        /// Returns dynamic rows holding the key and SubNumber of each sub-batch of the given batch.
        /// </summary>
        public List<object> GetCheckInfo(string batchId, string maxstring, string dtstring)
        {
            string sql = @"select rmb._key SubBatchId,rmb.SubNumber from rm_material_sub_batch rmb
                        where rmb.BatchId = '" + batchId + "'";
            return Dynamic(sql).ToList();
        }
        /// <summary>
        /// Returns the process log rows of a material type whose _created equals the latest
        /// _created among its live rows; several rows sharing that time are all returned.
        /// </summary>
        public List<RMaterialProcessLog> GetSearchNum(string materialTypeId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select * ");
            sql.Append(@"from  rm_material_process_log ");
            sql.Append(@"where MaterialTypeId =  '" + materialTypeId + "'");
            sql.Append(@" and _created = (select Max(_created) from  rm_material_process_log ");
            sql.Append(@"where MaterialTypeId =  '" + materialTypeId + "' and _flag = 1 )");
            return Query<RMaterialProcessLog>(sql.ToString()).ToList();
        }

        /// <summary>
        /// Inserts all logs in one call and returns the insert's Message.
        /// </summary>
        public string InsertMaterialProcessLog(List<RMaterialProcessLog> model)
        {
            return this.Insert(model).Message;
        }
        /// <summary>
        /// Returns the text from Insert, which the other callers in this class treat as empty on
        /// success.
        /// </summary>
        public string InsertMaterialSubBatchCheck(RMaterialSubBatchCheck rmsbc)
        {
            return this.Insert(rmsbc, false);
        }
        /// <summary>
        /// 更改是否检验状态
        /// </summary>
        public string UpdateMaterialSubBatch(string subNumber, string batchId, int status)
        {
            // Writes status into IsValid of the sub-batch matching both SubNumber and BatchId;
            // status goes in unquoted.
            string sql = string.Format(@"
            update rm_material_sub_batch 
            set IsValid = {0}
            where SubNumber = '{1}'
            and BatchId = '{2}'", status, subNumber, batchId);
            IExecute changestatus = Execute(sql);
            if (!changestatus.Success)
            {
                return changestatus.Message;
            }
            return null;

        }

        /// <summary>
        /// Removes the check results of one sub-batch. The batch key is compared with SubBatchId,
        /// matching the GetCheckRules join where A.BatchId = B.SubBatchId, so that column holds the
        /// batch key.
        /// </summary>
        public string DeleteMaterialIsValid(string subNumber, string batchId)
        {
            string sql = @"
            delete from rm_material_sub_batch_check 
            where SubBatchId = '" + batchId + @"' and SubNumber = '" + subNumber + "'";
            IExecute changestatus = Execute(sql);
            if (!changestatus.Success)
            {
                return changestatus.Message;
            }
            return null;

        }

        /// <summary>
        /// status 1 sets the batch to Status 4 with IsValid 1; any other value sets Status 3 with
        /// IsValid equal to status, written unquoted. status must not be null because Equals is
        /// called on it.
        /// </summary>
        public string UpdateMaterialIsValid(string id, string status)
        {
            string sql = "";
            if (status.Equals("1"))
            {
                sql = string.Format(@"update rm_material_batch
                    set Status = 4
                    , IsValid =  {0}
                    , _updated = '{1}'
                    where _key = '{2}'", status, DateTime.Now.Stamp(), id);
            }
            else
            {
                sql = string.Format(@"update rm_material_batch
                    set Status = 3
                    , IsValid = {0}
                    , _updated = '{1}'
                    where _key = '{2}'", status, DateTime.Now.Stamp(), id);
            }
            IExecute changestatus = Execute(sql);
            if (!changestatus.Success)
            {
                return changestatus.Message;
            }
            return null;

        }

        /// <summary>
        /// Same result as the status 1 branch of UpdateMaterialIsValid, Status 4 with IsValid 1,
        /// but _updated is not changed.
        /// </summary>
        public string UpdateStatus(string id)
        {
            string sql = @"
            update rm_material_batch
            set Status = 4
            , IsValid = 1
            where _key = '" + id + "'";
            IExecute changestatus = Execute(sql);
            if (!changestatus.Success)
            {
                return changestatus.Message;
            }
            return null;
        }
        /// <summary>
        /// 获取批次列表
        /// </summary>
        public List<RMaterialSubBatch> GetMaterialSubBatchIsOrNo(string number)
        {
            // The argument is compared with BatchId, the batch key, and only sub-batches that
            // already have an inspection result (IsValid not null) are returned.
            string sql = @"select * from rm_material_sub_batch 
                        where BatchId = '" + number + "'  and IsValid is not null";

            return Query<RMaterialSubBatch>(sql).ToList();
        }
        public List<RStockInLog> GetStockInLog(string batchnumber)
        {
            // Returns every stock-in log row with this batch number, with no _flag filter.
            string sql = @"select * from [rm_stock_in_log] 
                        where BatchNumber = '" + batchnumber + "'";

            return Query<RStockInLog>(sql).ToList();
        }
        public List<NoticeOfArrival> GetNoticeMessage(string document_no)
        {
            // Returns every arrival notice row with this document number, with no _flag filter.
            string sql = @"select * from [notice_of_arrival] 
                        where document_no = '" + document_no + "'";

            return Query<NoticeOfArrival>(sql).ToList();
        }

        /// <summary>
        /// 获取批次列表
        /// </summary>
        public List<RMaterialSubBatch> GetMaterialSubBatchPage(string sub, string no)
        {
            // Finds sub-batches of the batch whose Number equals sub and whose SubNumber contains
            // no. The condition on B in WHERE drops batches that have no sub-batches.
            string sql = @"select B.* 
                        from rm_material_batch A
                        left join rm_material_sub_batch B on A._key = B.BatchId
                        where A.Number = '" + sub + "' and B.SubNumber like '%" + no + "%'";

            return Query<RMaterialSubBatch>(sql).ToList();
        }

        /// <summary>
        /// 检验结果接口
        /// </summary>
        public List<object> GetCheckRules(string number, string materialTypeId, string ids)
        {
            // Builds a pivot of check results for a batch: one row per sub-batch with a row
            // number, its SubNumber, one column per rule defined for the material type, and
            // IsValid. The rule names are spliced in as column names, so they must be valid bare
            // SQL identifiers.
            string list = @"select _key as Id, MaterialTypeId, RuleName, RuleType
                            from rm_check_rules
                            where MaterialTypeId = '" + materialTypeId + @"' ";
            var data = Query<RCheckRulesList>(list).ToList();
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select ROW_NUMBER() OVER (ORDER BY A.SubNumber) AS 序号, A.SubNumber 子批号, ");
            for (int i = 0; i < data.Count; i++)
            {
                // For rules Width and Length this adds ISNULL(B.Width, '') as Width and
                // ISNULL(B.Length, '') as Length, with a comma after each because A.IsValid
                // follows.
                sql.Append(@"ISNULL(B." + data[i].RuleName + ", '') as " + data[i].RuleName + ", ");
            }
            sql.Append(@"A.IsValid 检验结果 from(");
            sql.Append(@"select * from rm_material_sub_batch A where 0 = 0 ");
            if (!string.IsNullOrEmpty(ids))
            {
                // ids goes inside in ('...') unchanged, so several keys must already be joined as
                // k1','k2; this branch also keeps sub-batches that have no result yet.
                sql.Append(@"and A._key in ('" + ids + @"') and A.BatchId = '" + number + @"') A ");
            }
            else
            {
                sql.Append(@"and A.BatchId ='" + number + @"' and A.IsValid is not null) A ");
            }
            sql.Append(@"left join (select SubBatchId, SubNumber");
            // The inner select takes max(case ...) per rule for each SubBatchId and SubNumber,
            // turning one check row per rule into one column per rule. The last rule gets no
            // trailing comma because from follows; with no rules the inner select is just the two
            // key columns, which is still valid.
            for (int i = 0; i < data.Count; i++)
            {
                if (i == data.Count - 1)
                {
                    sql.Append(@",max(case RuleName when '" + data[i].RuleName + @"' then RuleValue end) '" + data[i].RuleName + @"' ");
                }
                else
                {
                    sql.Append(@",max(case RuleName when '" + data[i].RuleName + @"' then RuleValue end) '" + data[i].RuleName + @"', ");

                }
            }
            sql.Append(@"from rm_material_sub_batch_check group by SubBatchId, SubNumber) B ");
            sql.Append(@"on A.SubNumber = B.SubNumber and A.BatchId = B.SubBatchId ");
            return Dynamic(sql.ToString()).ToList();

        }
        /// <summary>
        /// Returns the check rules of one material type without any status or flag filter.
        /// </summary>
        public List<RCheckRulesList> GetCheckRulesList(string materialTypeId)
        {
            string list = @"select _key as Id, MaterialTypeId, RuleName, RuleType
                            from rm_check_rules
                            where MaterialTypeId = '" + materialTypeId + @"' ";
            return Query<RCheckRulesList>(list).ToList();
        }


        /// <summary>
        /// Lists live batches with material, type, stock, location and unit names. status is a
        /// comma list of statuses, each trimmed and escaped, so 5, 6 becomes in ('5','6'), and
        /// seach matches part of the batch number.
        /// </summary>
        public List<BatchListModel> SearchBatchList(string seach, string status)
        {
            string sql = "";
            if (!status.IsEmpty())
            {
                sql += "and b.Status in ('" + string.Join("','", status.Split(',').Select(x => SqlText(x.Trim()))) + "')";
            }
            if (!seach.IsEmpty())
            {
                sql += "and b.Number like '%" + SqlText(seach) + "%'  ";
            }
            string s = @"select distinct b.*,c._key MaterialId,
                                c.Description AS MaterialDesc,
                                g.Name AS MaterialTypeName,
                                '' AS SupplierName,
                                h.Code as Unit
                                ,e.Name AS StockName,
                                f.LocationName AS StockLocationName,
                                g._key as MaterialTypeId,
                                g.Code as MaterialTypeCode,
                                u1.Remark as cunit,
                                u2.Remark as castunit
                                from rm_material_batch b
                                left join rm_material c on c.Code= b.MaterialCode
                                left join rm_stock e on e._key =b.StockId 
                                left join rm_stock_location f on f._key = b.LocationId
                                left join rm_material_type g on g._key = b.MaterialTypeId
                                left join rm_options h on h._key = c.Unit and h.Status = 1
                                left join rm_options u1 on u1.Code = b.cunitid
                                left join rm_options u2 on u2.Code = b.castunitid
                                where b._flag = 1 " + sql + "  ";
            using (IQuery q = Query(s))
            {
                // Fill may give null, in which case the method returns null rather than an empty
                // list.
                return q.Fill<BatchListModel>()?.ToList();
            }
        }

        /// <summary>
        /// Puts an inspected batch back to the start of inspection. Sub-batches are read before the
        /// transaction so their numbers are known; inside it the batch gets Status 2 with IsValid
        /// null, all its sub-batches get IsValid null, and each sub-batch's check rows are deleted.
        /// The first failure message is returned and stops the remaining steps.
        /// </summary>
        public string materialBackToCheck(string batchId)
        {
            string sql1 = @"select * from rm_material_sub_batch  where  BatchId = '" + SqlText(batchId) + "'";
            List<RMaterialSubBatchList> sublist = Query<RMaterialSubBatchList>(sql1).ToList();
            return InTransaction(() =>
            {
                string sql = @"
                update rm_material_batch 
                set Status = 2
                , IsValid = null
                where _key = '" + SqlText(batchId) + "'";
                IExecute changestatus = Execute(sql);
                if (!changestatus.Success)
                {
                    return changestatus.Message;
                }
                string sql2 = @"
                update rm_material_sub_batch 
                set IsValid = null
                where  BatchId = '" + SqlText(batchId) + "'";
                IExecute changestatus2 = Execute(sql2);
                if (!changestatus2.Success)
                {
                    return changestatus2.Message;
                }
                foreach (var item in sublist)
                {
                    string sql3 = @"delete from rm_material_sub_batch_check where SubBatchId = '" + SqlText(batchId) + "' and SubNumber = '" + SqlText(item.SubNumber) + "'";
                    IExecute changestatus3 = Execute(sql3);
                    if (!changestatus3.Success)
                    {
                        return changestatus3.Message;
                    }
                }
                return null;
            });


        }

        public ROtherStockin StockInCreateBillNo(string billstr)
        {
            // Returns the most recently created bill whose bill_no begins with billstr, or null.
            // Characters such as % or _ in billstr act as LIKE wildcards.
            string sql = @"select top 1 * from rm_other_stockin where bill_no like '" + billstr + @"%'  order by _created desc";
            return Query<ROtherStockin>(sql).FirstOrDefault();

        }

        public ROtherStockinReturn StockInReturnCreateBillNo(string billstr)
        {
            // Same prefix lookup on stock-in return bills, newest by _created.
            string sql = @"select top 1 * from rm_other_stockin_return where bill_no like '" + billstr + @"%'  order by _created desc";
            return Query<ROtherStockinReturn>(sql).FirstOrDefault();

        }

        public ROtherStockOut StockOutCreateBillNo(string billstr)
        {
            // Same prefix lookup on other stock-out bills.
            string sql = @"select top 1 * from rm_other_stockout where bill_no like '" + billstr + @"%'  order by _created desc";
            return Query<ROtherStockOut>(sql).FirstOrDefault();

        }

        public RWyStockOut StockWyOutCreateBillNo(string billstr)
        {
            // Same prefix lookup on rm_wy_stockout bills; deleted rows are not excluded.
            string sql = @"select top 1 * from rm_wy_stockout where bill_no like '" + billstr + @"%'  order by _created desc";
            return Query<RWyStockOut>(sql).FirstOrDefault();

        }

        public List<RWyStockOutLog> GetStockWyOutByBillNo(string billstr)
        {
            // Live log rows of one rm_wy_stockout bill, newest first.
            string sql = @"select * from rm_wy_stockout_log where _flag = 1 and bill_no = '" + billstr + @"' order by _created desc";
            return Query<RWyStockOutLog>(sql).ToList();

        }



        /// <summary>
        /// Lists live other stock-in bills, newest first, with department and business-type names
        /// from rm_options and a text label for bill types 0, 1 and 2; other types get an empty
        /// label.
        /// </summary>
        public List<ROtherStockinList> GetROtherStockInList(string billtype)
        {
            string where = "";
            if (!string.IsNullOrEmpty(billtype))
            {
                where += " and a.bill_type = '" + SqlText(billtype) + "'";
            }
            string sql = @"SELECT  a._key,a.bill_no,a.bill_type,
                            CASE a.bill_type
	                            WHEN 0 THEN '其他入库'
								WHEN 1 THEN '采购入库'
								WHEN 2 THEN '资产入库'
	                            ELSE ''
                            END bill_type_desc,
                            a.receive_org,
                            a.purchase_org,
							a.supplier_key,
                            op3.Remark as receive_dept_name,
                            op4.Remark as purchase_dept_name,
                            op5.Remark as business_type_desc,
                            a.bill_date,
                            a.status,
                            a.operator_code,
                            --log.NccReturnNO as NccReturnNO,
                            a.operator_name
                            FROM rm_other_stockin a
                            LEFT JOIN rm_options op3 on op3._key = a.receive_dept
                            LEFT JOIN rm_options op4 on op4._key = a.purchase_dept
                            LEFT JOIN rm_options op5 on op5._key = a.business_type
                            --LEFT JOIN rm_other_stockin_log log on log.bill_no = a.bill_no and log.action ='confirm'
                            WHERE a._flag = 1  " + where + @"
                            order by a._created desc";

            using (IQuery q = Query(sql))
            {
                return q.Fill<ROtherStockinList>()?.ToList();
            }
        }
        public ROtherStockin GetROtherStockIn(string key)
        {
            return Get<ROtherStockin>(key, 1);
        }
        /// <summary>
        /// Returns the live entries of one stock-in bill with stock, location and unit names;
        /// supplier is always an empty string here. DISTINCT drops rows duplicated by the joins.
        /// </summary>
        public List<ROtherStockInEntry> GetROtherStockInEntryList(string key)
        {
            string sql = @"SELECT distinct a._key,
                        a._flag,
                        a.parent_key,
                        a.material_key,
                        a.material_code,
                        a.specification,
                        a.stock_key,
                        s.Name as stock_name,
                        a.stock_loc_key,
                        sl.LocationName as stock_loc_name,
                        a.receivable_qty,
                        a.stockin_qty,
                        a.unit_key,
                        op1.Remark as unit,
                        a.batch_no,
                        a.supplier_key,
                        '' as supplier,
                        a.quality_keep_number,
                        a.quality_keep_unit,
                        a.remark,
                        a.cunitid,
                        a.castunitid,
                        a.castunit,
                        a.vchangerate,
                        a.cast_stockin_qty,
                        a.material_typeid,
                        a.agentSupplier,
                        a.agentSupplier_key
                        FROM rm_other_stockin_entry a
                        LEFT JOIN rm_material b ON a.material_key = b._key
                        LEFT JOIN rm_material_type c ON c._key = b.MaterialTypeId 
                        LEFT JOIN rm_stock s on s._key = a.stock_key
                        LEFT JOIN rm_stock_location sl on sl._key = a.stock_loc_key
                        LEFT JOIN rm_options op1 on op1._key = a.unit_key
                        WHERE a._flag = 1 and a.parent_key='" + key + "'";
            return this.Query<ROtherStockInEntry>(sql).ToList();
        }

        /// <summary>
        /// Stamps the accessor's profile on the header before inserting it; the return is the
        /// insert's error text.
        /// </summary>
        public string InsertOtherStockIn(ROtherStockin info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }

        public string UpdateOtherStockIn(ROtherStockin info)
        {
            return this.Update(info);
        }
        /// <summary>
        /// Same profile stamping for a stock-in entry.
        /// </summary>
        public string InsertOtherStockInEntry(ROtherStockInEntry info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }

        /// <summary>
        /// Same profile stamping for a batch created from a stock-in.
        /// </summary>
        public string InsertOtherBatch(RMaterialBatch info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }

        public string UpdateOtherStockInEntry(ROtherStockInEntry info)
        {
            return this.Update(info);
        }
        /// <summary>
        /// Counts live stock-in entries that use the batch number; the rows are loaded and counted
        /// in memory.
        /// </summary>
        public int CheckOtherStockInBatch(string batchno)
        {
            string sql = @"SELECT * FROM rm_other_stockin_entry where  batch_no ='" + batchno + "' and _flag =1 ";
            return this.Query<ROtherStockInEntry>(sql).ToList().Count;
        }

        /// <summary>
        /// Returns the live entry with this key, or null.
        /// </summary>
        public ROtherStockInEntry CheckOtherStockInBykey(string key)
        {
            string sql = @"SELECT * FROM rm_other_stockin_entry where  _key ='" + key + "' and _flag =1 ";
            return this.Query<ROtherStockInEntry>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Deletes the header through Delete and stops with its message on failure; only then marks
        /// every entry of that header with _flag 2.
        /// </summary>
        public string DeleteOtherStockin(string key)
        {
            string sql = this.Delete<ROtherStockin>(key);
            if (!sql.IsEmpty())
            {
                return sql;
            }
            string sqlEntry = "update rm_other_stockin_entry SET _flag = 2  where parent_key = '" + key + "'";
            IExecute updateentry = Execute(sqlEntry);
            if (!updateentry.Success)
            {
                return updateentry.Message;
            }
            return null;
        }
        /// <summary>
        /// The key is a header key: every entry under that parent is marked _flag 2, not one entry.
        /// </summary>
        public string DeleteOtherStockinEntry(string key)
        {
            string sql = "update rm_other_stockin_entry SET  _flag = 2  where parent_key = '" + key + "'";
            IExecute delete = Execute(sql);
            if (!delete.Success)
            {
                return delete.Message;
            }
            return null;
        }
        /// <summary>
        /// Writes the new status onto the header; entries are not touched.
        /// </summary>
        public string AuditOtherStockin(string key, int status)
        {
            string sql = string.Format(@"update rm_other_stockin SET status = {0} where _key = '{1}'", status, key);
            IExecute delete = Execute(sql);
            if (!delete.Success)
            {
                return delete.Message;
            }
            return null;
        }

        /// <summary>
        /// Returns the first live stock-in entry for the batch with bill, material, stock and unit
        /// details; the stock-out quantity is the constant 0.0 in this query.
        /// </summary>
        public StockInInfoRes GetStockInInfoByBatchNo(string batchNo)
        {
            string sql = @"SELECT os.bill_no as BillNo,ose.batch_no as BatchNo,ose.material_code as MaterialCode,c.description as MaterialName,c.MaterialTypeIdName as MaterialTypeName,ose.specification as Specification
                    ,rs.Name as StockName,rsl.LocationName as StockLocName,ose.receivable_qty as ReceivableQty,ose.stockin_qty as StockinQty,ose.supplier_key as Supplier,ro.Remark as Unit,0.0 as SotckoutQty,ose._created as StockInTime
                    from rm_other_stockin_entry ose
                    left join rm_other_stockin os on ose.parent_key=os._key
                    LEFT JOIN rm_material c ON ose.material_key = c._key
                    left join rm_stock rs on ose.stock_key=rs._key
                    left join rm_stock_location rsl on ose.stock_loc_key=rsl._key
                    left join rm_options ro on ro._key=ose.unit_key
                    where ose.batch_no ='" + batchNo + "' and ose._flag = 1 ";
            return this.Query<StockInInfoRes>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Returns the first live material with exactly this code, or null.
        /// </summary>
        public RMaterial GetMaterialByCode(string material)
        {
            string sql = @"SELECT * from  rm_material
                    where Code = '" + material + @"' and _flag = 1 ";
            return this.Query<RMaterial>(sql).FirstOrDefault();
        }


        /// <summary>
        /// Lists batches in Status 5 whose number contains batchNo, oldest first. StockOutQty is
        /// FormerReceiveNum minus ReceiveNum minus StockNum; with 100, 20 and 30 it is 50.
        /// ProductionTime falls back to CreateTime when empty.
        /// </summary>
        public List<StockInInfoRes2> GetStockInListByBatchNo(string batchNo)
        {
            string where = "";

            if (!string.IsNullOrEmpty(batchNo))
            {
                where += " and a.Number like '%" + batchNo + "%'";
            }

            string sql = @"select a._key EntryKey,  a.Number BatchNo,c.MaterialTypeIdName MaterialTypeName
                            ,a.MaterialCode MaterialCode,c.Description MaterialName,a.StockNum StockinQty,b.Remark Unit
                            ,a.SupplierBatchNumber,rsl.LocationName StockLocName,rs.Name StockName,a.SupplierId Supplier
                            ,a.AgentSupplierId AgentSupplier,a.FormerReceiveNum-a.ReceiveNum-a.StockNum StockOutQty
                            ,ISNULL(a.ProductionTime, a.CreateTime) ProductionTime ,a.TimeType QualityKeepUnit,a.ValidTime QualityKeepNumber
                            ,a.WarehousingTime StockInTimeStr,c.castunitid,c.cunitid,c.vchangerate,b2.Remark as castunit,null as StockInTime
                            ,a.StockId stock_key,a.LocationId location_key
                                        from rm_material_batch a
										LEFT JOIN rm_material c ON a.MaterialCode = c.Code
										left join rm_options b on b.Code=c.cunitid and b._flag = 1 
										left join rm_options b2 on b2.Code=c.castunitid and b2._flag = 1
										left join rm_stock_location rsl on a.LocationId=rsl._key
										left join rm_stock rs on a.StockId=rs._key
										where a.Status=5 and a._flag=1  " + where + " ORDER BY a._created ";

            return this.Query<StockInInfoRes2>(sql).ToList();
        }

        /// <summary>
        /// Same columns as GetStockInListByBatchNo without the agent supplier, stock and location
        /// keys, but matching the batch number exactly.
        /// </summary>
        public List<StockInInfoRes2> PDAGetStockInListByBatchNo(string batchNo)
        {
            string where = "";

            if (!string.IsNullOrEmpty(batchNo))
            {
                where += " and a.Number = '" + batchNo + "'";
            }

            string sql = @"select a._key EntryKey,  a.Number BatchNo,c.MaterialTypeIdName MaterialTypeName,a.MaterialCode MaterialCode,c.Description MaterialName,a.StockNum StockinQty,b.Remark Unit,a.SupplierBatchNumber,rsl.LocationName StockLocName,rs.Name StockName,a.SupplierId Supplier,a.FormerReceiveNum-a.ReceiveNum-a.StockNum StockOutQty,ISNULL(a.ProductionTime, a.CreateTime) ProductionTime ,a.TimeType QualityKeepUnit,a.ValidTime QualityKeepNumber ,a.WarehousingTime StockInTimeStr,c.castunitid,c.cunitid,c.vchangerate,b2.Remark as castunit,null as StockInTime
                                        from rm_material_batch a
										LEFT JOIN rm_material c ON a.MaterialCode = c.Code
										left join rm_options b on b.Code=c.cunitid and b._flag = 1 
										left join rm_options b2 on b2.Code=c.castunitid and b2._flag = 1
										left join rm_stock_location rsl on a.LocationId=rsl._key
										left join rm_stock rs on a.StockId=rs._key
										where a.Status=5 and a._flag=1  " + where + " ORDER BY a._created ";

            return this.Query<StockInInfoRes2>(sql).ToList();
        }

        /// <summary>
        /// Live log rows matching return key, bill number and action together, newest first.
        /// </summary>
        public List<RmReturnBillLog> GetBillReturnLogFromBillNo(string return_key, string bill_no, string action)
        {
            string sql = @"select * from rm_return_bill_log where _flag = 1 and return_key = '" + return_key + @"' and bill_no = '" + bill_no + @"' and action = '" + action + @"' order by _created desc";
            return Query<RmReturnBillLog>(sql).ToList();
        }
        /// <summary>
        /// Lists stock-out entries of bills other than bill_type 2, with the summed bill_type 2
        /// quantities grouped by in_entry_key joined as his. An entry is kept when his is absent or
        /// his.outqty plus its own stockout_qty is above zero: 10 with a total of -10 sums to 0 and
        /// is dropped, 10 with -4 gives 6 and is kept.
        /// </summary>
        public List<StockInInfoRes> GetStockOutListByBatchNo(string batchNo, string materialCode)
        {
            string where = "";

            if (!string.IsNullOrEmpty(batchNo))
            {
                where += " and entry.batch_no like '%" + batchNo + "%'";
            }
            if (!string.IsNullOrEmpty(materialCode))
            {
                where += " and entry.material_code  like '%" + materialCode + "%'";
            }

            string sql = @"select entry._key EntryKey,main.bill_no as BillNo, main.bill_date as BillDate,a.Number BatchNo,entry.material_type_name MaterialTypeName,a.MaterialCode MaterialCode,entry.specification MaterialName,a.StockNum as StockinQty,entry.stockout_qty StockOutQty,entry.unit as Unit,a.SupplierBatchNumber,entry.stock_loc_name StockLocName,entry.stock_name StockName,a.SupplierId Supplier,ISNULL(a.ProductionTime, a.CreateTime) ProductionTime ,a.TimeType QualityKeepUnit,a.ValidTime QualityKeepNumber ,a.WarehousingTime StockInTimeStr,entry.castunitid,entry.cunitid,entry.vchangerate,entry.castunit--,his.outqty
                                        from rm_other_stockout main
                                        left join rm_other_stockout_entry entry on main._key = entry.parent_key 
                                        left join rm_material_batch a on entry.batch_no = a.Number
                                        left join (SELECT distinct entry.in_entry_key as _key,sum(entry.stockout_qty) outqty from  rm_other_stockout main
				                                        left join rm_other_stockout_entry entry on main._key = entry.parent_key
				                                        where main.bill_type = 2 and main._flag = 1 and entry._flag = 1 
				                                        GROUP BY entry.in_entry_key
				                         ) his on his._key = entry._key
                                        where entry._flag = 1 and a._flag=1 and main._flag=1 and  main.bill_type <> 2 and (his.outqty is null or (his.outqty+ entry.stockout_qty) >0)   " + where + @" 
                                        order by main._updated desc";
            return this.Query<StockInInfoRes>(sql).ToList();
        }

        public ROtherStockOutEntry[] GetStockOutByStockInBatch(string inBatchNo)
        {
            // Returns the live stock-out entries that used this batch number.
            var sql = @"SELECT * from rm_other_stockout_entry where _flag = 1 and batch_no='" + inBatchNo + "'";
            return Query<ROtherStockOutEntry>(sql);
        }

        public List<RMaterialBatch> GetStockInBatch(string inBatchNo)
        {
            // The number goes inside in ('...'), so a caller can pass several numbers already
            // joined as A','B.
            var sql = @"SELECT * from rm_material_batch where _flag = 1 and Number in ('" + inBatchNo + "')";
            return Query<RMaterialBatch>(sql).ToList();
        }

        public IExecute SetStockBatch(string inBatchNo, double num)
        {
            // Writes the batch's stock quantity and derives its status: 0 or less sets Status 6,
            // anything above sets Status 5. For example num 0 gives Status 6 and num 2.5 gives
            // Status 5.
            var sql = string.Format("update\trm_material_batch set StockNum ={0} {1} where  _flag=1 and Number='{2}'", num, num <= 0 ? " , Status = 6 " : " , Status = 5", inBatchNo);
            return Execute(sql);
        }

        public IExecute SetStockSubBatch(string inBatchNo, double num)
        {
            // Writes the stock quantity of one live sub-batch without changing any status.
            var sql = string.Format("update\trm_material_sub_batch set StockNum ={0} where  _flag=1 and SubNumber='{1}'", num, inBatchNo);
            return Execute(sql);
        }

        public IExecute SetStockBatch2(string inBatchNo, double num)
        {
            // Unlike SetStockBatch, a zero or negative quantity leaves Status as it is; only a
            // positive one sets Status 5.
            var sql = string.Format("update\trm_material_batch set StockNum ={0} {1} where  _flag=1 and Number='{2}'", num, num > 0 ? " , Status = 5 " : "", inBatchNo);
            return Execute(sql);
        }

        public List<ROStockOutRes> GetROtherStockOutList(string billtype)
        {
            string where = "";
            if (!string.IsNullOrEmpty(billtype))
            {
                where += " and a.bill_type = '" + SqlText(billtype) + "'";
            }
            // Lists live stock-out bills with labels for types 0, 1 and 2, department and business
            // names, line area name and the NccReturnNO of the confirm log. DISTINCT removes exact
            // duplicates, but two different confirm logs still give two rows.
            string sql = @"SELECT distinct a._key,a.bill_no,a.bill_type,
                            CASE a.bill_type
	                            WHEN 0 THEN '其他出库'
                                WHEN 1 THEN '生产领用'
                                WHEN 2 THEN '领料退库'
	                            ELSE ''
                            END bill_type_desc,
                            a.department_code,
                            op1.Remark as department_name,
                            op2.Remark as business_type_desc,
                            a.bill_date,
                            a.area,
                            a.line_area,
                            a.work_order,
                            a.operator_code,
                            a.operator_name,
                            a.remark,
                            a.status,
                            a.pick_user,
                            log.NccReturnNO as NccReturnNO,
                            a._created,
							s.Name as line_area_name
                            FROM rm_other_stockout a
                            LEFT JOIN rm_options op1 on op1._key = a.department_code
                            LEFT JOIN rm_options op2 on op2._key = a.business_type
                            LEFT JOIN rm_stock s on s._key = a.line_area
                            LEFT JOIN rm_other_stockout_log log on log.bill_no = a.bill_no and log.action ='confirm'
                            WHERE a._flag = 1  " + where + @"
                            order by a._created desc";
            return this.Query<ROStockOutRes>(sql).ToList();
        }
        public List<ROtherStockOutLog> GetRmOtherStockOutLogList(string profile, string billNo)
        {
            // Log rows of one stock-out bill; the profile argument plays no part in the query.
            var sql = @"select * from rm_other_stockout_log where _flag = 1 and bill_no = '" + billNo + "'";
            return Query<ROtherStockOutLog>(sql).ToList();
        }

        /// <summary>
        /// Lists sales with the given enable value, newest update first. When
        /// MeltezaNccClient.Required is true, sales whose sale_no starts with ZPFH are left out.
        /// </summary>
        public List<RMMaterialSale> GetROtherMetailSaleList(string status)
        {
            string sql = @"select * from rm_material_sale where _flag=1 and enable='" + status + "'  order by _updated desc";
            if (MeltezaNccClient.Required)
            {
                sql = @"select * from rm_material_sale where _flag=1 and enable='" + status + "' and left(sale_no,4) <> 'ZPFH'  order by _updated desc";
            }
            return this.Query<RMMaterialSale>(sql).ToList();
        }

        public List<RMMaterialSaleLogMain> GetROtherMetailSaleListFinish()
        {
            // Each live log main row is joined to its sale detail, the customer from the mes_group
            // database, and the sum of checknumber over its log rows; enable is always 9 in the
            // result.
            string sql = @"select a.*,b.sale_no sale_no_main,b.onlynumber onlynumber_main,b.material_code,b.discrip_tionOf_goods,c.name customer,d.checknumber,'9' enable
                from rm_material_sale_log_main a
                left join rm_material_sale_detail b
                on a.onlynumber = b._key
                left join mes_group.dbo.biz_customer c
                on b.customer_code = c.code
                left join (select main_key,sum(checknumber) checknumber from rm_material_sale_log group by main_key) d
                on a._key = d.main_key
                where a._flag=1
                order by a._updated desc";
            return this.Query<RMMaterialSaleLogMain>(sql).ToList();
        }

        public List<RMMaterialSaleLog> GetROtherMetailSaleListLogFinish(string key)
        {
            // Returns the log rows of one main key with material details, stock name, and supplier
            // and agent names resolved through supplier to company in the mes_group database.
            string sql = @"select a.*,b.material_code materialCode,b.discrip_tionOf_goods discripTionOfGoods,e.name supplierName1,e1.name agentSupplierName1,f.Name stockName
                from rm_material_sale_log a
                left join rm_material_sale_detail b
                on a.onlynumber = b._key
                left join rm_material_batch c
                on a.batchno = c.Number
                left join mes_group.dbo.biz_supplier d
                on c.SupplierId = d._key
                left join mes_group.dbo.biz_company e
                on d.company_key = e._key
                left join mes_group.dbo.biz_supplier d1
                on c.AgentSupplierId = d1._key
                left join mes_group.dbo.biz_company e1
                on d1.company_key = e1._key
                left join rm_stock f
                on c.StockId = f._key
                where a._flag = 1 and main_key = '" + key + "'";
            return this.Query<RMMaterialSaleLog>(sql).ToList();
        }


        public List<MetailSaleDetail> GetROtherMetailSaleDetail(string keys)
        {
            // Live detail rows of one sale key, newest update first.
            string sql = @"select * from rm_material_sale_detail where _flag=1 and sale_no_key='" + keys + @"'  order by _updated desc";
            return this.Query<MetailSaleDetail>(sql).ToList();
        }

        public List<MetailSaleDetail> GetSaleMetailDetail(string keys)
        {
            // Joins each detail to its log rows, so a detail with several logs appears once per
            // log. Names stored on the detail take precedence over names on the log.
            string sql = @"select a.*, b.batchno BatchNo,b.checknumber CheckNumber,b.SupplierId,ISNULL(a.supplier_name, b.SupplierName) SupplierName,b.SupplierCode,b.AgentSupplierId,ISNULL(a.agent_supplier_name, b.AgentSupplierName)   agentSupplierName ,b.agentSupplierCode
                            from  rm_material_sale_detail a
                            left join rm_material_sale_log b on  a._key = b.onlynumber
                            where sale_no_key = '" + keys + "'";
            return this.Query<MetailSaleDetail>(sql).ToList();
        }
        public List<RMMaterialSaleLogMain> GetROtherMetailSaleByKey(string key)
        {
            // key goes inside in ('...'), so several keys can be passed pre-joined as k1','k2; the
            // same holds for the three lookups below.
            string sql = @"select * from rm_material_sale_log_main where _flag=1 and _key in ('" + key + @"')";
            return this.Query<RMMaterialSaleLogMain>(sql).ToList();
        }

        public List<RMMaterialSaleLog> GetROtherMetailSaleLogByKey(string key)
        {
            string sql = @"select * from rm_material_sale_log where _flag=1 and main_key in ('" + key + @"')";
            return this.Query<RMMaterialSaleLog>(sql).ToList();
        }

        public List<RMMaterialSaleDetail> GetROtherMetailSaleDetailByKey(string key)
        {
            string sql = @"select * from rm_material_sale_detail where _flag=1 and _key in ('" + key + @"')";
            return this.Query<RMMaterialSaleDetail>(sql).ToList();
        }
        public List<RMMaterialSale> GetRmMetailSaleByKey(string key)
        {
            string sql = @"select * from rm_material_sale where _flag=1 and _key in ('" + key + @"')";
            return this.Query<RMMaterialSale>(sql).ToList();
        }
        /// <summary>
        /// Returns stock batches of the given material codes, then fills supplier, agent, stock and
        /// unit names in memory. keys goes inside in ('...'), so several codes must be joined as
        /// A','B.
        /// </summary>
        public List<BatchSaleNum> GetStockInfo(string keys, bool type)
        {
            var sql = string.Empty;
            if (!type)
            {
                // type false: any live batch with positive stock.
                sql = @"select Number,StockNum,0 usedNum,MaterialCode, SupplierId, AgentSupplierId,cunitid,castunitid,vchangerate,StockId from  rm_material_batch where StockNum>0 and _flag=1 and MaterialCode in ('" + keys + @"')";
            }
            else
            {
                // type true: batches with Status 5 or 6 whose WarehousingTime compares greater
                // than the current year as text; a value that starts with the year and has more
                // characters after it sorts after the bare year and passes.
                sql = $"select Number,StockNum,0 usedNum,MaterialCode, SupplierId, AgentSupplierId,cunitid,castunitid,vchangerate,StockId from  rm_material_batch where WarehousingTime > '{DateTime.Now.Year}' and status in (5, 6) and _flag=1 and MaterialCode in ('{keys}')";
            }
            var list = Query<BatchSaleNum>(sql).ToList();
            if (list.NotEmpty())
            {
                // The service is created only when rows were found and is disposed when the
                // enrichment ends.
                using (One.MesGroup.Business.Service ss = new One.MesGroup.Business.Service())
                {
                    var suplist = ss.ListSupplier(false, true);
                    var comlist = ss.ListCompany();
                    // Options and stocks are loaded once per call and searched in memory for every
                    // record instead of being joined in SQL.
                    var optionlist = Query<ROptions>(1).ToList();
                    var stocklist = Query<RStock>(1).ToList();
                       // Enrichment runs only when both supplier and company lists are non-empty;
                       // otherwise the batches come back without supplier, stock or unit names at
                       // all.
                       if (suplist.NotEmpty() && comlist.NotEmpty()) {
                        foreach (var record in list)
                        {
                            if (record.SupplierId.NotEmpty())
                            {
                                var sup = CollectionUtility.FindAll(suplist, x => x.Key == record.SupplierId).FirstOrDefault();
                                // Supplier and company lookups go key to supplier, then the
                                // supplier's CompanyKey to company, and the entity's own bool
                                // conversion decides whether a match was found.
                                if (sup)
                                {
                                    var com = CollectionUtility.FindAll(comlist, x => x.Key == sup.CompanyKey).FirstOrDefault();
                                    if (com)
                                    {
                                        record.SupplierCode = com.Code;
                                        record.SupplierName = com.Name;
                                    }
                                }
                            }
                            if (record.AgentSupplierId.NotEmpty())
                            {
                                var sup = CollectionUtility.FindAll(suplist, x => x.Key == record.AgentSupplierId).FirstOrDefault();
                                if (sup)
                                {
                                    var com = CollectionUtility.FindAll(comlist, x => x.Key == sup.CompanyKey).FirstOrDefault();
                                    if (com)
                                    {
                                        record.AgentSupplierCode = com.Code;
                                        record.AgentSupplierName = com.Name;
                                    }
                                }
                            }
                            if (record.StockId.NotEmpty())
                            {
                                var stock = stocklist.FindAll(x => x.Key == record.StockId).FirstOrDefault();
                                if (stock)
                                {
                                    // stockCode receives the stock's Name, not a code.
                                    record.stockCode = stock.Name;
                                }
                            }
                            // A unit code that has no option row throws, which aborts the whole
                            // call, not just this record.
                            if(record.cunitid.NotEmpty())
                            {
                                var cunit = optionlist.FindAll(x => x.Code == record.cunitid);
                                    if (cunit.Count() == 0)
                                    {
                                        throw new Exception("找不到代码为" + record.cunitid + "的单位，请维护数据");
                                    }
                                record.cunit = cunit.First().Remark;
                            }
                            if (record.castunitid.NotEmpty())
                            {
                                var castunit = optionlist.FindAll(x => x.Code == record.castunitid) ;
                                    if (castunit.Count() == 0)
                                    {
                                        throw new Exception("找不到代码为"+ record.castunitid + "的单位，请维护数据");
                                    }
                                record.castunit = castunit.First().Remark;
                            }
                        }
                    }
                }
            }
            return list;
        }

        public List<RMaterialBatch> GetBatchInfo(string number)
        {
            // Returns live batches for one number or several pre-joined as A','B.
            var sql = @"select * from  rm_material_batch where   _flag=1 and Number in ('" + number + @"')";
            return Query<RMaterialBatch>(sql).ToList();
        }

        public List<RMaterialSubBatch> GetSubBatchInfo(string number)
        {
            // Same lookup on sub-batches by SubNumber.
            var sql = @"select * from  rm_material_sub_batch where   _flag=1 and SubNumber in ('" + number + @"')";
            return Query<RMaterialSubBatch>(sql).ToList();
        }

        public StockOutInfoDetail ROtherStockOutDetail(string key)
        {
            // Builds the detail of one stock-out by following stockin_entry_key to the stock-in
            // entry and its bill, then adding material, unit, stock, location and line area names.
            string sql = @"SELECT oso._key as [Key],oso.bill_no as OutBillNo,oso._created as OutTime,ose.batch_no as InBatchNo,os.bill_no as InBillNo,ose._created as InTime
										,ose.material_code as MaterialCode,c.description as MaterialName,c.MaterialTypeIdName as MaterialTypeName,ose.specification as Specification
										,ro.Remark as Unit,ose.stockin_qty as StockInQty,oso.stockout_qty as StockOutQty,rs.Name as StockName,rsl.LocationName as StockLocName,oso.status as Status,
										oso.creator as Creator,ose.supplier_key as Supplier
										,oso.area as Area,rs1.Name as LineArea,oso.work_order as WorkOrder
										from rm_other_stockout oso
										left join rm_other_stockin_entry ose on ose._key=oso.stockin_entry_key
										left join rm_other_stockin os on ose.parent_key=os._key
										LEFT JOIN rm_material c ON ose.material_key = c._key
										left join rm_options ro on ro._key=ose.unit_key
										left join rm_stock rs on ose.stock_key=rs._key
                    left join rm_stock_location rsl on ose.stock_loc_key=rsl._key
										left join rm_stock rs1 on rs1._key=oso.line_area
										WHERE oso._flag = 1 and oso._key = '" + key + "'";
            return this.Query<StockOutInfoDetail>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Stamps the profile before inserting the stock-out header.
        /// </summary>
        public string InsertOtherStockOut(ROtherStockOut info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }

        public string InsertWyStockOut(RWyStockOut info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }

        public string UpdateOtherStockOut(ROtherStockOut info)
        {
            return this.Update(info);
        }
        public string UpdateWyrStockOut(RWyStockOut info)
        {
            return this.Update(info);
        }
        /// <summary>
        /// Stamps the profile before inserting a stock-out entry.
        /// </summary>
        public string InsertOtherStockOutEntry(ROtherStockOutEntry info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }


        /// <summary>
        /// Stamps the profile before inserting an authorized-state entry.
        /// </summary>
        public string InsertWyStockOutEntryAuthorizedState(RWyStockOutEntryAuthorizedState info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }
        public string UpdateOtherStockOutEntry(ROtherStockOutEntry info)
        {
            return this.Update(info);
        }

        public ROtherStockOut GetROtherStockOut(string key)
        {
            return Get<ROtherStockOut>(key, 1);
        }

        public List<ROtherStockOut> GetROtherStockOutByBillno(string billno)
        {
            // Matches the bill number without a _flag filter, so deleted bills are included.
            string sql = @"SELECT * FROM rm_other_stockout  WHERE bill_no ='" + billno + "'";
            return this.Query<ROtherStockOut>(sql).ToList();
        }
        public RWyStockOut GetRWyStockOut(string key)
        {
            return Get<RWyStockOut>(key, 1);
        }
        public List<ROtherStockOutEntry> GetROtherStockOutEntryList(string key)
        {
            // Live entries of one stock-out bill.
            string sql = @"SELECT a.* FROM rm_other_stockout_entry a  WHERE a._flag = 1 and a.parent_key='" + key + "'";
            return this.Query<ROtherStockOutEntry>(sql).ToList();
        }
        public List<ROtherStockOutEntry> GetROtherStockOutEntryListReturn(string key)
        {
            // Entries of live bill_type 2 bills that point back at the given entry through
            // in_entry_key, as summed in GetStockOutListByBatchNo.
            string sql = @"SELECT distinct entry.* from  rm_other_stockout main
                                left join rm_other_stockout_entry entry on main._key = entry.parent_key 
                                where main.bill_type = 2 and main._flag = 1 and entry._flag = 1 and entry.in_entry_key = '" + key + "'";
            return this.Query<ROtherStockOutEntry>(sql).ToList();
        }
        public List<RWyStockOutEntryAuthorizedState> GetWyStockOutEntryList(string key)
        {
            // Live authorized-state entries under one parent key.
            string sql = @"SELECT a.* FROM rm_wy_stockout_entry_AuthorizedState a  WHERE a._flag = 1 and a.parent_key='" + key + "'";
            return this.Query<RWyStockOutEntryAuthorizedState>(sql).ToList();
        }
        public List<RWyStockOutEntryAuthorizedState> GetWyAuthorizedStateEntryList(string key)
        {
            // Runs the same query as GetWyStockOutEntryList.
            string sql = @"SELECT a.* FROM rm_wy_stockout_entry_AuthorizedState a  WHERE a._flag = 1 and a.parent_key='" + key + "'";
            return this.Query<RWyStockOutEntryAuthorizedState>(sql).ToList();
        }

        public ROtherStockOutEntry CheckOtherStockOutBykey(string key)
        {
            // Returns the live stock-out entry with this key, or null.
            string sql = @"SELECT * FROM rm_other_stockout_entry where  _key ='" + key + "' and _flag =1 ";
            return this.Query<ROtherStockOutEntry>(sql).FirstOrDefault();
        }

        public string DeleteOtherStockOutEntry(string key)
        {
            // The key is a header key: every entry of that stock-out bill is marked _flag 2.
            string sql = "update rm_other_stockout_entry SET  _flag = 2  where parent_key = '" + key + "'";
            IExecute delete = Execute(sql);
            if (!delete.Success)
            {
                return delete.Message;
            }
            return null;
        }

        public List<RMaterial> GetMaterialListByCode(string material)
        {
            // Codes go inside in ('...'), so several must be joined as A','B.
            string sql = @"SELECT * from  rm_material
                    where Code in ('" + material + @"') and _flag = 1 ";
            return this.Query<RMaterial>(sql).ToList();
        }


        public RmReturnBillEntry[] RmReturnBillEntryList(string billKey)
        {
            // Entries of one return bill with stock quantity, material, type, supplier, stock and
            // location taken from the linked batch.
            string sql = @"SELECT a.*,b.StockNum as stock_qty,b.MaterialCode as material_code,c.Description as material_desc,d.Name as material_type, b.SupplierId as supplier_key ,e.Name as stock_name,f.LocationName as location_name
                                    from rm_return_bill_entry a
                                    left join rm_material_batch b on a.batch_key = b._key
                                    left join rm_material c on c.Code = b.MaterialCode
                                    left join rm_material_type d on d._key = c.MaterialTypeId
                                    left join rm_stock e on e._key = b.StockId
                                    left join rm_stock_location f on f._key = b.LocationId
                                    where a._flag = 1 and a.parent_key='" + billKey + "'";
            return Query<RmReturnBillEntry>(sql);
        }
        public RmReturnBill[] RmReturnBillList(string billtype)
        {
            // Lists live return bills, optionally of one type, with material description and type,
            // newest update first.
            string where = "";
            if (!string.IsNullOrEmpty(billtype))
            {
                where += " and  a.bill_type = '" + SqlText(billtype) + "'";
            }
            string sql = @"SELECT a.*,c.Description as return_material_desc,d.Name as return_material_type
                                    from rm_return_bill a
                                    left join rm_material c on c.Code = a.return_material_code
                                    left join rm_material_type d on d._key = c.MaterialTypeId
                                    where a._flag = 1  " + where + @"
                                    order by a._updated desc";
            return Query<RmReturnBill>(sql);
        }
        public RmReturnBill RmReturnBillCreateBillNo(string billstr)
        {
            // Prefix lookup like the other CreateBillNo methods; the table name comes from
            // WmsAccessorBase.Table for the return bill type.
            string sql = @"select top 1 * from " + WmsAccessorBase.Table<RmReturnBill>() + @" where bill_no like '" + billstr + @"%'  order by _created desc";
            return Query<RmReturnBill>(sql).FirstOrDefault();
        }

        public List<CGReturnListResponse> GetCGNotice(string type)
        {
            // Lists type 2 arrival notices whose details have material codes starting with M, with
            // summed planned and received quantities. CreateTime turns the millisecond _created
            // into a date at a fixed eight-hour offset: 90061 ms adds 1 whole minute, then 30061
            // ms, giving 08:01:30 on the base day.
            var sql = string.Format(@"SELECT
	a._key AS Id,
	a.document_no AS DocumentNo,
	CONVERT (
		VARCHAR ( 20 ),
		DATEADD( MS, a._created % 60000, DATEADD( MI, a._created / 60000, '1970-01-01 08:00:00.000' ) ),
		120 
	) AS CreateTime,
	SUM ( b.planArrivalNumber ) AS PlanNum,
	SUM ( b.receiveArrivalNumber ) AS FinishedNum 
FROM
	rm_notice_of_arrival a
	LEFT JOIN rm_notice_of_arrival_detail b ON b.document_key = a._key 
WHERE
	a._flag = 1 
	AND a.type = {0} 
    and b.material_code like 'M%'
	AND b._flag = 1 
GROUP BY
	a._key,
	a.document_no,
	a._created", 2);

            return this.Query<CGReturnListResponse>(sql).ToList();
        }

        public RMNoticeOfArrival GetArrivalByKey(string key)
        {
            string sql = "select * from rm_notice_of_arrival where _flag = 1 and _key = '" + key + "'";
            return this.Query<RMNoticeOfArrival>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Details of one arrival notice with a row number by creation order. The WHERE conditions
        /// on b and c drop details whose material or supplier company is missing or not live.
        /// </summary>
        public List<CGRetrunDetailResponse> GetArrivalDetailByArrivalKey(string key)
        {
            string strSql = @"SELECT 
row_number ( ) OVER ( ORDER BY a._created ) AS Seq,
a._key as Id,
a.document_no as DocumentNo,
a.onlyNumber as OnlyNumber,
a.material_code as MaterialCode,
b.Description as MaterialDesc,
b.MaterialTypeIdName as MaterialSpec,
b.Specification as MaterialModel,
c.name as Supplier,
a.planArrivalNumber as PlanNum,
a.receiveArrivalNumber as FinishedNum,
a.planArrivalTime as PlanTime,
a.agency_supplier_code as SupplierCode

FROM
	rm_notice_of_arrival_detail a
	LEFT JOIN rm_material b ON a.material_code = b.Code 
	LEFT JOIN [mes_group].[dbo].[biz_company] c on a.agency_supplier_code = c.Code
WHERE
	a.document_key = '" + key + @"' 
	AND a._flag = 1 
	AND b._flag = 1
	AND c._flag = 1";

            return this.Query<CGRetrunDetailResponse>(strSql).ToList();
        }

        /// <summary>
        /// Lists live pallets with the given status, 2 by default. preNbr, a newline-separated
        /// list, takes precedence over the partial match blurNbr; P1 and P2 on two lines become in
        /// ('P1','P2'). Items are not trimmed, so input with CRLF keeps a trailing carriage return.
        /// </summary>
        public List<WhPackPallets> GetPallets(string blurNbr, string preNbr, string stockId, int status = 2)
        {
            string sql = "";
            if (!preNbr.IsEmpty())
            {
                var items = preNbr.Split('\n');
                sql += " and pallet_nbr in ('" + string.Join("','", items.Select(x => SqlText(x))) + "')";
            }
            else if (!blurNbr.IsEmpty())
            {
                sql += " and pallet_nbr like '%" + SqlText(blurNbr) + "%'";
            }
            if (!stockId.IsEmpty())
            {
                sql += " and warehouse_key = '" + SqlText(stockId) + "'";
            }
            var strSql = string.Format(@"select * from wh_pack_pallets where _flag = 1 and status = {0} {1}", status, sql);

            return Query<WhPackPallets>(strSql).ToList();
        }

        public List<WhPackPallets> GetPallatByKey(string keys)
        {
            // Only live pallets with status 2 are returned; keys can be pre-joined as k1','k2.
            string sql = "SELECT * FROM wh_pack_pallets WHERE _flag = 1 and status = 2 and _key in ('" + keys + "')";

            return Query<WhPackPallets>(sql).ToList();
        }

        public List<assembly_status> GetPalletAssemblyByPalletKeys(string keys)
        {
            // Serial rows of the given pallets; the trailing semicolon is part of the query text.
            string sql = "SELECT _key,_flag,serial_nbr,pallet_nbr,materialCode FROM wh_assembly_status WHERE _flag = 1 and pallet_key in ('" + keys + @"');";

            return Query<assembly_status>(sql).ToList();
        }
        public List<CGReturnFinishedSupplier> GetPalletSupplierByPalletKeys(string keys)
        {
            // Picks each pallet's supplier from its apply when non-empty, else the move log's
            // local_factory, else an empty string. Only status 2 pallets with a move log key or an
            // apply of type CG or TH are returned.
            string sql = @"select 
                a._key keys, 
                case                                                                                -- 供应商
                    when c.supplier_key is not null and c.supplier_key <> '' then c.supplier_key    -- 优先使用申请单中的供应商
                    when h.local_factory is not null then h.local_factory 
                    else ''
                end supplierKey
                from wh_pack_pallets a
                left join wh_apply c on a.applyKey = c._key
                left join wh_cr_movepallet_log h on h._key = a.cr_key
                where a._flag = 1 and a.status = 2 and ((a.cr_key <> '' and a.cr_key is not null) or c.applyType = 'CG' or c.applyType = 'TH') and a._key in ('" + keys + @"');";

            return Query<CGReturnFinishedSupplier>(sql).ToList();
        }

        public Department GetOwnerDepartInfo(string department)
        {
            // Returns the first department with this id, or null.
            string sql = @"select * from oa_department where id = '" + department + @"'";
            return Query<Department>(sql).ToList().FirstOrDefault();
        }

        public List<CGReturnFinishedRecordResponse> GetFinishedWhReturnBills()
        {
            // One row per return bill with the summed pallet_qty cast to int. NccReturnNO is part
            // of the grouping, so a bill with several live confirm logs appears once per log.
            string sql = @"SELECT
	a._key AS 'key',
	a.bill_no AS billNo,
	a.return_no AS returnNo,
	a.return_material_code AS materialCode,
	c.Description AS materialDesc,
	a.return_supplier AS supplier,
	SUM ( CAST(b.pallet_qty as int)) AS qty,
	a._created AS createTime,
	a.pick_user_nick AS opUser,
	a.bill_date as billDate,
	a.status,
	d.NccReturnNO
FROM wh_return_bill a
	LEFT JOIN wh_return_bill_entry b ON a._key = b.parent_key
	LEFT JOIN rm_material c ON a.return_material_code = c.Code AND c._flag = 1 
	left join wh_return_bill_log d on a.bill_no = d.bill_no and d._flag = 1 and d.action = 'confirm'
WHERE
	a._flag = 1
	GROUP BY a._key,
	a.bill_no ,
	a.return_no ,
	a.return_material_code,
	c.Description,
	a.return_supplier,
	a.pick_user_nick,
	a.bill_date,
	a.status,
	a._created,
	d.NccReturnNO
	ORDER BY a._created desc";

            return this.Query<CGReturnFinishedRecordResponse>(sql).ToList();
        }

        /// <summary>
        /// Lists live stock-in return bills, newest first; only type 0 gets a label, and the
        /// confirm log's NccReturnNO is joined in.
        /// </summary>
        public List<ROtherStockinListReturn> GetROtherStockInListReturn(string billtype)
        {
            string where = "";
            if (!string.IsNullOrEmpty(billtype))
            {
                where += " and a.bill_type = '" + SqlText(billtype) + "'";
            }
            string sql = @"SELECT  a._key,a.bill_no,a.bill_type,
                            CASE a.bill_type
	                            WHEN 0 THEN '其他入库退回'
	                            ELSE ''
                            END bill_type_desc,
                            a.receive_org,
                            a.purchase_org,
							a.supplier_key,
                            op3.Remark as receive_dept_name,
                            op4.Remark as purchase_dept_name,
                            op5.Remark as business_type_desc,
                            a.bill_date,
                            a.status,
                            a.operator_code,
                            log.NccReturnNO as NccReturnNO,
                            a.operator_name
                            FROM rm_other_stockin_return a
                            LEFT JOIN rm_options op3 on op3._key = a.receive_dept
                            LEFT JOIN rm_options op4 on op4._key = a.purchase_dept
                            LEFT JOIN rm_options op5 on op5._key = a.business_type
                            LEFT JOIN rm_other_stockin_return_log log on log.bill_no = a.bill_no and log.action ='confirm' and log._flag = 1
                            WHERE a._flag = 1  " + where + @"
                            order by a._created desc";

            using (IQuery q = Query(sql))
            {
                return q.Fill<ROtherStockinListReturn>()?.ToList();
            }
        }
        public ROtherStockinReturn GetROtherStockInReturn(string key)
        {
            return Get<ROtherStockinReturn>(key, 1);
        }
        public List<ROtherStockInEntryReturn> GetROtherStockInEntryReturnList(string key)
        {
            // Entries of one return bill with stock and location names and the supplier and agent
            // keys of the matching batch; the supplier and agent name columns are always empty
            // strings here.
            string sql = @"SELECT distinct a._key,
                        a._flag,
                        a.parent_key,
                        a.material_key,
                        a.material_code,
                        a.specification,
                        a.stock_key,
                        s.Name as stock_name,
                        a.location_key,
                        sl.LocationName as stock_loc_name,
                        a.stockin_qty,
                        --op1.Remark as unit,
                        a.batch_no,
						batch.SupplierId supplierCode,
                        '' as supplier,
                        batch.AgentSupplierId agentSupplierCode,
                        '' as agentSupplier,
                        a.remark,
                        a.cunitid,
                        a.castunitid,
                        a.castunit,
                        a.vchangerate,
                        a.cast_stockin_qty
                        FROM rm_other_stockin_entry_return a
                        LEFT JOIN rm_material b ON a.material_key = b._key
                        LEFT JOIN rm_material_type c ON c._key = b.MaterialTypeId 
                        LEFT JOIN rm_stock s on s._key = a.stock_key
                        LEFT JOIN rm_stock_location sl on sl._key = a.location_key
                        --LEFT JOIN rm_options op1 on op1._key = a.bill_type
						left join rm_material_batch batch on a.batch_no = batch.Number
                        WHERE a._flag = 1 and a.parent_key='" + key + "'";
            return this.Query<ROtherStockInEntryReturn>(sql).ToList();
        }

        /// <summary>
        /// Stamps the profile before inserting the return header.
        /// </summary>
        public string InsertOtherStockInReturn(ROtherStockinReturn info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }
        /// <summary>
        /// Stamps the profile before inserting a return entry.
        /// </summary>
        public string InsertOtherStockInEntryReturn(ROtherStockInEntryReturn info)
        {
            info.Profile = RmProfile;
            return this.Insert(info, false);
        }





    }
}
