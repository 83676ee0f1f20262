/*
 * Serves the MES open interface from one disposable object: material issue batches, user accounts,
 * sales orders, materials, suppliers, standard products and BOMs, work orders and their BOMs,
 * option lists and defect queries. Most public methods follow one pattern. They check required
 * fields and ranges, run string input through AntiInject before building SQL text from it, and
 * confirm that referenced rows exist. They then read or write through one of three clients: MesDB
 * for the main database and, by qualified names, mes_auth and mes_level4_iface; Level4, a second
 * client switched to mes_level4_iface; or Poly for biz_material and work-order progress rows.
 * Multi-step writes are wrapped in SourceUtility.InTransaction on MesDB, and failures leave as
 * exceptions rather than as error fields in a response. Factory.Profile switches a few
 * factory-specific rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Apewer;
using Apewer.Source;
using One.MesAuth;
using One.MesGroup.Business;
using One.MesGroup.Open.Models;
using One.MesGroup.Open.Models.AddOrder;
using One.MesGroup.Open.Models.AddWorkorder;
using One.MesGroup.Open.Models.ConfigBomMod;
using One.MesGroup.Open.Models.DeleteOrder;
using One.MesGroup.Open.Models.DeleteWorkorder;
using One.MesGroup.Open.Models.EditOrder;
using One.MesGroup.Open.Models.EditWorkorder;
using One.MesGroup.Open.Models.GetDefects;
using One.MesGroup.Open.Models.GetOrder;
using One.MesGroup.Open.Models.GetWorkorder;
using One.MesGroup.Open.Models.ListOrder;
using One.MesGroup.Open.Models.ListWorkorder;
using One.MesGroup.Open.Models.MaterialMod;
using One.MesGroup.Open.Models.ProductMod;
using One.MesGroup.Open.Models.SelectMod;
using One.MesGroup.Open.Models.SetWorkorderNum;
using One.MesGroup.Open.Models.SupplierMod;
using One.MesGroup.Open.Models.UpdateWorkStatus;
using One.MesLevel4;
using One.MesMain;
using BizMaterial = One.MesGroup.Business.BizMaterial;
using Supplier = One.MesGroup.Open.Models.Supplier;

namespace One.MesGroup.Open
{
    /// <summary>
    /// Every public method dereferences MesDB, Level4 or Poly, and Dispose sets all three to null,
    /// so an instance cannot be used after it has been disposed.
    /// </summary>
    public sealed class MesMain : IDisposable
    {
        /// <summary>
        /// Created by the constructor and owned by this instance. It provides Dao for biz_material
        /// queries, the material type correlation lookup and the Biz_WorkOrder progress records,
        /// and it is disposed in Dispose.
        /// </summary>
        Poly.Service Poly;
        /// <summary>
        /// Supplied by the caller and not disposed here. Its Profile text is matched against fixed
        /// markers to switch factory-specific rules, and it is stamped into Biz_WorkOrder rows.
        /// </summary>
        Poly.Factory Factory;

        /// <summary>
        /// Both arguments are required. mesDB becomes owned by this object and is disposed with it.
        /// Level4 is opened on the same connection string and then pointed at the level-4 database,
        /// so both clients reach the same server.
        /// </summary>
        public MesMain(Poly.Factory factory, IDbClient mesDB)
        {
            if (factory is null) { throw new ArgumentNullException(nameof(factory)); }
            if (mesDB is null) { throw new ArgumentNullException(nameof(mesDB)); }
            // Records whether construction finished. If any step throws first, the finally block
            // calls Dispose, which releases whatever was already created before the exception
            // leaves the constructor.
            bool dispose = false;
            try
            {
                Poly = new Poly.Service();
                MesDB = mesDB;
                Level4 = new SqlClient(MesDB.ConnectionString);
                // Switches the new client to mes_level4_iface. Later Level4 queries use
                // unqualified names such as df_part_type, MaterialBindStation and master_supplier,
                // and those names rely on this switch.
                Level4.Change("mes_level4_iface");
                Factory = factory;
                // Set last, after every field is assigned, so the finally block only disposes when
                // an earlier step threw.
                dispose = true;
            }
            finally { if (!dispose) { Dispose(); } }
        }
        /// <summary>
        /// Main MES client passed in by the caller. Most queries run here, and tables in mes_main,
        /// mes_auth and mes_level4_iface are also reached through it by fully qualified names.
        /// </summary>
        IDbClient MesDB;
        /// <summary>
        /// Second client on the same server, pointed at mes_level4_iface. It serves most
        /// master_part, master_supplier and df_part_type reads and writes.
        /// </summary>
        IDbClient Level4;
        /// <summary>
        /// Releases Poly, MesDB and Level4 in that order and sets each field to null, so a second
        /// call finds nothing left to release.
        /// </summary>
        public void Dispose()
        {
            if (Poly != null)
            {
                Poly.Dispose();
                Poly = null;
            }
            if (MesDB != null)
            {
                MesDB.Dispose();
                MesDB = null;
            }
            if (Level4 != null)
            {
                Level4.Dispose();
                Level4 = null;
            }
        }

        /// <summary>
        /// Walks an object graph and applies the string checks to every string it reaches. Array
        /// elements are visited one by one; other objects are visited through their public instance
        /// properties, and each string is checked under its property name. chain holds the objects
        /// on the current recursion path, so a reference cycle stops instead of recursing without
        /// end. An object reached again through a different branch is checked again.
        /// </summary>
        public static void AntiInject(object instance, string fieldName = null, ArrayBuilder<object> chain = null)
        {
            // Null properties and null array elements are skipped, so optional fields need no
            // special handling by callers.
            if (instance is null) { return; }
            if (instance is string) { AntiInject((string)instance, fieldName); chain.Pop(null); return; }
            if (chain is null) { chain = new ArrayBuilder<Object>(256); }
            else if (chain.Contains(instance)) { return; }
            // Pushed before descending and popped at the end, so chain mirrors the path from the
            // root object to the current one.
            chain.Add(instance);
            if (instance is Array)
            {
                Array group = (Array)instance;
                for (int i = 0; i < group.Length; i++)
                {
                    // Array elements have no property name, so strings inside arrays are reported
                    // under the generic field label.
                    AntiInject(group.GetValue(i), null, chain);
                }
            }
            else
            {
                foreach (PropertyInfo prop in instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.SetProperty))
                {
                    AntiInject(prop.GetValue(instance, null), prop.Name, chain);
                }
            }
            chain.Pop(null);
        }
        /// <summary>
        /// Throws SecurityException for any non-empty value that contains a single quote, a
        /// backtick or a double quote, that SourceUtility.Escape would alter, or that has surplus
        /// blank characters at either end. The message shows the field label and the rejected
        /// value. The callers in this class run values through this check before concatenating them
        /// into SQL text.
        /// </summary>
        public static void AntiInject(string value, string fieldName = null)
        {
            // Falls back to a generic label when the caller names no field, so the message always
            // says which kind of value failed.
            if (fieldName.IsEmpty()) { fieldName = "字段值"; }
            // Null and empty values return before any check, so optional text fields pass
            // untouched.
            if (value.IsEmpty()) { return; }
            if (value.Contains("'") || value.Contains("`") || value.Contains("\"")) { throw new SecurityException(fieldName + "【" + value + "】含有无效字符。"); }
            if (value != SourceUtility.Escape(value, 0)) { throw new SecurityException(fieldName + "【" + value + "】含有需要 SQL 转义的字符。"); }
            // The value must equal its trimmed form, so " ABC" and "ABC " are rejected; inner
            // blanks as in "A B" do not trigger this check.
            if (value != TextUtility.Trim(value, true)) { throw new SecurityException(fieldName + "【" + value + "】首尾含有多余的空字符。"); }
        }

        /// <summary>
        /// 字符串转decimal并进行有效性判断
        /// </summary>
        /// <param name="text">待转换字符串</param>
        /// <param name="fieldName">有效性错误提示：字段名称</param>
        /// <returns></returns>
        private decimal ToDec(string text, string fieldName = null)
        {
            // Empty text yields 0 instead of an error, so optional numeric fields default to zero
            // rather than failing.
            if (text.IsEmpty()) { return 0; }
            decimal result;
            // decimal.TryParse uses the current culture. For example "+550" parses to 550, and
            // "550.50" keeps its two decimal places.
            if (decimal.TryParse(text, out result)) { return result; }
            if (fieldName.IsEmpty()) { fieldName = "数值"; }
            // Reached only for non-empty text that does not parse. The message names both the text
            // and the field label, and the label defaults to a generic word for a number.
            throw new Exception("【" + text + "】不是有效的" + fieldName + "。");
        }

        /// <summary>
        /// 字符串转int并进行有效性判断
        /// </summary>
        /// <param name="text">待转换字符串</param>
        /// <param name="fieldName">有效性错误提示：字段名称</param>
        /// <returns></returns>
        private int ToInt(string text, string fieldName = null)
        {
            // Same contract as ToDec, for whole numbers: empty gives 0 and "12" gives 12, while
            // "12.5" fails int.TryParse and throws with the field label.
            if (text.IsEmpty()) { return 0; }
            int result;
            if (int.TryParse(text, out result)) { return result; }
            if (fieldName.IsEmpty()) { fieldName = "数值"; }
            throw new Exception("【" + text + "】不是有效的" + fieldName + "。");
        }

        /// <summary>
        /// 获取数据表名称。
        /// </summary>
        private static string Table<T>() where T : class, IRecord, new()
        {
            // Resolves the table name declared by T's TableAttribute. Throws ModelException when T
            // has no such attribute or the attribute names no table, so callers never receive an
            // empty name.
            Type type = typeof(T);
            TableAttribute definition = TableAttribute.Parse<T>(true);
            if (definition == null) { throw new ModelException("类型【" + type.Name + "】不是有效的表数据模型。", null); }
            if (definition.Name.IsEmpty()) { throw new ModelException("类型【" + type.Name + "】不包含有效的表名。", null); }
            return definition.Name;
        }

        #region [投料接口]
        /// <summary>
        /// 对接主materialBatchBase
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public ResponseBase AddMaterialBatches(MaterialBatchesRequest request)
        {
            // Validates every batch before any database access and then runs AntiInject over the
            // whole array. All batches are then processed inside one SourceUtility.InTransaction
            // call, so an exception on any entry, such as an unknown work order, ends the whole
            // request. An entry with a known material first has its suppliers resolved or created.
            // It then goes to HandleBatch when it has no sub-batch number and to HandleSubBatch
            // otherwise; exactly one of the two conditions holds.
            List<string> parentBatchList = new List<string>();
            foreach (var data in request.Batches)
            {
                if (data.BatchNumber.IsEmpty()) { throw new ArgumentException("存在批次没有指定母批号"); }
                if(parentBatchList.Contains(data.BatchNumber)) { throw new ArgumentException(data.BatchNumber + ":同一批次存在重复批次号"); }
                if (data.WorkOrder.IsEmpty()) { throw new ArgumentException(data.BatchNumber + ":没有指定工单号"); }
                if (data.MaterialCode.IsEmpty()) { throw new ArgumentException(data.BatchNumber + ":存在批次没有指定物料编码"); }
                if (data.Uom.IsEmpty()) { throw new ArgumentException(data.BatchNumber + ":存在批次没有指定物料单位"); }
                // Only a zero count is rejected here. The count is later added to stored
                // quantities exactly as given.
                if (data.Count == 0) { throw new ArgumentException(data.BatchNumber + ":存在批次没有指定发料数量"); }
            }
            // Checked in one pass, so every string property of every batch must pass before any
            // SQL is built from it.
            MesMain.AntiInject(request.Batches);

            SourceUtility.InTransaction(MesDB, () =>
            {
                foreach (var data in request.Batches)
                {
                    // Checked per entry inside the transaction. An unknown work order throws and
                    // also stops the entries that follow it.
                    if (GetWorkorderByWo(data.WorkOrder) == null) { throw new Exception("工单【" + data.WorkOrder + "】不存在。"); }

                    //若新母批已存在，则增加供应商发料信息，但不新增合格证记录
                    master_part material = GetMaterialByCode(data.MaterialCode);
                    // An unknown material is skipped without error, unless the factory profile
                    // contains the checked marker, in which case MissingMaterialException is
                    // thrown for its code.
                    if (material.IsNull())
                    {
                        if (Factory.Profile.Contains("jalvirio"))
                        {
                            throw new MissingMaterialException(data.MaterialCode);
                        }
                    }
                    else
                    {
                        string supplierCode, secondSupplierCode;
                        // Null supplier names become empty strings. AddSupplier returns codes for
                        // known suppliers, creates new suppliers for unknown names and returns
                        // empty codes for empty names.
                        AddSupplier(data.Supplier ?? "", data.SecondSupplier ?? "",out supplierCode, out secondSupplierCode);
                        //发料不分批的物料
                        if (data.SubBatchNumber.IsEmpty())
                        {
                            HandleBatch(data, material.part_type, supplierCode, secondSupplierCode);
                        }
                        //发料分批物料
                        if (data.SubBatchNumber.NotEmpty())
                        {
                            HandleSubBatch(data, material.part_type, supplierCode, secondSupplierCode);
                        }
                    }
                }
            });
            return new ResponseBase();
        }

        /// <summary>
        /// 对接主materialBatchBase
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public ResponseBase DeleteMaterialBatches(MaterialBatchesDeleteRequest request)
        {
            // Reverses issued quantities of mother batches that are not split into lots. After
            // every entry is validated, one transaction checks each entry's work order and
            // material and passes entries without a sub-batch number to HandleBatchDelete. Entries
            // with a sub-batch number pass validation but change nothing here. Each entry's own
            // WorkOrder drives the lookups; this first check only rejects a request-level value
            // equal to the empty string.
            if(request.Workorder == "") { throw new ArgumentException("批量删除发料未对接【Workorder】字段"); }
            if(request.Batches.Length == 0) { throw new ArgumentException("批量删除发料字段【Batches】数据为空"); }
            foreach (var data in request.Batches)
            {
                if (data.BatchNumber.IsEmpty()) { throw new ArgumentException("存在批次没有指定母批号"); }
                if (data.WorkOrder.IsEmpty()) { throw new ArgumentException(data.BatchNumber + ":没有指定工单号"); }
                if (data.MaterialCode.IsEmpty()) { throw new ArgumentException(data.BatchNumber + ":存在批次没有指定物料编码"); }
                // Count is the quantity to subtract. HandleBatchDelete refuses it when it exceeds
                // the mother batch's surplus.
                if (data.Count == 0) { throw new ArgumentException(data.BatchNumber + ":存在批次没有指定发料删除数量"); }
            }
            MesMain.AntiInject(request.Batches);

            SourceUtility.InTransaction(MesDB, () =>
            {
                foreach (var data in request.Batches)
                {
                    if (GetWorkorderByWo(data.WorkOrder) == null) { throw new Exception("工单【" + data.WorkOrder + "】不存在。"); }

                    //若新母批已存在，则增加供应商发料信息，但不新增合格证记录
                    One.MesLevel4.master_part material = GetMaterialByCode(data.MaterialCode);
                    // Same profile rule as in AddMaterialBatches: an unknown material either
                    // throws or leaves the entry untouched.
                    if (material.IsNull())
                    {
                        if (Factory.Profile.Contains("jalvirio"))
                        {
                            throw new MissingMaterialException(data.MaterialCode);
                        }
                    }
                    else
                    {
                        //发料不分批的物料
                        if (data.SubBatchNumber.IsEmpty())
                        {
                            HandleBatchDelete(data, material.part_type);
                        }
                    }
                }
            });
            return new ResponseBase();
        }

        /// <summary>
        /// 对接从materialBatchBase
        /// </summary>
        /// <param name="batch"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public ResponseBase AddMaterialBatch(MaterialBatch batch)
        {
            // Single-batch form of AddMaterialBatches. Validation, AntiInject and the work-order
            // and material lookups all run before the transaction; only supplier resolution and
            // the batch writes run inside it. With an unknown material and no matching profile
            // marker, the method returns success without writing anything.
            if (batch.WorkOrder.IsEmpty()) { throw new ArgumentException("没有指定工单号"); }
            if (batch.BatchNumber.IsEmpty()) { throw new ArgumentException("没有指定母批号"); }
            if (batch.MaterialCode.IsEmpty()) { throw new ArgumentException("没有指定物料编码"); }
            if (batch.Uom.IsEmpty()) { throw new ArgumentException("没有指定物料单位"); }
            if (batch.Count == 0) { throw new ArgumentException("没有指定发料数量"); }
            // Covers every string property of the batch, including the optional supplier and
            // sub-batch fields, before any of them reaches SQL text.
            MesMain.AntiInject(batch);

            New_WorkOrder_info wo = this.GetWorkorderByWo(batch.WorkOrder);
            if (wo == null) { throw new Exception("工单【" + batch.WorkOrder + "】不存在。"); }

            //若新母批已存在，则增加供应商发料信息，但不新增合格证记录
            master_part material = GetMaterialByCode(batch.MaterialCode);
            // Mirrors the profile rule of the bulk method: the exception is thrown only when the
            // material is missing and the profile contains the marker.
            if (material.IsNull() && Factory.Profile.Contains("jalvirio"))
            {
                throw new MissingMaterialException(batch.MaterialCode);
            }
            if (material.NotNull())
            {
                // Supplier resolution and the batch write share one InTransaction call.
                // SubBatchNumber selects the branch, and exactly one of the two ifs is true.
                SourceUtility.InTransaction(MesDB, () =>
                {
                    string supplierCode, secondSupplierCode;
                    AddSupplier(batch.Supplier ?? "", batch.SecondSupplier ?? "", out supplierCode, out secondSupplierCode);
                    //发料不分批的物料
                    if (batch.SubBatchNumber.IsEmpty())
                    {
                        HandleBatch(batch, material.part_type, supplierCode, secondSupplierCode);
                    }
                    //发料分批物料
                    if (batch.SubBatchNumber.NotEmpty())
                    {
                        HandleSubBatch(batch, material.part_type, supplierCode, secondSupplierCode);
                    }
                });
            }
            return new ResponseBase();
        }

        /// <summary>
        /// 对接从materialBatchBase
        /// </summary>
        /// <param name="batchBase"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public ResponseBase DeleteMaterialBatch(MaterialBatchBase batchBase)
        {
            // Removes one lot issued to a work order. It refuses when the lot is bound to a
            // workstation in wks_component, when the lot does not exist, or when any of it has
            // been consumed. Only then does HandleDeleteBatch lower the mother batch total and
            // delete the lot row.
            if (batchBase.WorkOrder.IsEmpty()) { throw new ArgumentException("没有指定工单号"); }
            if (batchBase.BatchNumber.IsEmpty()) { throw new ArgumentException("没有指定母批号"); }
            // A sub-batch number is mandatory because the deletion targets exactly one
            // pack_material_lot row.
            if (batchBase.SubBatchNumber.IsEmpty()) { throw new ArgumentException("没有指定子批号"); }
            MesMain.AntiInject(batchBase);

            // Any wks_component row for this work order and lot means the lot is bound to a
            // machine, so deletion is refused before the lot itself is read.
            if(QueryWksComponent(batchBase.WorkOrder, batchBase.SubBatchNumber).NotNull()) { throw new Exception("批次号已经绑定机台使用，无法删除"); }
            pack_material_lot packmaterial = QuerySubBatch(batchBase.WorkOrder, batchBase.BatchNumber, batchBase.SubBatchNumber);
            if (packmaterial.IsNull()) { throw new Exception("该批次不存在或已删除"); }
            //判断子批是否被使用
            if (packmaterial.lot_qty_remaining != packmaterial.lot_qty) { throw new Exception("该批次已经被使用，无法删除"); }

            // Reached only for an untouched lot, for example lot_qty 200 with lot_qty_remaining
            // 200; a lot at 200 issued and 150 remaining was refused above.
            this.HandleDeleteBatch(batchBase, packmaterial);
            return new ResponseBase();
        }

        /// <summary>
        /// 对接列表获取数据MaterialBatchBase
        /// </summary>
        /// <param name="batchBase"></param>
        /// <returns></returns>
        ///
        public MatBatchListResponse QueryMaterialBatchList(MaterialBatchBase batchBase)
        {
            // Returns mother batches and lots together, filtered by whichever of WorkOrder,
            // BatchNumber and SubBatchNumber are set; all filters are partial matches.
            MesMain.AntiInject(batchBase);
            MaterialBatchBase[] batchResult = this.QueryMaterialBatchBases(batchBase);
            return new MatBatchListResponse()
            {
                Batches = batchResult
            };
        }

        /// <summary>
        /// 发料详情信息
        /// </summary>
        /// <param name="batchBase"></param>
        /// <returns></returns>
        public MetBatchResponse MaterialBatchDetail(MaterialBatchBase batchBase)
        {
            // Work order and mother batch are required. With an empty SubBatchNumber the detail
            // comes from the mother batch row, otherwise from the lot row.
            if (batchBase.WorkOrder.IsEmpty()) { throw new ArgumentException("没有指定工单号"); }
            if (batchBase.BatchNumber.IsEmpty()) { throw new ArgumentException("没有指定母批号"); }
            MesMain.AntiInject(batchBase);
            MaterialBatchDetail materialBatchDetail = this.QueryMaterialBatchDetail(batchBase.WorkOrder, batchBase.BatchNumber, batchBase.SubBatchNumber);
            return new MetBatchResponse()
            {
                Batch = materialBatchDetail
            };
        }

        /// <summary>
        /// 工单信息
        /// </summary>
        public New_WorkOrder_info GetWorkorderByWo(string workOrder)
        {
            // Looks up one work order by its exact code, and callers treat a null result as not
            // found. The code is concatenated into the SQL text; the callers in this class pass
            // values that have already been through AntiInject.
            return this.MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = '" + workOrder + "'").First();
        }

        /// <summary>
        /// 发料材料不分批 接口处理逻辑
        /// </summary>
        private void HandleBatch(MaterialBatch batch, string matTypeCode, string supplierCode, string secondSupplierCode)
        {
            // Books an issue for a material that is not split into lots. If the mother batch
            // already exists for this work order, its issued total and surplus both grow by Count,
            // its supplier codes are overwritten and its remark is replaced. Otherwise a new
            // mother row is inserted with issued and surplus both equal to Count and used and
            // damaged at 0. Example: an existing row at 100 issued and 30 surplus, with Count 50,
            // ends at 150 and 80.
            string sqlOriginQuery = "select * from mes_main.dbo.batches_OriginBatches where orig_batch_nbr = '" + batch.BatchNumber + "' and workorder= '" + batch.WorkOrder + "' ";
            // Only the row count of this query is used, to choose between update and insert.
            using (var dq = this.MesDB.Query(sqlOriginQuery))
            {
                if (dq.Rows > 0)
                {
                    //第二次接口新增
                    string sqlOriginUpdate = string.Format("update mes_main.dbo.batches_OriginBatches set originIssue_qty += {0},surplus_qty +={1} \r\n" +
                        ",supplier_code = '{2}',second_supplier_code = '{3}' \r\n,remark = '{4}' \r\nwhere orig_batch_nbr = '{5}' and workorder= '{6}'",
                                                        batch.Count,batch.Count, supplierCode,secondSupplierCode, Extensions.Lucid(DateTime.Now,true, true, false, false)
                                                        + "(" + (batch.Count).ToString() + ")", batch.BatchNumber,batch.WorkOrder);
                    // The remark is the Lucid-formatted current time followed by the count in
                    // parentheses, such as the time plus "(50)". It replaces any earlier remark
                    // rather than appending to it.
                    IExecute oriUpdateResult = this.MesDB.Execute(sqlOriginUpdate);
                    // The update is judged by Success, whereas the insert branch below is judged
                    // by the affected row count.
                    if (oriUpdateResult.Success == false) { throw new SqlException("更新母批失败:" + oriUpdateResult.Message, null); }
                }
                else
                {
                    //第一次接口新增
                    //插入母批次
                    string sqlOriginInsert = string.Format(" insert into mes_main.dbo.batches_OriginBatches " +
                         "(workorder,part_nbr,orig_batch_nbr,part_type,uom,originIssue_qty,surplus_qty,used_qty,damage_qty,ERP_Flag,operator,CreateDate,supplier_code,second_supplier_code,StockName,remark) " +
                         "VALUES('{0}','{1}','{2}','{3}','{4}',{5},{6},0,0,'ERP','ERP',GETDATE(),'{7}'\r\n"+
                         ",'{8}','','{9}')", 
                         batch.WorkOrder,batch.MaterialCode,batch.BatchNumber,matTypeCode,batch.Uom,batch.Count,batch.Count, supplierCode, secondSupplierCode,
                         Extensions.Lucid(DateTime.Now, true, true, false, false) + "(" + (batch.Count).ToString() + ")");
                    // The insert writes ERP as both ERP_Flag and operator, GETDATE() as the
                    // creation time and an empty StockName.
                    IExecute oriInsertResult = this.MesDB.Execute(sqlOriginInsert);
                    // Fewer than one inserted row counts as failure and throws SqlException out of
                    // the surrounding transaction.
                    if (oriInsertResult.Rows < 1) { throw new SqlException("插入母批号失败:" + oriInsertResult.Message, null); }
                }
            }
        }

        /// <summary>
        /// 发料材料分批 接口处理逻辑
        /// </summary>
        private void HandleSubBatch(MaterialBatch batch, string matTypeCode, string supplierCode, string secondSupplierCode)
        {
            #region 母批次处理逻辑
            // Books an issue for a material tracked in lots. A lot is identified by lot number and
            // work order only, not by mother batch. An existing lot grows by Count in both lot_qty
            // and lot_qty_remaining, and the mother's issued total grows by the same amount. A new
            // lot is inserted, and then the mother batch is increased or created. Example: lot S1
            // with 20 creates S1 at 20/20 and a mother at 20; S2 with 30 raises the mother to 50;
            // S1 again with 5 gives S1 25/25 and a mother at 55.
            string sqlSubQuery = "select * from mes_main.dbo.pack_material_lot where lot_nbr = '" + batch.SubBatchNumber + "' and workorder= '" + batch.WorkOrder + "' ";
            using (var dq = this.MesDB.Query(sqlSubQuery))
            {
                #region 子批次发料
                if (dq.Rows > 0)
                {
                    //若母批已存在：主表只更新到数量，不更新单次发料日志到挂料记录
                    string sqlMainUpdate = string.Format("update mes_main.dbo.batches_OriginBatches set originIssue_qty += {0}\r\n" +
                    ",remark = '{1}'  \r\nwhere orig_batch_nbr = '{2}' and workorder= '{3}'",
                                                      batch.Count  , Extensions.Lucid(DateTime.Now, true, true, false, false)
                                                      + "(" + (batch.Count).ToString() + ")", batch.BatchNumber, batch.WorkOrder);
                    // Unlike HandleBatch, this update leaves the mother's surplus_qty and supplier
                    // codes untouched; only the issued total and the remark change.
                    IExecute updateOriginResult = this.MesDB.Execute(sqlMainUpdate);
                    if (updateOriginResult.Success == false) { throw new Exception("更新母批失败" + updateOriginResult.Message); }
                    //子批次信息更新
                    string sqlSubUpdate = string.Format("update mes_main.dbo.pack_material_lot set lot_qty +={0},lot_qty_remaining +={0} where lot_nbr='{1}' and workorder= '{2}'", batch.Count, batch.SubBatchNumber, batch.WorkOrder);
                    // lot_qty and lot_qty_remaining rise by the same Count, so the consumed
                    // amount, lot_qty minus remaining, stays as it was.
                    IExecute packNbrUpdateResult = this.MesDB.Execute(sqlSubUpdate);
                    if (packNbrUpdateResult.Success == false) { throw new Exception("更新子批次失败" + packNbrUpdateResult.Message); }
                }
                #endregion
                #region 新子批发料
                else
                {
                    string sqlWksQuery = "select * from mes_main.dbo.config_workstation where process_code = 'N05'";
                    using (var dq3 = this.MesDB.Query(sqlWksQuery))
                    {
                        // The first workstation configured for process N05 supplies wks_id for the
                        // new lot. Without such a workstation, the lot gets an empty wks_id.
                        string featuredCode = dq3.Rows > 0 ? dq3.Text(0, "wks_id") : "";
                        // Per-module usage comes from the standard BOM of the work order's
                        // product. QueryMaterialSerialRequirement returns 0 when the requirement
                        // is null.
                        double matRequire = this.QueryMaterialSerialRequirement(batch.WorkOrder, batch.MaterialCode);

                        //pack_material_lot没有的情况下，插入子批次到pack_material_lot
                        string sqlSubInsert = string.Format("insert into mes_main.dbo.pack_material_lot (lot_nbr,lot_qty,create_date,part_nbr,supplier_lot,orig_batch_nbr,workorder,schedule_nbr,uom,lot_qty_remaining,serial_requirement,operator,wks_id,supplier_code,second_supplier_code) \r\n" +
                                "                                        VALUES('{0}',{1},GETDATE(),'{2}','{3}','{4}','{5}','N/A','{6}',{7},{8},'ERP','{9}','{10}','{11}')",
                                                                 batch.SubBatchNumber,batch.Count, batch.MaterialCode,batch.SupplierBatchNo ?? "",batch.BatchNumber,batch.WorkOrder,batch.Uom,batch.Count, matRequire, featuredCode, supplierCode,secondSupplierCode);
                        // The new lot starts with remaining equal to issued, schedule_nbr N/A,
                        // operator ERP, and the supplier's own lot number or an empty string.
                        IExecute packNbrInsertResult = this.MesDB.Execute(sqlSubInsert);
                        if (packNbrInsertResult.Success == false) { throw new Exception("插入子批号失败" + packNbrInsertResult.Message); }

                        string sqlOriginQuery = "select * from mes_main.dbo.batches_OriginBatches where orig_batch_nbr = '" + batch.BatchNumber + "' and workorder= '" + batch.WorkOrder + "' ";
                        // Only the existence of a row matters here, to decide between raising the
                        // mother total and creating the mother row.
                        if (this.MesDB.Query<object>(sqlOriginQuery).ToList().Any())
                        {
                            string sqlMainUpdate = string.Format("update mes_main.dbo.batches_OriginBatches set originIssue_qty += {0},remark = '{1}' where orig_batch_nbr = '{2}' and workorder= '{3}'",
                                                            batch.Count, Extensions.Lucid(DateTime.Now, true, true, false, false)
                                                            + "(" + (batch.Count).ToString() + ")", batch.BatchNumber, batch.WorkOrder);
                            IExecute updateOriginResult = this.MesDB.Execute(sqlMainUpdate);
                            if (updateOriginResult.Success == false) { throw new Exception("更新母批失败" + updateOriginResult.Message); }
                        }
                        else
                        {
                            //插入母批次
                            string sqlOriginInsert = string.Format(" insert into mes_main.dbo.batches_OriginBatches (workorder,part_nbr,orig_batch_nbr,part_type,uom,originIssue_qty,surplus_qty,used_qty,damage_qty,ERP_Flag,operator,CreateDate,supplier_code,second_supplier_code,remark) \r\n" +
                                                                    "                                        VALUES('{0}','{1}','{2}','{3}','{4}',{5},0,0,0,'ERP','ERP',GETDATE(),'{6}','{7}','{8}')",
                                                                     batch.WorkOrder, batch.MaterialCode, batch.BatchNumber, matTypeCode, batch.Uom, batch.Count, supplierCode, secondSupplierCode,
                                                                     Extensions.Lucid(DateTime.Now, true, true, false, false) + "(" + (batch.Count).ToString() + ")");
                            // A mother row created through the lot path records the issued count
                            // but keeps surplus_qty, used_qty and damage_qty at 0.
                            IExecute oriInsertResult = this.MesDB.Execute(sqlOriginInsert);
                            if (oriInsertResult.Success == false) { throw new Exception("插入母批号失败" + oriInsertResult.Message); }
                        }
                    }
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// 发料材料不分批 接口处理逻辑批量删除发料
        /// </summary>
        private void HandleBatchDelete(MaterialBatchBase batch, string matTypeCode)
        {
            // Subtracts Count from both the issued total and the surplus of an existing mother
            // batch, and refuses when the surplus is smaller than Count. Example: surplus 80 with
            // Count 30 leaves 50, while Count 100 throws. When no mother batch matches, nothing is
            // written and no error is raised.
            string sqlFindOrigin = "select * from mes_main.dbo.batches_OriginBatches where orig_batch_nbr = '" + batch.BatchNumber + "' and workorder= '" + batch.WorkOrder + "' ";
            var findOrigin = this.MesDB.Query<batches_OriginBatches>(sqlFindOrigin).ToList();
            if (findOrigin.Count() > 0)
            {
                // Only the first matching row is compared, and its surplus is converted to double
                // before the comparison.
                if (findOrigin.First().surplus_qty.ToDouble() < batch.Count) { throw new Exception("母批" + batch.BatchNumber + "删除失败，剩余数量不足以进行发料删除，请检查母批剩余数量"); }
                //第二次接口新增
                string sqlOriginUpdate = string.Format("update mes_main.dbo.batches_OriginBatches set originIssue_qty -= {0},surplus_qty -={1}\r\n" +
                    "                where orig_batch_nbr = '{2}' and workorder= '{3}'", batch.Count,batch.Count, batch.BatchNumber,batch.WorkOrder);
                IExecute oriUpdateResult = this.MesDB.Execute(sqlOriginUpdate);
                if (oriUpdateResult.Success == false) { throw new Exception("更新母批失败:" + oriUpdateResult.Message); }
            }
        }

        /// <summary>
        /// 查找子批
        /// </summary>
        public pack_material_lot QuerySubBatch(string workorder, string batchNumber, string subBatchNumber)
        {
            // Finds the lot matching work order, mother batch and lot number together; callers
            // treat null as not found.
            string selectSql = @"SELECT * from mes_main.dbo.pack_material_lot
where workorder = '" + workorder + "' and orig_batch_nbr = '" + batchNumber + "' and lot_nbr = '" + subBatchNumber + "'";
            return this.MesDB.Query<pack_material_lot>(selectSql).First();
        }

        /// <summary>
        /// 查找绑定结果
        /// </summary>
        public wks_component QueryWksComponent(string workorder, string subBatchNumber)
        {
            // Returns the first wks_component binding of this lot within this work order; a
            // non-null result means a workstation has taken the lot.
            string selectSql = "select * from mes_main.dbo.wks_component where workorder = '" + workorder + "' and lot_nbr='" + subBatchNumber + "'";
            return this.MesDB.Query<wks_component>(selectSql).First();
        }

        /// <summary>
        /// 减掉母批次被删除的剩余挂料数和总量
        /// 并删除挂料记录
        /// </summary>
        /// <param name="batchBase"></param>
        /// <param name="subBatch"></param>
        private void HandleDeleteBatch(MaterialBatchBase batchBase,pack_material_lot subBatch)
        {
            //母批发料总量
            string sqlMainUpdate = string.Format(@"UPDATE [mes_main].[dbo].[batches_OriginBatches]  set originIssue_qty = originIssue_qty - {0}
                         where orig_batch_nbr  = '{1}' and workorder = '{2}'", subBatch.lot_qty, subBatch.orig_batch_nbr, subBatch.workorder);

            //删除子批次  
            string sqlPackMDelete = @"delete from mes_main.dbo.pack_material_lot 
where  workorder = '" + batchBase.WorkOrder + "' and orig_batch_nbr = '" + batchBase.BatchNumber + "' and lot_nbr = '" + batchBase.SubBatchNumber + "'";
            // Lowers the mother batch's issued total by the lot's full lot_qty, then deletes the
            // lot row; surplus_qty is not changed. Example: a mother at 500 issued with a lot of
            // 120 ends at 380. It relies on DeleteMaterialBatch having confirmed that the lot
            // exists and is unused. The update runs first, so a failed update throws while the lot
            // row is still present.
            IExecute mainUpdateResult = this.MesDB.Execute(sqlMainUpdate);
            if (!mainUpdateResult.Success) { throw new Exception(mainUpdateResult.Message); }
            this.MesDB.Execute(sqlPackMDelete);
        }

        /// <summary>
        /// 查找投料列表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public MaterialBatchBase[] QueryMaterialBatchBases(MaterialBatchBase model)
        {

            // Builds two filter strings because mother batches have no lot number. WorkOrder and
            // BatchNumber filter both halves of the UNION ALL, while SubBatchNumber filters only
            // the lot half, so mother rows still appear when a lot filter is given. Mother rows
            // carry their id as Key and an empty SubBatchNumber; lot rows carry an empty Key and
            // report lot_qty as Count.
            string workWhereStr = string.Empty;
            string packWhereStr = string.Empty;
            if (model.WorkOrder.NotEmpty())
            {
                // Each filter is a substring LIKE, so WorkOrder "2401" matches both "WO2401-1" and
                // "X24015".
                workWhereStr += " and workorder like '%" + model.WorkOrder + "%' ";
                packWhereStr += " and workorder like '%" + model.WorkOrder + "%' ";
            }
            if (model.BatchNumber.NotEmpty())
            {
                workWhereStr += " and orig_batch_nbr like '%" + model.BatchNumber + "%'";
                packWhereStr += " and orig_batch_nbr like '%" + model.BatchNumber + "%'";
            }
            if (model.SubBatchNumber.NotEmpty())
            {
                packWhereStr += " and lot_nbr like '%" + model.SubBatchNumber + "%'";
            }

            // where 1=1 lets each optional filter begin with "and", whichever filters are present.
            string sqlSubQuery = @"SELECT id as 'Key',workorder as 'WorkOrder',orig_batch_nbr as BatchNumber,'' as 'SubBatchNumber'
,part_nbr as 'MaterialCode',uom as 'Uom',originIssue_qty as 'Count'
from mes_main.dbo.batches_OriginBatches 
where 1=1 " + workWhereStr + @"
union all 
SELECT '' as 'Key',workorder as 'WorkOrder',orig_batch_nbr as BatchNumber,lot_nbr as 'SubBatchNumber'
,part_nbr as 'MaterialCode',uom as 'Uom',lot_qty as 'Count' 
from mes_main.dbo.pack_material_lot
where 1 = 1 " + packWhereStr;

            return this.MesDB.Query<MaterialBatchBase>(sqlSubQuery);
        }

        /// <summary>
        /// 展示MES投料批次详情信息
        /// </summary>
        public MaterialBatchDetail QueryMaterialBatchDetail(string workorder, string batchNumber, string subBatchNumber)
        {
            // Picks the mother-batch query when subBatchNumber is empty and the lot query
            // otherwise. Both join the level-4 supplier, material and part-type tables by
            // qualified name, so descriptions resolve even though the batch tables live in
            // mes_main.
            string sql = string.Empty;
            if (subBatchNumber.IsEmpty())
            {
                // ISNULL returns missing suppliers as an empty name and code instead of null.
                // CONVERT style 120 renders CreateTime as yyyy-mm-dd hh:mi:ss.
                sql = @"SELECT b.id as 'Key',b.workorder as 'WorkOrder',b.orig_batch_nbr as 'BatchNumber','' as 'SubBatchNumber'
,b.part_nbr as 'MaterialCode',b.uom as 'Uom',b.originIssue_qty as 'Count','' as 'SupplierBatchNo'
,ISNULL(s1.descriptions, '') as 'Supplier',ISNULL(b.supplier_code, '') as 'SupplierCode'
,ISNULL(s2.descriptions, '') as 'SecondSupplier',ISNULL(b.second_supplier_code, '') as 'SecondSupplierCode'
,b.remark as 'Remark',b.surplus_qty as 'SurplusQty',mat.descriptions as 'MaterialName',mat.part_type as 'MaterialTypeCode'
,t.descriptions as 'MaterialTypeDesc',CONVERT(VARCHAR(24),b.CreateDate,120) as 'CreateTime'
from mes_main.dbo.batches_OriginBatches b
left join mes_level4_iface.dbo.master_supplier s1 on b.supplier_code = s1.supplier_code
left join mes_level4_iface.dbo.master_supplier s2 on b.second_supplier_code = s2.supplier_code
left join mes_level4_iface.dbo.master_part mat on b.part_nbr = mat.bom_part_nbr
left join mes_level4_iface.dbo.df_part_type t on mat.part_type = t.part_type
where b.workorder ='" + workorder + "' and b.orig_batch_nbr = '" + batchNumber + "'";
            }
            else
            {
                // The lot variant takes Count from lot_qty, SurplusQty from lot_qty_remaining,
                // SupplierBatchNo from supplier_lot and Remark from the mark column.
                sql = @"SELECT '' as 'Key',b.workorder as 'WorkOrder',b.orig_batch_nbr as BatchNumber,b.lot_nbr as 'SubBatchNumber'
,b.part_nbr as 'MaterialCode',b.uom as 'Uom',b.lot_qty as 'Count',b.supplier_lot as 'SupplierBatchNo'
,ISNULL(s1.descriptions, '') as 'Supplier',ISNULL(b.supplier_code, '') as 'SupplierCode'
,ISNULL(s2.descriptions, '') as 'SecondSupplier',ISNULL(b.second_supplier_code, '') as 'SecondSupplierCode'
,b.mark as 'Remark',b.lot_qty_remaining as 'SurplusQty',mat.descriptions as 'MaterialName',mat.part_type as 'MaterialTypeCode'
,t.descriptions as 'MaterialTypeDesc',CONVERT(VARCHAR(24),b.create_date,120) as 'CreateTime'
from mes_main.dbo.pack_material_lot b
left join mes_level4_iface.dbo.master_supplier s1 on b.supplier_code = s1.supplier_code
left join mes_level4_iface.dbo.master_supplier s2 on b.second_supplier_code = s2.supplier_code
left join mes_level4_iface.dbo.master_part mat on b.part_nbr = mat.bom_part_nbr
left join mes_level4_iface.dbo.df_part_type t on mat.part_type = t.part_type
where b.workorder ='" + workorder + "' and b.orig_batch_nbr = '" + batchNumber + "' and b.lot_nbr = '" + subBatchNumber + "'";
            }

            // Only the first matching row is returned.
            return this.MesDB.Query<MaterialBatchDetail>(sql).First();
        }
        #endregion

        #region [账号接口]
        /// <summary>
        /// 增加账号
        /// </summary>
        public ResponseBase AddUser(AccountUserAddRequest userRequest)
        {
            // Requires user name, nickname and password. The user name is stored trimmed and
            // lower-cased, and names that contain admin or already exist are refused.
            // AddUserAccessor then hashes the password and inserts the row; a non-empty result
            // from it is raised as ArgumentException.
            if (userRequest.UserName.IsEmpty()) { throw new ArgumentException("没有指定用户名"); }
            if (userRequest.Nick.IsEmpty()) { throw new ArgumentException("没有指定昵称"); }
            if (userRequest.Password.IsEmpty()) { throw new ArgumentException("没有指定密码"); }
            MesMain.AntiInject(userRequest);
            // Lower-casing happens before the admin check, so "Admin" and "SYSADMIN" are refused
            // as well.
            userRequest.UserName = userRequest.UserName.Trim().ToLower();
            if (userRequest.UserName.Contains("admin")) { throw new Exception("用户名不能包含admin字符"); }
            if (this.CheckUserName(userRequest.UserName)) { throw new ArgumentException("用户名：" + userRequest.UserName + "已经存在"); }

            var res = this.AddUserAccessor(userRequest);
            if (res.NotEmpty()) { throw new ArgumentException(res); }
            return new ResponseBase();
        }

        /// <summary>
        /// 编辑账号昵称
        /// </summary>
        public ResponseBase EditUser(AccountUser user)

        {
            // The user must already exist. Only the nickname and the active flag can change,
            // through EditUserAccessor, and a non-empty message from it is thrown.
            if (user.UserName.IsEmpty()) { throw new ArgumentException("没有指定用户名"); }
            MesMain.AntiInject(user);
            if (!this.CheckUserName(user.UserName)) { throw new ArgumentException("用户名：" + user.UserName + "不存在"); }

            // The user name is passed as received, without the trimming and lower-casing that
            // AddUser applies.
            var res = this.EditUserAccessor(user.UserName, user.Nick, user.IsActive);
            if (res.NotEmpty()) { throw new ArgumentException(res); }
            return new ResponseBase();
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public ResponseBase EditUserPwd(ChangePwdRequest request)

        {
            // Replaces the stored password hash of an existing user. EditUserPwdAccessor hashes
            // the new password the same way AddUserAccessor does.
            if (request.UserName.IsEmpty()) { throw new ArgumentException("没有指定用户名"); }
            MesMain.AntiInject(request);
            if (!this.CheckUserName(request.UserName)) { throw new ArgumentException("用户名：" + request.UserName + "不存在"); }

            var res = this.EditUserPwdAccessor(request.UserName, request.Password);
            if (res.NotEmpty()) { throw new ArgumentException(res); }
            return new ResponseBase();
        }

        /// <summary>
        /// 列表
        /// </summary>
        public AccountUserResponse QueryUserList(AccountUser request)
        {
            // Filters users by partial user name and nickname. With no matches, Users is null
            // rather than an empty list.
            MesMain.AntiInject(request);
            var users = this.QueryUsersAccessor(request.UserName, request.Nick);
            if (users.IsNull() || users.Length < 1) { return new AccountUserResponse() { Users = null }; }

            List<AccountUser> list = new List<AccountUser>();
            foreach (var r in users)
            {
                // Only user name, nickname and active flag are copied, so the stored password hash
                // does not reach the response.
                list.Add(new AccountUser() { UserName = r.username, Nick = r.nickname, IsActive = r.IsActive });
            }
            return new AccountUserResponse() { Users = list };
        }

        //加密
        private string CalculateHashedPassword(string clearpwd)
        {
            // Appends a fixed suffix to the password, encodes the result as UTF-16 little-endian
            // (Encoding.Unicode), hashes it with SHA-256 and writes each of the 32 bytes as two
            // upper-case hex digits, giving a 64-character string. Changing the suffix, the
            // encoding or the letter case would make existing stored hashes stop matching.
            string encodedpwd = String.Empty;
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] encoderes = sha256.ComputeHash(Encoding.Unicode.GetBytes(clearpwd + "PASSWORD_SALT_PLACEHOLDER"));
                for (int i = 0; i < encoderes.Length; i++)
                {
                    // X2 pads every byte to two digits, for example 0x0A becomes "0A", so the
                    // result length is always 64.
                    string str = string.Format("{0:X2}", encoderes[i]);
                    encodedpwd += str;
                }
                return encodedpwd;
            }
        }

        //检查用户名是否存在
        public bool CheckUserName(string userName)
        {
            // Returns true when mes_auth.dbo.df_user holds at least one row with this exact user
            // name; a missing result row also yields false.
            string selectSql = @"SELECT count(*) from mes_auth.dbo.df_user WHERE username='" + userName + "'"; ;
            using (var dq = this.MesDB.Query(selectSql))
            {
                if (dq.Rows < 1) { return false; }
                if (dq.Int32() > 0) { return true; }
                return false;
            }
        }

        /// <summary>
        /// 添加账号
        /// </summary>
        public string AddUserAccessor(AccountUserAddRequest model)
        {
            // Builds a df_user row with the hashed password and inserts it through the ORM. The
            // returned text is the insert error, empty on success.
            var user = new df_user();
            user.username = model.UserName;
            user.nickname = model.Nick;
            user.pwd = this.CalculateHashedPassword(model.Password);
            user.IsActive = model.IsActive;
            // Switches MesDB to the mes_auth database so the ORM insert of df_user lands there.
            // Nothing here switches it back, so this client stays on mes_auth afterwards.
            this.MesDB.Change("mes_auth");
            return this.MesDB.Insert(user);
        }

        /// <summary>
        /// 编辑账号昵称
        /// </summary>
        public string EditUserAccessor(string userName, string nick, bool isActive)
        {
            // Builds the SET list from what is supplied: a non-empty nick sets nickname, and a
            // true isActive sets IsActive to 1, while a false isActive leaves the column as it is.
            // Example: nick "lead" with isActive true gives "nickname='lead', IsActive = 1" once
            // the trailing comma is trimmed.
            string updateString = string.Empty;
            if (nick.NotEmpty())
            {
                updateString += " nickname='" + nick + "'," ;
            }
            if (isActive)
            {
                updateString += " IsActive = 1,";
            }
            // Each fragment ends with a comma, so the last one has to be trimmed before the WHERE
            // clause is appended.
            updateString = updateString.TrimEnd(',');

            string updateSql = @"update mes_auth.dbo.df_user set " + updateString + " where username='" + userName + "'";
            return this.MesDB.Execute(updateSql).Message;
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public string EditUserPwdAccessor(string userName, string pwd)
        {
            // Trims and hashes the new password with CalculateHashedPassword and overwrites pwd.
            // The execution message is returned, and callers treat a non-empty message as an
            // error.
            pwd = this.CalculateHashedPassword(pwd.Trim());
            string updateSql = @"update mes_auth.dbo.df_user set pwd = '" + pwd + "' where username='" + userName + "'"; ;
            return this.MesDB.Execute(updateSql).Message;
        }

        /// <summary>
        /// 查找列表
        /// </summary>
        public df_user[] QueryUsersAccessor(string username, string nick)
        {
            // Both filters are optional substring matches. With neither set, every df_user row is
            // returned, hashes included.
            string whereString = string.Empty;
            if (username.NotEmpty()) { whereString +=" and username like '%"+username+"%'"; }
            if (nick.NotEmpty()) { whereString += " and nickname like '%"+nick+"%'"; }

            string sqlQuary = @"select * from mes_auth.dbo.df_user where 1=1 "+whereString;
            return this.MesDB.Query<df_user>(sqlQuary);
        }
        #endregion

        #region [订单接口]
        /// <summary>
        /// Copies the same-named properties from OrderData to Order through Clone with exactly set,
        /// then fills the two that differ in name: SaleOrder becomes Code and CreateUser becomes
        /// Creator. Null input gives null.
        /// </summary>
        private static Order ConvertToOrder(OrderData @record)
        {
            if (@record == null) { return null; }
            var result = @record.Clone<OrderData, Order>(exactly: true);
            result.Code = @record.SaleOrder;
            result.Creator = @record.CreateUser;
            return result;
        }

        /// <summary>
        /// Returns every OrderData row converted to Order, without filtering or paging.
        /// </summary>
        public Models.ListOrder.Response ListOrder(Models.ListOrder.Request request)
        {
            var query = MesDB.Query<OrderData>("select * from OrderData");
            return new Models.ListOrder.Response()
            {
                Orders = query.Select((record) => ConvertToOrder(record)).ToArray()
            };
        }

        public Models.GetOrder.Response GetOrder(Models.GetOrder.Request request)
        {
            if (request.Code.IsEmpty()) { throw new Exception("没有指定订单号。"); }
            OrderData record = MesDB.Query<OrderData>("select * from OrderData where SaleOrder = @code", new { code = request.Code }).First();
            if (record == null) { throw new Exception("订单【" + request.Code + "】不存在。"); }
            return new Models.GetOrder.Response() { Order = MesMain.ConvertToOrder(record) };
        }

        // 增加订单。
        public Models.AddOrder.Response AddOrder(Models.AddOrder.Request request)
        {
            // Checks required fields and numeric ranges first, then the strings through
            // AntiInject, then parses the times. Only after that does it query for a duplicate
            // order number, the product and the creator, before inserting one OrderData row.
            if (request.Code.IsEmpty()) { throw new ArgumentException("没有指定订单号。"); } //单号不能为空。
            if (request.BeginTime.IsEmpty()) { throw new ArgumentException("没有指定开始时间。"); } //开始时间不能为空。
            if (request.EndTime.IsEmpty()) { throw new ArgumentException("没有指定结束时间。"); } //结束时间不能为空。
            if (request.ProductCode.IsEmpty()) { throw new ArgumentException("没有指定产品编码。"); } // 产品编号。
            // SaleNum and TotalNum must be at least 1, while InboundNum may be 0; Type must be 0
            // or 1.
            if (request.SaleNum < 1) { throw new ArgumentException(string.Format("投产数量【{0}】无效。", request.SaleNum)); } //销售数量。
            if (request.TotalNum < 1) { throw new ArgumentException(string.Format("订单交付数量【{0}】无效。", request.TotalNum)); } // 订单交付数量。
            if (request.InboundNum < 0) { throw new ArgumentException(string.Format("入库数量【{0}】无效。", request.InboundNum)); } // 入库数量。
            if (request.Type.In(0, 1) == false) { throw new ArgumentException(string.Format("订单的创建类型【{0}】无效。", request.Type)); } // 创建类型。
            AntiInject(request.Code, "订单号");
            AntiInject(request.ProductCode, "产品编码");
            AntiInject(request.Customer, "客户");
            AntiInject(request.PowerGear, "功率等级");
            AntiInject(request.PowerGearRange1, "功率等级范围");
            AntiInject(request.PowerGearRange2, "功率等级范围");
            AntiInject(request.Creator, "创建人");
            // ClockUtility.Parse returns null for text it cannot read, and that case is reported
            // with the original text. Begin and end are not compared with each other here.
            Class<DateTime> beginTime = ClockUtility.Parse(request.BeginTime);
            if (beginTime == null) { throw new ArgumentException("指定的开始时间【" + request.BeginTime + "】无效。"); } //开始时间。
            Class<DateTime> endTime = ClockUtility.Parse(request.EndTime);
            if (endTime == null) { throw new ArgumentException("指定的结束时间【" + request.EndTime + "】无效。"); } //结束时间。
            // Duplicate check on SaleOrder: any existing order with the same code rejects the
            // request.
            int existsOrder = MesDB.Cell("select count(*) from OrderData where SaleOrder = '" + request.Code + "'", false).Int32(); //查询单号是否已存在。
            if (existsOrder > 0) { throw new ArgumentException("订单号【" + request.Code + "】已被使用。"); }
            int existsProductAustate = MesDB.Cell("select count(*) from config_products where product_code = '" + request.ProductCode + "'", true).Int32(); //查询产品编码是是否存在。
            if (existsProductAustate < 1) { throw new ArgumentException("产品【" + request.ProductCode + "】不存在。"); }
            // The creator is optional, but when given it must match a user name in
            // mes_auth.dbo.df_user.
            if (request.Creator.NotEmpty() && MesDB.Cell("select count(*) from mes_auth.dbo.df_user where username = '" + request.Creator + "'", false).Int32() < 1)
            {
                throw new ArgumentException("用户名【" + request.Creator + "】不存在。"); //创建者
            } //创建人。
            OrderData record = new OrderData()
            {
                SaleOrder = request.Code,
                ProductCode = request.ProductCode,
                BeginTime = beginTime.Value,
                EndTime = endTime.Value,
                SaleNum = request.SaleNum,
                TotalNum = request.TotalNum,
                Customer = request.Customer,
                InboundNum = request.InboundNum,
                CreateTime = DateTime.Now,
                CreateUser = request.Creator,
                PowerGear = request.PowerGear,
                PowerGearRange1 = request.PowerGearRange1,
                PowerGearRange2 = request.PowerGearRange2,
                Type = request.Type
            };
            // Insert returns an error text that is empty on success. The response is built from
            // the in-memory record rather than read back.
            string err = MesDB.Insert(record);
            if (err.NotEmpty()) { throw new SqlException(err, null); }
            return new Models.AddOrder.Response() { Order = ConvertToOrder(record) };
        }

        // 修改订单。
        public Models.EditOrder.Response EditOrder(Models.EditOrder.Request request)
        {
            // Updates the times, customer, quantities and power gear fields of an existing order;
            // ProductCode, Type and the creator are not changed. The power gear texts are
            // normalised through ToDec before writing. The update is one SQL statement, and the
            // row is then read back so the response shows the stored values.
            if (request.Code.IsEmpty()) { throw new ArgumentException("没有指定订单号。"); } //单号不能为空。
            if (request.BeginTime.IsEmpty()) { throw new ArgumentException("没有指定开始时间。"); } //开始时间不能为空。
            if (request.EndTime.IsEmpty()) { throw new ArgumentException("没有指定结束时间。"); } //结束时间不能为空。
            if (request.SaleNum < 1) { throw new ArgumentException(string.Format("投产数量【{0}】无效。", request.SaleNum)); } //销售数量。
            if (request.TotalNum < 1) { throw new ArgumentException(string.Format("订单交付数量【{0}】无效。", request.TotalNum)); } // 订单交付数量。
            if (request.InboundNum < 0) { throw new ArgumentException(string.Format("入库数量【{0}】无效。", request.InboundNum)); } // 入库数量。
            AntiInject(request.Code, "订单号");
            AntiInject(request.Customer, "客户");
            AntiInject(request.PowerGear, "功率等级");
            AntiInject(request.PowerGearRange1, "功率等级范围");
            AntiInject(request.PowerGearRange2, "功率等级范围");
            Class<DateTime> beginTime = ClockUtility.Parse(request.BeginTime);
            if (beginTime == null) { throw new ArgumentException("指定的开始时间【" + request.BeginTime + "】无效。"); } //开始时间。
            Class<DateTime> endTime = ClockUtility.Parse(request.EndTime);
            if (endTime == null) { throw new ArgumentException("指定的结束时间【" + request.EndTime + "】无效。"); } //结束时间。
            // Normalisation runs after AntiInject and rejects power gear text that is not numeric.
            // For example "+550" is stored as "550", and "550.50" keeps its scale as "550.50".
            if (request.PowerGear.NotEmpty()) { request.PowerGear = this.ToDec(request.PowerGear).ToString(); }
            if (request.PowerGearRange1.NotEmpty()) { request.PowerGearRange1 = this.ToDec(request.PowerGearRange1).ToString(); }
            if (request.PowerGearRange2.NotEmpty()) { request.PowerGearRange2 = this.ToDec(request.PowerGearRange2).ToString(); }

            // Existence is checked before the update, so a missing order gets a clear message
            // instead of an update that touches no rows.
            OrderData record = ((IDbOrm)MesDB).Query<OrderData>("select * from OrderData where SaleOrder = '" + request.Code + "'").FirstOrDefault();
            if (record == null) { throw new ArgumentException("订单【" + request.Code + "】不存在。"); }

            // The times go through Sql() to form their date text. Null strings such as Customer or
            // PowerGear are written as empty strings, because string.Format prints null arguments
            // as nothing.
            string sqlOrderUpdate = string.Format(@"
update OrderData
set BeginTime = '{0}',
    EndTime = '{1}',
    Customer = '{2}',
    SaleNum = {3},   
    TotalNum = {4},
    InboundNum = {5},
    PowerGear = '{6}',
    PowerGearRange1 = '{7}',
    PowerGearRange2 = '{8}'
where SaleOrder = '{9}'
", beginTime.Value.Sql(), endTime.Value.Sql(), request.Customer, request.SaleNum, request.TotalNum,
              request.InboundNum, request.PowerGear, request.PowerGearRange1, request.PowerGearRange2, request.Code);
            IExecute result = MesDB.Execute(sqlOrderUpdate);   //修改订单
            if (!result.Success) { throw new SqlException(result, null); }

            // Re-read after the update so the response reflects the stored column values.
            record = ((IDbOrm)MesDB).Query<OrderData>("select * from OrderData where SaleOrder = '" + request.Code + "'").FirstOrDefault();
            return new Models.EditOrder.Response() { Order = MesMain.ConvertToOrder(record) };
        }

        /// <summary>
        /// Deletes an order only when no row in new_workorder_info refers to it through sale_order.
        /// The number of such work orders is given in the refusal, for example a message naming 3.
        /// </summary>
        public Models.DeleteOrder.Response DeleteOrder(Models.DeleteOrder.Request request)
        {
            if (request.Code.IsEmpty()) { throw new ArgumentException("没有指定订单号。"); } //单号。
            MesMain.AntiInject(request.Code, "订单号");
            OrderData record = MesDB.Query<OrderData>("select * from OrderData where SaleOrder = '" + request.Code + "'").FirstOrDefault();
            if (record == null) { throw new ArgumentException("订单【" + request.Code + "】不存在。"); }  //订单是否存在。
            int used = MesDB.Cell("select count(*) from new_workorder_info where sale_order = '" + request.Code + "'", true).Int32(); //查询是否开立工单。
            if (used > 0) { throw new ArgumentException(string.Format("订单【{0}】已经开立【{1}】个工单，无法删除。", request.Code, used)); }

            //不存在订单的工单才可以删除订单
            var executeResult = MesDB.Execute("delete OrderData where SaleOrder = '" + request.Code + "'");
            if (!executeResult.Success) { throw new SqlException(executeResult, null); }
            // Zero deleted rows after a successful statement means the order disappeared after the
            // existence check, and it is reported as an error.
            if (executeResult.Rows < 1) { throw new SqlException("未删除任何订单，请检查订单的最新状态。", null); }

            return new Models.DeleteOrder.Response();
        }
        #endregion

        #region [物料接口]
        /// <summary>
        /// Assembles a Material from three sources: the master_part row, the biz_material row
        /// fetched through Poly for ERP and unit details, and the active df_part_type row for the
        /// type description. Attribute values come from config_mat_attr. Without a biz_material
        /// row, the ERP, unit and cell fields stay unset; without an active type, the type
        /// description stays empty.
        /// </summary>
        private Material ConvertToMaterial(master_part @record)
        {
            if (@record == null) { return null; }
            var type = this.GetMasterPartBizInfo(@record.bom_part_nbr);
            Material result = new Material()
            {
                MaterialCode = @record.bom_part_nbr,
                Descriptions = @record.descriptions,
                MaterialTypeCode = @record.part_type,
                MaterialTypeDesc = "",
                CreateTime = @record.CreateTime?.Lucid(true, true, true, true),
            };
            if (type != null)
            {
                result.Spec = type.Module;
                result.Model = type.Version;
                result.ErpTypeCode = type.TypeErp;
                result.UnitId = type.Cunitid;
                result.AstUnitId = type.Castunitid;
                result.ChangeRate = type.Vchangerate;
                result.IsNeedCheck = type.IsNeedCheck;
                result.ValidDays = type.validTime;
                // timeType codes map 0 to 天 (days), 1 to 月 (months) and 2 to 年 (years). Any other
                // value, null included, falls back to days.
                result.ValidType = type.timeType == "0" ? "天" : type.timeType == "1" ? "月" : type.timeType == "2" ? "年" : "天";
                result.CellGrade = type.CellGrade;
                result.CellColor = type.CellColor;
                result.CellEff = type.CellEff;
                result.CellUop = type.CellUop;
                result.CurrentGrade = type.CurrentGrade;
                result.IsBatchManage = type.IsBatchManage;
            }
            // Only an active type supplies the description; an inactive or unknown type leaves it
            // as the empty string set above.
            var matType = this.Level4.Query<df_part_type>("select * from  mes_level4_iface.dbo.df_part_type where active_flag = 1 and part_type='" + @record.part_type + "'").ToList().FirstOrDefault();
            if (matType.NotNull())
            {
                result.MaterialTypeDesc = matType.descriptions;
            }

            // df_part_attr is left-joined, but the WHERE on b.part_nbr keeps only attribute
            // definitions that have a stored value for this material, so attributes without a
            // value are not listed.
            var attrSql = @"SELECT b.part_nbr as MaterialCode,
                        a.part_type as MaterialTypeCode,
                        a.descriptions as MaterialTypeDesc,
                        a.attr_code as AttrCode,
                        a.attr_name as AttrName,
                        b.attr_value as  AttrValue,
                        b.attr_valuecode as AttrValueCode,
                        a.active_flag as Flag
                        FROM  mes_level4_iface.dbo.df_part_attr a
                        left join mes_main.dbo.config_mat_attr b on b.attr_code = a.attr_code and a.part_type = b.part_type and b.part_nbr = '" + result.MaterialCode + "'\r\n" +
                        "where a.active_flag = 1 and b.part_nbr = '" + result.MaterialCode + "'";

            var attrs = this.MesDB.Query<MaterialAttrValue>(attrSql).ToList();
            result.Attrs = attrs;
            return result;
        }

        /// <summary>
        /// Returns the active biz_material row (_flag 1) for a code through Poly's Dao. Rows
        /// soft-deleted by DeleteMaterial carry _flag 2 and are not returned.
        /// </summary>
        public BizMaterial GetMasterPartBizInfo(string code)
        {
            string sql = "select * from biz_material where code = '" + code + "' and _flag = 1";
            return this.Poly.Dao.Query<BizMaterial>(sql).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Searches master_part by a substring of code or description and, optionally, by exact
        /// part type; unlike GetMaterial, it applies no active_flag filter. Each hit goes through
        /// ConvertToMaterial, which runs several further queries per row.
        /// </summary>
        public Models.MaterialMod.ListResponse ListMaterial(Models.MaterialMod.ListRequest request)
        {
            MesMain.AntiInject(request.search, "搜索内容");
            MesMain.AntiInject(request.type, "物料类别");
            string sql = "select * from [mes_level4_iface].[dbo].[master_part] where 1=1 ";
            if (request.search.NotEmpty())
            {
                sql += " and (bom_part_nbr like '%" + request.search + "%' or descriptions like '%" + request.search + "%') ";
            }
            if (request.type.NotEmpty())
            {
                sql += " and part_type = '" + request.type + "' ";
            }
            var query = this.Level4.Query<master_part>(sql);
            return new Models.MaterialMod.ListResponse()
            {
                list = query.Select((record) => ConvertToMaterial(record)).ToArray()
            };
        }

        /// <summary>
        /// Lists the active part types from mes_level4_iface with unit, manager type, sort order
        /// and ERP code; no filtering is applied.
        /// </summary>
        public Models.MaterialMod.ListTypeResponse ListMaterialType(Models.MaterialMod.ListTypeRequest request)
        {
            string sql = "select * from  mes_level4_iface.dbo.df_part_type where active_flag = 1";
            var query = this.Level4.Query<df_part_type>(sql);
            List<MaterialType> list = new List<MaterialType>();
            foreach (var po in query)
            {
                var materialType = new MaterialType()
                {
                    MaterialTypeCode = po.part_type,
                    MaterialTypeDesc = po.descriptions,
                    Unit = po.part_type_uom,
                    ManagerType = po.managerType,
                    Sort = po.Sort,
                    ErpCode = po.erp_code
                };
                list.Add(materialType);
            }
            return new Models.MaterialMod.ListTypeResponse()
            {
                list = list.ToArray()
            };
        }

        /// <summary>
        /// Parameterised lookup of an active master_part row; a missing code throws
        /// MissingMaterialException.
        /// </summary>
        public Models.MaterialMod.GetResponse GetMaterial(Models.MaterialMod.GetRequest request)
        {
            if (request.materialCode.IsEmpty()) { throw new Exception("没有指定产品编码。"); }
            master_part record = Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and bom_part_nbr = @materialCode", new { materialCode = request.materialCode }).First();
            if (record == null) { throw new MissingMaterialException(request.materialCode); }
            return new Models.MaterialMod.GetResponse() { info = this.ConvertToMaterial(record) };
        }

        //新增物料
        public Models.MaterialMod.AddResponse AddMaterial(Models.MaterialMod.AddRequest request)
        {
            // Creates a material in biz_material and, when its type is mapped, also in
            // master_part. The requested type code, or the ERP type code when none is given, is
            // translated through the factory's type correlation. With a mapping, the first mapped
            // MES type is used and master_part is written; without one, the raw code is kept and
            // only biz_material is written. A duplicate in either table is rejected before the
            // transaction starts.
            if (request.MaterialCode.IsEmpty()) { throw new ArgumentException("物料编码不能为空"); }
            if (request.materialTypeCode.IsEmpty()) { request.materialTypeCode = request.erpTypeCode;}//不传时，用erp类型编码代替。
            string mesmatTypeCode = "";
            // The correlation is looked up per factory, so one ERP type can map to different MES
            // types in different factories.
            var list = this.Poly.GetMaterialTypeCorrelation(this.Factory, request.materialTypeCode);//带入工厂参数获取关联物料分类list
            if (list.Count > 0)//已配置则获取对应MES物料类型编码
            {
                mesmatTypeCode = list.First().MaterialTypeCode;
            }
            else
            {
                mesmatTypeCode = request.materialTypeCode;//未配置分类关联 则初始代入
            }

            MesMain.AntiInject(request.MaterialCode, "物料代码");
            MesMain.AntiInject(request.materialTypeCode, "物料类别");
            MesMain.AntiInject(request.descriptions, "物料描述");
            MesMain.AntiInject(request.spec, "规格");
            MesMain.AntiInject(request.model, "型号");
            MesMain.AntiInject(request.erpTypeCode, "ERP物料类型");
            MesMain.AntiInject(request.unitId, "主单位");
            MesMain.AntiInject(request.astUnitId, "辅单位");
            MesMain.AntiInject(request.changeRate, "换算率");
            MesMain.AntiInject(request.isNeedCheck, "是否检验");

            // Only active biz_material rows (_flag 1) count, so a material deleted earlier can be
            // created again.
            var count = this.Poly.Dao.Cell("select count(*) from biz_material where code = '" + request.MaterialCode + "' and _flag = 1 ").Int32();
            if (count > 0) { throw new ArgumentException("物料【" + request.MaterialCode + "】已存在。"); } //物料编号是否已存在。
            if (this.Level4.Cell("select count(*) from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and bom_part_nbr = '" + request.MaterialCode + "'", false).Int32() > 0) { throw new ArgumentException("物料【" + request.MaterialCode + "】已存在。"); } //物料编号是否已存在。

            var info = this.Level4.Query<df_part_type>("select * from [mes_level4_iface].[dbo].df_part_type where part_type = @type", new { type = mesmatTypeCode }).First();
            // A missing MES type blocks the request only when a mapping was found; unmapped codes
            // are accepted without a type check.
            if (info == null && list.Count > 0) { throw new ArgumentException("找不到物料类别"); }
            var material = new master_part();
            material.bom_part_nbr = request.MaterialCode;
            material.part_type = mesmatTypeCode;
            // The description joins name, description and spec with dashes. For example, name
            // "Glass", description "3.2mm" and spec "2278x1134" give "Glass-3.2mm-2278x1134"; an
            // empty name drops the first part and its dash.
            material.descriptions = (request.materialName != "" ? request.materialName + "-" : "") + request.descriptions + "-" + request.spec;//mes是材料名称+描述
            material.active_flag = 1;
            material.CreateTime = DateTime.Now;

            var biz = new One.MesGroup.Business.BizMaterial();
            biz.Code = request.MaterialCode;
            biz.TypeMes = mesmatTypeCode;
            biz.TypeNcc = request.erpTypeCode;
            biz.Describe = (request.materialName != "" ? request.materialName + "-" : "") + request.descriptions + "-" + request.spec; 
            biz.Module = request.spec;
            biz.Version = request.model;
            biz.TypeErp = request.erpTypeCode;
            biz.Cunitid = request.unitId;
            biz.Castunitid = request.astUnitId;
            biz.Vchangerate = request.changeRate;
            // isNeedCheck is stored inverted: "0" becomes "1", any other non-null value becomes
            // "0", and null stays null.
            biz.IsNeedCheck = request.isNeedCheck.IsNull() ? null : request.isNeedCheck == "0" ? "1" : "0";
            biz.validTime = request.validDay.IsNull() ? null : request.validDay.ToString();
            // validTime and timeType are both null when validDay is null. Otherwise timeType is
            // validType, or "0" (days) when validType is empty; for example validDay 180 with no
            // validType means 180 days.
            biz.timeType = request.validDay.IsNull() ? null : (!string.IsNullOrEmpty(request.validType)) ? request.validType : "0";
            biz.CellGrade = request.cellGrade.ToString();
            biz.CellColor = request.cellColor.ToString();
            biz.CellEff = request.cellEff.ToString();
            biz.CellUop = request.cellUop.ToString();
            biz.CurrentGrade = request.currentGrade.ToString();
            biz.IsBatchManage = request.isBatchManage.ToString();

            // 开启事务。
            SourceUtility.InTransaction(this.MesDB, () =>
            {
                // master_part is written only for mapped types, which matches the type check
                // above.
                if (list.Count > 0)
                {
                    string sqlMatAdd = this.Level4.Insert(material);
                    if (sqlMatAdd.NotEmpty()) { throw new SqlException(sqlMatAdd, null); }
                }
                string sqlBizInsert = this.Poly.Dao.Insert<One.MesGroup.Business.BizMaterial>(biz);//插入物料参数记录
                if (sqlBizInsert.NotEmpty()) { throw new SqlException(sqlBizInsert, null); }
                //增加属性值
                if (!request.Attrs.IsNull() && request.Attrs.Count > 0)
                {
                    foreach (var attr in request.Attrs)
                    {
                        // Each attribute is checked on its own and inserted with N'' literals, so
                        // non-ASCII values keep their characters.
                        MesMain.AntiInject(attr);
                        string attrAddSql = @"INSERT INTO [mes_main].[dbo].[config_mat_attr] ([part_nbr], [part_type], [attr_code], [attr_value], [attr_valuecode]) 
                                                                            VALUES (N'" + attr.MaterialCode + "', N'" + attr.MaterialTypeCode + "', N'" + attr.AttrCode + "', N'" + attr.AttrValue + "', N'" + attr.AttrValueCode + "')";
                        IExecute attrAdd = this.MesDB.Execute(attrAddSql);
                        if (!attrAdd.Success) { throw new SqlException(attrAdd.Message, null); }
                    }
                }
            });
            // Converted from the in-memory row, so the response shows the active flag and creation
            // time set here, while the biz row and attributes are read again by ConvertToMaterial.
            return new Models.MaterialMod.AddResponse() { info = this.ConvertToMaterial(material) };
        }

        //编辑物料
        public Models.MaterialMod.AddResponse UpdateMaterial(Models.MaterialMod.AddRequest request)
        {
            // Updates an existing active material. A type mapping is required here. The
            // biz_material row is refreshed when present, master_part gets the newly composed
            // description, and each attribute is updated or inserted by part number and attribute
            // code. master_part.part_type is not changed; the mapped MES type is only checked to
            // exist.
            if (request.MaterialCode.IsEmpty()) { throw new ArgumentException("物料编码不能为空"); }
            if (request.materialTypeCode.IsEmpty()) { throw new ArgumentException("请选择物料类别"); }

            string mesmatTypeCode = "";
            var list = this.Poly.GetMaterialTypeCorrelation(this.Factory, request.materialTypeCode);
            if (list.Count > 0)//已配置则获取对应MES物料类型编码
            {
                mesmatTypeCode = list.First().MaterialTypeCode;
            }
            else { throw new ArgumentException("代码【" + request.materialTypeCode + "】未关联MES物料类别"); }

            MesMain.AntiInject(request.MaterialCode, "物料代码");
            MesMain.AntiInject(request.materialTypeCode, "物料类别");
            MesMain.AntiInject(request.descriptions, "物料描述");
            MesMain.AntiInject(request.spec, "规格");
            MesMain.AntiInject(request.model, "型号");
            MesMain.AntiInject(request.erpTypeCode, "ERP物料类型");
            MesMain.AntiInject(request.unitId, "主单位");
            MesMain.AntiInject(request.astUnitId, "辅单位");
            MesMain.AntiInject(request.changeRate, "换算率");
            MesMain.AntiInject(request.isNeedCheck, "是否检验");

            var info = this.Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and bom_part_nbr = @code", new { code = request.MaterialCode }).First();
            if (info.IsNull()) { throw new ArgumentException("找不到该物料"); }
            // A missing biz_material row is not an error; the biz update is then skipped inside
            // the transaction.
            var bizinfo = this.Poly.Dao.Query<One.MesGroup.Business.BizMaterial>("select * from biz_material where code = '" + request.MaterialCode + "' and _flag = 1 ").FirstOrDefault();
            var matType = this.Level4.Query<df_part_type>("select * from [mes_level4_iface].[dbo].df_part_type where part_type = @type", new { type = mesmatTypeCode }).First();
            if (matType.IsNull()) { throw new ArgumentException("找不到物料类别"); }

            string updatesql = @"UPDATE [mes_level4_iface].[dbo].[master_part] 
                                SET descriptions = @desc
                                WHERE active_flag = 1 and [bom_part_nbr] = @code";
            SourceUtility.InTransaction(this.MesDB, () =>
            {
                if (bizinfo.NotNull() && bizinfo.Code.NotEmpty())
                {
                    bizinfo.Describe = (request.materialName != "" ? request.materialName + "-" : "") + request.descriptions + "-" + request.spec;
                    // TypeNcc takes the requested type code, while TypeMes takes the mapped MES
                    // type.
                    bizinfo.TypeNcc = request.materialTypeCode;
                    bizinfo.TypeMes = mesmatTypeCode;
                    bizinfo.Module = request.spec;
                    bizinfo.Version = request.model;
                    bizinfo.TypeErp = request.erpTypeCode;
                    bizinfo.Cunitid = request.unitId;
                    bizinfo.Castunitid = request.astUnitId;
                    bizinfo.Vchangerate = request.changeRate;
                    bizinfo.IsNeedCheck = request.isNeedCheck.IsNull() ? null : request.isNeedCheck == "0" ? "1" : "0";
                    bizinfo.validTime = request.validDay.IsNull() ? null : request.validDay.ToString();
                    bizinfo.timeType = request.validDay.IsNull() ? null : (!string.IsNullOrEmpty(request.validType)) ? request.validType : "0";
                    bizinfo.CellGrade = request.cellGrade.ToString();
                    bizinfo.CellColor = request.cellColor.ToString();
                    bizinfo.CellEff = request.cellEff.ToString();
                    bizinfo.CellUop = request.cellUop.ToString();
                    bizinfo.CurrentGrade = request.currentGrade.ToString();
                    bizinfo.IsBatchManage = request.isBatchManage.ToString();

                    this.Poly.Dao.Update(bizinfo);
                }
                // The @desc and @code parameters carry the composed description and the material
                // code, and only the active row is updated.
                IExecute execute = Level4.Execute(updatesql, new { desc = (request.materialName != "" ? request.materialName + "-" : "") + request.descriptions + "-" + request.spec, code = request.MaterialCode });
                if (!execute.Success) { throw new SqlException(execute.Message, null); }
                //增加属性值
                if (!request.Attrs.IsNull() && request.Attrs.Count > 0)
                {
                    foreach (var attr in request.Attrs)
                    {
                        MesMain.AntiInject(attr);
                        // An attribute is matched on part number and attribute code only, so the
                        // same attribute code is never stored twice for one material.
                        var count = this.MesDB.Cell("select count(*) from config_mat_attr where part_nbr = '" + attr.MaterialCode + "' and attr_code='" + attr.AttrCode + "'", false).Int32();
                        if (count > 0)
                        {
                            string attrUpSql = @"UPDATE [dbo].[config_mat_attr] 
                                                SET attr_value = '" + attr.AttrValue + @"',
                                                attr_valuecode = '" + attr.AttrValueCode + @"'
                                                WHERE  part_nbr = '" + attr.MaterialCode + "' and attr_code='" + attr.AttrCode + "' ";
                            IExecute attrUp = this.MesDB.Execute(attrUpSql);
                            if (!attrUp.Success) { throw new SqlException(attrUp.Message, null); }
                        }
                        else
                        {
                            string attrAddSql = @"INSERT INTO [mes_main].[dbo].[config_mat_attr] ([part_nbr], [part_type], [attr_code], [attr_value], [attr_valuecode]) 
                                                                            VALUES (N'" + attr.MaterialCode + "', N'" + attr.MaterialTypeCode + "', N'" + attr.AttrCode + "', N'" + attr.AttrValue + "', N'" + attr.AttrValueCode + "')";
                            IExecute attrAdd = this.MesDB.Execute(attrAddSql);
                            if (!attrAdd.Success) { throw new SqlException(attrAdd.Message, null); }
                        }
                    }
                }
            });
            // Read again after the transaction so the response reflects the stored description.
            master_part material = this.Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and bom_part_nbr = @code", new { code = request.MaterialCode }).First();
            return new Models.MaterialMod.AddResponse() { info = this.ConvertToMaterial(material) };
        }

        //删除物料
        public Models.MaterialMod.DeleteResponse DeleteMaterial(Models.MaterialMod.DeleteRequest request)
        {
            // Deletes an active material. Its biz_material rows are soft-deleted by setting _flag
            // to 2, the master_part row is removed, and its attribute values in config_mat_attr
            // are deleted.
            if (request.MaterialCode.IsEmpty()) { throw new ArgumentException("没有指定物料编码。"); }
            MesMain.AntiInject(request.MaterialCode, "物料编码");
            master_part material = this.Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and bom_part_nbr = @code", new { code = request.MaterialCode }).First();
            if (material.IsNull()) { throw new ArgumentException("找不到该物料"); }
            SourceUtility.InTransaction(this.MesDB, () =>
            {
                // Every biz_material row for the code gets _flag 2, which both
                // GetMasterPartBizInfo and the duplicate check in AddMaterial exclude.
                string sqlBizUpdate = "update biz_material set _flag = 2 where code = '" + request.MaterialCode + "'";
                IExecute executeBiz = this.Poly.Dao.Execute(sqlBizUpdate);
                if (!executeBiz.Success) { throw new SqlException(executeBiz, null); }
                IExecute execute = this.Level4.Execute("delete [mes_level4_iface].[dbo].[master_part] where bom_part_nbr = '" + request.MaterialCode + "'");
                if (!execute.Success) { throw new SqlException(execute, null); }
                // Zero deleted master_part rows is treated as failure, even though the material
                // was found just before.
                if (execute.Rows < 1) { throw new SqlException("未删除任何物料，请检查物料的最新状态。", null); }
                IExecute executeAttr = this.MesDB.Execute("delete config_mat_attr where part_nbr = '" + request.MaterialCode + "'");
                if (!executeAttr.Success) { throw new SqlException(executeAttr, null); }
            });
            return new Models.MaterialMod.DeleteResponse();
        }
        #endregion

        #region [供应商接口]
        /// <summary>
        /// Only code and description are exposed; the per-category v_flag columns stay internal.
        /// </summary>
        private Supplier ConvertToSupplier(master_supplier @record)
        {
            if (@record == null) { return null; }
            return new Supplier()
            {
                SupplierCode = @record.supplier_code,
                Descriptions = @record.descriptions,
            };
        }
        //供应商列表
        public Models.SupplierMod.ListResponse ListSupplier(Models.SupplierMod.ListRequest request)
        {
            // Lists active suppliers, optionally filtered by a substring of code or description.
            // The private AddSupplier calls this with an empty search to get every active
            // supplier.
            MesMain.AntiInject(request.search, "搜索内容");
            string sql = "select * from  mes_level4_iface.dbo.master_supplier where active_flag = 1";
            if (request.search.NotEmpty())
            {
                sql += " and (supplier_code like '%" + request.search + "%' or descriptions like '%" + request.search + "%' )";
            }

            var query = this.Level4.Query<master_supplier>(sql);
            return new Models.SupplierMod.ListResponse()
            {
                list = query.Select((record) => ConvertToSupplier(record)).ToArray()
            };
        }

        //查询供应商
        public Models.SupplierMod.GetResponse GetSupplier(Models.SupplierMod.GetRequest request)
        {
            // Parameterised lookup among active suppliers; a missing code throws.
            if (request.SupplierCode.IsEmpty()) { throw new Exception("没有指定供应商。"); }
            master_supplier record = Level4.Query<master_supplier>("select * from mes_level4_iface.dbo.master_supplier where active_flag = 1 and supplier_code = @supplierCode", new { supplierCode = request.SupplierCode }).First();
            if (record == null) { throw new Exception("供应商【" + request.SupplierCode + "】不存在。"); }
            return new Models.SupplierMod.GetResponse() { info = this.ConvertToSupplier(record) };
        }

        //新增供应商
        public Models.SupplierMod.AddResponse AddSupplier(Models.SupplierMod.AddRequest request)
        {
            // Creates an active master_supplier row after rejecting a code that an active supplier
            // already uses.
            if (request.SupplierCode.IsEmpty()) { throw new ArgumentException("供应商编码不能为空"); }
            if (request.Descriptions.IsEmpty()) { throw new ArgumentException("供应商名称不能为空"); }
            MesMain.AntiInject(request.SupplierCode, "供应商编码");
            MesMain.AntiInject(request.Descriptions, "供应商名称");
            if (this.Level4.Cell("select count(*) from [mes_level4_iface].[dbo].[master_supplier] where active_flag = 1 and supplier_code = '" + request.SupplierCode + "'", false).Int32() > 0) { throw new ArgumentException("供应商编码【" + request.SupplierCode + "】已存在。"); }

            var supplier = new master_supplier();
            supplier.supplier_code = request.SupplierCode;
            supplier.descriptions = request.Descriptions;
            // Every v_flag column is set to 1, so a new supplier is accepted for every material
            // category that the work-order BOM checks look at.
            supplier.active_flag = 1;
            supplier.v_flag_cell = 1;
            supplier.v_flag_bks = 1;
            supplier.v_flag_eva = 1;
            supplier.v_flag_glass = 1;
            supplier.v_flag_hulian = 1;
            supplier.v_flag_huiliu = 1;
            supplier.v_flag_jbox = 1;
            supplier.v_flag_glue = 1;
            supplier.v_flag_frame = 1;
            supplier.v_flag_solder = 1;
            supplier.v_flag_abglue = 1;
            supplier.v_flag_frameglue = 1;
            supplier.v_flag_jboxglue = 1;
            supplier.v_flag_isolatingbar = 1;

            string sql = this.Level4.Insert(supplier);
            if (sql.NotEmpty()) { throw new SqlException(sql, null); }

            return new Models.SupplierMod.AddResponse() { info = this.ConvertToSupplier(supplier) };
        }

        //编辑供应商
        public Models.SupplierMod.AddResponse UpdateSupplier(Models.SupplierMod.AddRequest request)
        {
            // Changes only the description of an existing active supplier and returns the row as
            // read back.
            if (request.SupplierCode.IsEmpty()) { throw new ArgumentException("供应商编码不能为空"); }
            if (request.Descriptions.IsEmpty()) { throw new ArgumentException("供应商名称不能为空"); }
            MesMain.AntiInject(request.SupplierCode, "供应商编码");
            MesMain.AntiInject(request.Descriptions, "供应商名称");

            master_supplier supplier = this.Level4.Query<master_supplier>("select * from [mes_level4_iface].[dbo].[master_supplier] where active_flag = 1 and supplier_code = @code", new { code = request.SupplierCode }).First();
            if (supplier.IsNull()) { throw new ArgumentException("找不到该供应商"); }
            string updatesql = @"UPDATE master_supplier 
                                SET descriptions = '" + request.Descriptions + @"'
                                WHERE supplier_code = '" + request.SupplierCode + "'";
            IExecute execute = this.Level4.Execute(updatesql);
            if (!execute.Success) { throw new SqlException(execute.Message, null); }
           
            supplier = this.Level4.Query<master_supplier>("select * from [mes_level4_iface].[dbo].[master_supplier] where active_flag = 1 and supplier_code = @code", new { code = request.SupplierCode }).First();
            return new Models.SupplierMod.AddResponse() { info = this.ConvertToSupplier(supplier) };
        }

        //删除供应商
        public Models.SupplierMod.DeleteResponse DeleteSupplier(Models.SupplierMod.DeleteRequest request)
        {
            // Deletes the active row for the code. Zero deleted rows after a successful statement
            // is reported as failure.
            if (request.SupplierCode.IsEmpty()) { throw new ArgumentException("没有指定供应商编码。"); }
            MesMain.AntiInject(request.SupplierCode, "供应商编码");
            master_part record = this.Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_supplier] where active_flag = 1 and supplier_code = @code", new { code = request.SupplierCode }).First();
            if (record.IsNull()) { throw new ArgumentException("找不到该供应商"); }
            IExecute execute = this.Level4.Execute("delete [mes_level4_iface].[dbo].[master_supplier] where active_flag = 1 and supplier_code = '" + request.SupplierCode + "'");
            if (!execute.Success) { throw new SqlException(execute, null); }
            if (execute.Rows < 1) { throw new SqlException("未删除任何供应商，请检查供应商的最新状态。", null); }
            return new Models.SupplierMod.DeleteResponse();
        }

        /// <summary>
        /// 发料创建新供应商
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="secondSupplier"></param>
        /// <returns></returns>
        private void AddSupplier(string supplier, string secondSupplier, out string supplierCode, out string secondSupplierCode)
        {
            // Resolves each given text to a supplier code. An active supplier whose code or
            // description equals the text supplies its code; otherwise a new supplier is created
            // with the text as both code and description. Example: "ABC", matching a supplier
            // described as ABC with code S001, yields S001, while an unknown "XYZ" creates
            // supplier XYZ and yields XYZ. Empty inputs give empty codes.
            supplierCode = string.Empty;
            secondSupplierCode = string.Empty;
            // With both texts empty, the supplier list is not loaded at all.
            if (supplier.IsEmpty() && secondSupplier.IsEmpty()) { return; }
            // The active list is loaded once and reused for both texts.
            Supplier[] supplierList = this.ListSupplier(new Models.SupplierMod.ListRequest() { search = "" }).list;
            if (supplier.NotEmpty())
            {
                // When the text equals one supplier's code and another supplier's description, the
                // first match in the list wins.
                if (supplierList.Any(a => a.SupplierCode == supplier || a.Descriptions == supplier))
                {
                    var supplierInfo = supplierList.First(a => a.SupplierCode == supplier || a.Descriptions == supplier);
                    supplierCode = supplierInfo.SupplierCode;
                }
                else
                {
                    supplierCode = supplier;
                    this.AddSupplier(new Models.SupplierMod.AddRequest() { SupplierCode = supplier, Descriptions = supplier });
                }
            }
            if (secondSupplier.NotEmpty())
            {
                if (supplierList.Any(a => a.SupplierCode == secondSupplier || a.Descriptions == secondSupplier))
                {
                    var supplierInfo = supplierList.First(a => a.SupplierCode == secondSupplier || a.Descriptions == secondSupplier);
                    secondSupplierCode = supplierInfo.SupplierCode;
                }
                else
                {
                    secondSupplierCode = secondSupplier;
                    this.AddSupplier(new Models.SupplierMod.AddRequest() { SupplierCode = secondSupplier, Descriptions = secondSupplier });
                }
            }
        }

        //供应商描述查询
        public master_supplier GetSupplierByName(string name)
        {
            // Exact, parameterised match on description among active suppliers, through MesDB with
            // the level-4 database named explicitly.
            return MesDB.Query<master_supplier>("select * from mes_level4_iface.dbo.master_supplier where active_flag = 1 and descriptions = @desc", new { desc = name }).First();
        }

        //供应商编码查询
        public master_supplier GetSupplierByCode(string code)
        {
            // Exact, parameterised match on supplier code among active suppliers.
            return MesDB.Query<master_supplier>("select * from mes_level4_iface.dbo.master_supplier where active_flag = 1 and supplier_code = @code", new { code = code }).First();
        }


        #endregion

        #region [标准产品接口]
        /// <summary>
        /// Maps the config_products columns to Product, formatting dates with Lucid. It then loads
        /// the attributes: one row per active source group of type prd, joined with this product's
        /// values from config_products_data.
        /// </summary>
        private Product ConvertToProduct(config_products @record)
        {
            if (@record == null) { return null; }
            Product p = new Product()
            {
                ProductCode = @record.product_code,
                FamilyCode = @record.family_code,
                ProcessGroupId = @record.process_group_id,
                CrysTypeId = @record.crys_type_id,
                CrysTypeDesc = @record.crys_type_desc,
                CrysTypeValue = @record.crys_type_value,
                BusbarTypeId = @record.busbar_type_id,
                BusbarTypeDesc = @record.busbar_type_desc,
                BusbarTypeValue = @record.busbar_type_value,
                CellQty = @record.cell_qty,
                CellQtyDesc = @record.cell_qty_desc,
                CellQtyValue = @record.cell_qty_value,
                CellColorId = @record.cell_color_id,
                CellColorDesc = @record.cell_color_desc,
                CellColorValue = @record.cell_color_value,
                ModSpecId = @record.mod_spec_id,
                ModSpecDesc = @record.mod_spec_desc,
                ModSpecValue = @record.mod_spec_value,
                ModWeight = @record.mod_weight,
                FgCode = @record.fg_code,
                CreateDate = @record.create_date.Lucid(true, true, true, true),
                LastUpdate = @record.last_update.Lucid(true, true, true, true),
                LastUpdateuser = @record.last_update_user,
                ProcessType = @record.process_type,
                ProcessTypedesc = @record.process_type_desc,
                ProcessTypeValue = @record.process_type_value,
                FeatureCode = @record.feature_code,
                FeatureCodeDesc = @record.feature_code_desc,
                FeatureCodeValue = @record.feature_code_value,
                SerialCodeRule = @record.SerialCodeRule,
                PalletCodeRule = @record.PalletCodeRule,
            };
            // The product code sits in the join condition, not in the WHERE, so groups without a
            // stored value still appear, with empty value columns.
            string sqlQuery = @"SELECT a.source_group_desc as AttributeDesc,b.* FROM  mes_main.dbo.df_source_group a
                        left join mes_main.dbo.config_products_data b on b.AttributeId = a.source_group_name and b.ProductCode = '"+p.ProductCode+@"'
                        where a.active_flag = 1  and a.source_group_type = 'prd'";
            var attributes = this.MesDB.Query<ProductsAttrData>(sqlQuery).ToList();
            p.Attrs = attributes;
            return p;
        }

        //查询标准产品列表
        public Models.ProductMod.ListResponse ListProduct(Models.ProductMod.ListRequest request)
        {
            // Filters config_products by a substring of the product code only; each row is
            // expanded with its attributes by ConvertToProduct.
            MesMain.AntiInject(request.search, "搜索内容");
            string sql = "select * from config_products";
            if (request.search.NotEmpty())
            {
                sql += " where product_code like '%" + request.search + "%'";
            }
            var query = MesDB.Query<config_products>(sql);
            return new Models.ProductMod.ListResponse()
            {
                list = query.Select((record) => this.ConvertToProduct(record)).ToArray()
            };
        }

        //查询标准产品
        public Models.ProductMod.GetResponse GetProduct(Models.ProductMod.GetRequest request)
        {
            // Parameterised lookup by product code; a missing product throws.
            if (request.productCode.IsEmpty()) { throw new Exception("没有指定产品编码。"); }
            config_products record = MesDB.Query<config_products>("select * from config_products where product_code = @productCode", new { productCode = request.productCode }).First();
            if (record == null) { throw new Exception("产品【" + request.productCode + "】不存在。"); }
            return new Models.ProductMod.GetResponse() { info = this.ConvertToProduct(record) };
        }

        //新增标准产品
        public Models.ProductMod.AddResponse AddProduct(Models.ProductMod.AddRequest request)
        {
            // Creates a standard product in config_products, an authorization row in
            // New_ProductAuthorizedState that is not yet authorized, a log row marked as an ERP
            // sync, and a MODULE row in master_part. The texts for crystal type, busbar, cell
            // quantity, module spec, process type and feature code are copied from df_source by
            // id, and fall back to empty strings when an id is unknown.
            if (request.ProductCode.IsEmpty()) { throw new ArgumentException("产品编码不能为空"); }
            MesMain.AntiInject(request.ProductCode, "产品编码");
            MesMain.AntiInject(request.FamilyCode, "标签形式");
            MesMain.AntiInject(request.ModWeight, "组件重量");
            MesMain.AntiInject(request.FgCode, "FgCode");
            MesMain.AntiInject(request.SerialCodeRule, "组件条码生码规则");
            MesMain.AntiInject(request.PalletCodeRule, "包装条码生码规则");
            MesMain.AntiInject(request.LastUpdateuser, "更新人");
            MesMain.AntiInject(request.Descriptions, "产品描述");
            if (MesDB.Cell("select count(*) from config_products where product_code = '" + request.ProductCode + "'", false).Int32() > 0)
            {
                throw new ArgumentException("产品【" + request.ProductCode + "】已存在。");
            } //产品编号是否已存在。
            //检查mes物料是否已存在，用于旧数据同步
            int existLevel4 = this.Level4.Cell("select count(*) from [mes_level4_iface].[dbo].[master_part] where part_type='MODULE' and bom_part_nbr = '" + request.ProductCode + "'", false).Int32();

            // The updating user is optional, but when given it must exist in mes_auth.dbo.df_user.
            if (request.LastUpdateuser.NotEmpty() && MesDB.Cell("select count(*) from mes_auth.dbo.df_user where username = '" + request.LastUpdateuser + "'", false).Int32() < 1) { throw new ArgumentException("用户名【" + request.LastUpdateuser + "】不存在。"); } //上次编辑的MES用户。
            var crSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.CrysTypeId }).First();
            var bSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.BusbarTypeId }).First();
            var cSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.CellQty }).First();
            var msSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.ModSpecId }).First();
            var processSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.ProcessType }).First();
            var featureSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.FeatureCode }).First();

            // cell_qty is the source_value of the entry chosen by CellQty, converted to int and
            // cast to byte; for example "144" stores 144, and an unknown id stores 0. The log row
            // receives the same value.
            config_products info = new config_products()
            {
                product_code = request.ProductCode,
                family_code = request.FamilyCode,
                crys_type_id = request.CrysTypeId,
                crys_type_desc = crSource?.source_desc ?? "",
                crys_type_value = crSource?.source_value ?? "",
                busbar_type_id = request.BusbarTypeId,
                busbar_type_desc = bSource?.source_desc ?? "",
                busbar_type_value = bSource?.source_value ?? "",
                cell_qty = (byte)(cSource == null ? 0 : cSource.source_value.Int32()),
                cell_qty_desc = cSource?.source_desc ?? "",
                cell_qty_value = cSource?.source_value ?? "",
                mod_spec_id = request.ModSpecId,
                mod_spec_desc = msSource?.source_desc ?? "",
                mod_spec_value = msSource?.source_value ?? "",
                mod_weight = request.ModWeight,
                fg_code = request.FgCode,
                create_date = DateTime.Now,
                last_update = DateTime.Now,
                last_update_user = request.LastUpdateuser,
                process_type = request.ProcessType,
                process_type_desc = processSource?.source_desc ?? "",
                process_type_value = processSource?.source_value ?? "",
                feature_code = request.FeatureCode,
                feature_code_desc = featureSource?.source_desc ?? "",
                feature_code_value = featureSource?.source_value ?? "",
                SerialCodeRule = request.SerialCodeRule,
                PalletCodeRule = request.PalletCodeRule,
            };


            // The authorization row starts with Authorized_state false, and family_desc is filled
            // with the family code itself.
            var newprd = new New_ProductAuthorizedState()
            {
                product_code = request.ProductCode,
                family_code = request.FamilyCode,
                Authorized_state = false,
                CreatData = DateTime.Now,
                product_desc = request.Descriptions,//产品描述
                family_desc = request.FamilyCode,//标签描述
            }; 
            // The log row keeps the ids only, with process group and cell colour set to 0.
            var prdlog = new config_products_log()
            {
                product_code = request.ProductCode,
                family_code = request.FamilyCode,
                process_group_id = 0,
                crys_type_id = request.CrysTypeId,
                busbar_type_id = request.BusbarTypeId,
                cell_qty = (byte)(cSource == null ? 0 : cSource.source_value.Int32()),
                cell_color_id = 0,
                mod_spec_id = request.ModSpecId,
                mod_weight = request.ModWeight,
                fg_code = request.FgCode,
                create_date = DateTime.Now,
                last_update = DateTime.Now,
                last_update_user = request.LastUpdateuser,
                process_type = request.ProcessType,
                feature_code = request.FeatureCode,
                PerformActions = "ERP同步",
            };

            // 开启事务。
            SourceUtility.InTransaction(MesDB, () =>
            {
                // The three MesDB inserts and the master_part write run in one InTransaction call;
                // the master_part write goes through Level4.
                string sql = ((IDbOrm)MesDB).Insert(info);
                if (sql.NotEmpty()) { throw new SqlException("无法新增产品信息。" + sql, null); }
                string sqlPrdAdd = ((IDbOrm)MesDB).Insert(newprd);
                if (sqlPrdAdd.NotEmpty()) { throw new SqlException("新增产品信息失败。" + sqlPrdAdd, null); }
                string sqlPrdLogAdd = ((IDbOrm)MesDB).Insert(prdlog);
                if (sqlPrdLogAdd.NotEmpty()) { throw new SqlException("新增产品日志信息失败。" + sqlPrdLogAdd, null); }
                //更新mes物料数据
                if (existLevel4 > 0)
                {
                    string sqlMat = @"update master_part set active_flag = 1, descriptions = @matDesc where part_type = 'MODULE' and bom_part_nbr = '" + info.product_code + "' ";
                    // The description goes in as the @matDesc parameter, and the same statement
                    // sets active_flag back to 1.
                    IExecute execMat = SourceUtility.Execute(Level4, sqlMat, new { matDesc = request.Descriptions });
                    if (!execMat.Success)
                    {
                        throw new SqlException("无法更新物料信息。" + execMat.Message, null);
                    }
                }
                else
                {
                    string sqlMatAdd = @"INSERT INTO [mes_level4_iface].[dbo].[master_part] ([bom_part_nbr], [part_type], [descriptions], [active_flag], [CreateTime], [bom_part_nb], [LotValidDate])
                                                                                            VALUES (N'" + info.product_code + "', N'MODULE', N'" + request.Descriptions + "', 1, '" + DateTime.Now.Lucid(true, true, true, true) + "', NULL, NULL)";
                    IExecute execMatAdd = this.Level4.Execute(sqlMatAdd);
                    if (!execMatAdd.Success) { throw new SqlException(execMatAdd.Message, null); }
                }
            });

            // Built from the in-memory row, with its attributes read again by ConvertToProduct.
            return new Models.ProductMod.AddResponse() { info = this.ConvertToProduct(info) };
        }

        //编辑标准产品
        public Models.ProductMod.AddResponse UpdateProduct(Models.ProductMod.AddRequest request)
        {
            // Rewrites every config_products column except the code and the creation date, using
            // the request and the df_source lookups. It also syncs the description and family in
            // New_ProductAuthorizedState and updates or creates the MODULE row in master_part. All
            // of this runs in one InTransaction call, and the product is then read back for the
            // response.
            if (request.ProductCode.IsEmpty()) { throw new ArgumentException("产品编码不能为空"); }
            MesMain.AntiInject(request.ProductCode, "产品编码");
            MesMain.AntiInject(request.FamilyCode, "标签形式");
            MesMain.AntiInject(request.ModWeight, "组件重量");
            MesMain.AntiInject(request.FgCode, "FgCode");
            MesMain.AntiInject(request.SerialCodeRule, "组件条码生码规则");
            MesMain.AntiInject(request.PalletCodeRule, "包装条码生码规则");
            MesMain.AntiInject(request.LastUpdateuser, "更新人");
            MesMain.AntiInject(request.Descriptions, "产品描述");

            config_products info = MesDB.Query<config_products>("select * from config_products where product_code = @code", new { code = request.ProductCode }).First();
            if (info.IsNull()) { throw new ArgumentException("找不到该产品"); }
            bool hasmp = false;
            //检查mes物料是否已存在，用于旧数据同步
            if (this.Level4.Cell("select count(*) from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and part_type='MODULE' and bom_part_nbr = '" + request.ProductCode + "'", false).Int32() > 0) { hasmp = true; }

            if (request.LastUpdateuser.NotEmpty() && MesDB.Cell("select count(*) from mes_auth.dbo.df_user where username = '" + request.LastUpdateuser + "'", false).Int32() < 1) { throw new ArgumentException("用户名【" + request.LastUpdateuser + "】不存在。"); } //上次编辑的MES用户。

            var crSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.CrysTypeId }).First();
            var bSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.BusbarTypeId }).First();
            var cSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.CellQty }).First();
            var msSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.ModSpecId }).First();
            var processSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.ProcessType }).First();
            var featureSource = MesDB.Query<df_source>("select * from df_source where source_id = @id", new { id = request.FeatureCode }).First();

            // Numeric ids are written without quotes and texts as N'' literals; last_update takes
            // the current time in Lucid format.
            string updatesql = string.Format(@"UPDATE [dbo].[config_products] 
                            SET [family_code] = N'{0}',
                            [crys_type_id] = {1},
                            [crys_type_desc] = N'{2}',
                            [crys_type_value] = N'{3}',
                            [busbar_type_id] = {4},
                            [busbar_type_desc] = N'{5}',
                            [busbar_type_value] = N'{6}',
                            [cell_qty] = {7},
                            [cell_qty_desc] = N'{8}',
                            [cell_qty_value] = N'{9}',
                            [mod_spec_id] = {10},
                            [mod_spec_desc] = N'{11}',
                            [mod_spec_value] = N'{12}',
                            [mod_weight] = N'{13}',
                            [fg_code] = N'{14}',
                            [last_update] = '{15}',
                            [last_update_user] = N'{16}',
                            [process_type] = {17},
                            [process_type_desc] = N'{18}',
                            [process_type_value] = N'{19}',
                            [feature_code] = {20},
                            [feature_code_desc] = N'{21}',
                            [feature_code_value] = N'{22}',
                            [SerialCodeRule] = N'{23}',
                            [PalletCodeRule] = N'{24}' 
                            WHERE [product_code] = N'{25}'",
                                request.FamilyCode,
                                request.CrysTypeId,
                                crSource?.source_desc ?? "",
                                crSource?.source_value ?? "",
                                request.BusbarTypeId,
                                bSource?.source_desc ?? "",
                                bSource?.source_value ?? "",
                                (byte)(cSource == null ? 0 : cSource.source_value.Int32()),
                                cSource?.source_desc ?? "",
                                cSource?.source_value ?? "",
                                request.ModSpecId,
                                msSource?.source_desc ?? "",
                                msSource?.source_value ?? "",
                                request.ModWeight,
                                request.FgCode,
                                DateTime.Now.Lucid(true, true, true, true),
                                request.LastUpdateuser,
                                request.ProcessType,
                                processSource?.source_desc ?? "",
                                processSource?.source_value ?? "",
                                request.FeatureCode,
                                featureSource?.source_desc ?? "",
                                featureSource?.source_value ?? "",
                                request.SerialCodeRule,
                                request.PalletCodeRule,
                                request.ProductCode
                                    );

            string updatesql2 = @"UPDATE [dbo].[New_ProductAuthorizedState] 
                                set [family_code] = '" + request.FamilyCode + @"',
                                [product_desc] = '" + request.Descriptions + @"',
                                [family_desc] = '" + request.FamilyCode + @"' 
                                WHERE [product_code] = '" + request.ProductCode + @"'";

            SourceUtility.InTransaction(MesDB, () =>
            {
                IExecute execute = MesDB.Execute(updatesql);
                if (!execute.Success)
                {
                    throw new SqlException("无法更新产品信息。" + execute.Message, null);
                }
                IExecute execute2 = MesDB.Execute(updatesql2);//同步更改特殊客户需求的参数值，例如描述。
                if (!execute2.Success)
                {
                    throw new SqlException("更新产品信息失败。" + execute2.Message, null);
                }

                //更新mes物料数据
                if (hasmp)
                {
                    string sqlMat = @"UPDATE [mes_level4_iface].[dbo].[master_part] 
                                        SET [descriptions] = N'" + request.Descriptions + @"'
                                        WHERE active_flag = 1 and [bom_part_nbr] = N'" + info.product_code + "' and part_type='MODULE'";
                    IExecute execMat = this.Level4.Execute(sqlMat);
                    if (!execMat.Success)
                    {
                        throw new SqlException("无法更新物料信息。" + execMat.Message, null);
                    }
                }
                else
                {
                    string sqlMatAdd = @"INSERT INTO [mes_level4_iface].[dbo].[master_part] ([bom_part_nbr], [part_type], [descriptions], [active_flag], [CreateTime], [bom_part_nb], [LotValidDate])
                                                                                    VALUES (N'" + info.product_code + "', N'MODULE', N'" + request.Descriptions + "', 1, '" + DateTime.Now.Lucid(true, true, true, true) + "', NULL, NULL)";
                    IExecute execMatAdd = this.Level4.Execute(sqlMatAdd);
                    if (!execMatAdd.Success) { throw new SqlException("无法新增物料信息。" + execMatAdd.Message, null); }
                }
            });

            config_products product = MesDB.Query<config_products>("select * from config_products where product_code = @code", new { code = request.ProductCode }).First();
            return new Models.ProductMod.AddResponse() { info = this.ConvertToProduct(product) };
        }

        //删除标准产品
        public Models.ProductMod.DeleteResponse DeleteProduct(Models.ProductMod.DeleteRequest request)
        {
            // Removes a product's rows from config_products, New_ProductAuthorizedState and
            // config_products_data, and deactivates its active MODULE row in master_part. Only a
            // delete of config_products that removes no row is treated as failure.
            if (request.ProductCode.IsEmpty()) { throw new ArgumentException("没有指定产品编码。"); }
            MesMain.AntiInject(request.ProductCode, "产品编码");
            config_products record = MesDB.Query<config_products>("select * from config_products where product_code = @code", new { code = request.ProductCode }).First();
            if (record.IsNull()) { throw new ArgumentException("找不到该产品"); }
            // Read before the transaction; a null result skips the master_part deactivation.
            master_part material = this.Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and part_type='MODULE' and bom_part_nbr = '" + request.ProductCode + "'", new { code = request.ProductCode }).First();
            // 开启事务。
            SourceUtility.InTransaction(MesDB, () =>
            {
                string sqlProduct = "delete config_products where product_code = '" + request.ProductCode + "'";
                IExecute executeProduct = MesDB.Execute(sqlProduct);
                if (!executeProduct.Success) { throw new SqlException(executeProduct, null); }
                if (executeProduct.Rows < 1) { throw new SqlException("未删除任何产品，请检查产品的最新状态。", null); }

                string sqlProductAuthorized = "delete New_ProductAuthorizedState where product_code = '" + request.ProductCode + "'";
                IExecute executeProductAustChange = MesDB.Execute(sqlProductAuthorized);
                if (!executeProductAustChange.Success) { throw new SqlException(executeProductAustChange, null); }

                string sqlAttr = "delete config_products_data where ProductCode = '" + request.ProductCode + "'";
                IExecute executeAttr = MesDB.Execute(sqlAttr);
                if (!executeAttr.Success) { throw new SqlException(executeAttr, null); }
                //mes物料数据
                if (material != null)
                {
                    // Soft delete: setting active_flag to 0 keeps the MODULE row, so AddProduct
                    // can reactivate it later.
                    string sqlMat = @"UPDATE master_part SET [active_flag] = 0 WHERE part_type='MODULE' and bom_part_nbr = '" + request.ProductCode + "'";
                    IExecute execMat = this.Level4.Execute(sqlMat);
                    if (!execMat.Success)
                    {
                        throw new SqlException("无法更新物料信息。" + execMat.Message, null);
                    }
                }
            });
            return new Models.ProductMod.DeleteResponse();
        }
        #endregion

        #region [标准Bom接口]
        /// <summary>
        /// Turns a BOMID master_part row into a ConfigBom and loads its entries from config_bom_id,
        /// where bom_id equals the part number.
        /// </summary>
        private ConfigBom ConvertToConfigBom(master_part @record)
        {
            if (@record == null) { return null; }
            ConfigBom result = new ConfigBom()
            {
                BomId = @record.bom_part_nbr,
                Descriptions = @record.descriptions,
                CreateTime = @record.CreateTime?.Lucid(true, true, true, true),
            };
            string sqlQuery = @"SELECT 
                                                    bom_id as BomId,
                                                    bom_part_nbr as BomPartNbr,
                                                    is_primary as IsPrimary,
                                                    primary_part as PrimaryPart,
                                                    serial_requirement as SerialRequirement,
                                                    uom as Uom,
                                                    part_type as PartType,
                                                    part_type_desc as PartTypeDesc,
                                                    lost_ratio as LostRatio
                                                    FROM config_bom_id 
                                                    where bom_id = '" + result.BomId + "'";
            List<ConfigBomPart> entrys = this.MesDB.Query<ConfigBomPart>(sqlQuery).ToList();
            result.entrys = entrys;
            return result;
        }

        //查询标准Bom列表
        public Models.ConfigBomMod.ListResponse ListConfigBom(Models.ConfigBomMod.ListRequest request)
        {
            // Lists master_part rows of type BOMID, optionally by a substring of number or
            // description, with no active_flag filter; each row loads its entries.
            MesMain.AntiInject(request.search, "搜索内容");
            string sql = "select * from [mes_level4_iface].[dbo].[master_part] where part_type = 'BOMID'";
            if (request.search.NotEmpty())
            {
                sql += " and (bom_part_nbr like '%" + request.search + "%' or descriptions like '%" + request.search + "%') ";
            }
            var records = this.Level4.Query<master_part>(sql);
            return new Models.ConfigBomMod.ListResponse()
            {
                list = records.Select((record) => ConvertToConfigBom(record)).ToArray()
            };
        }

        //查询标准Bom
        public Models.ConfigBomMod.GetResponse GetConfigBom(Models.ConfigBomMod.GetRequest request)
        {
            // Parameterised lookup of an active master_part row by number; the part type is not
            // checked here.
            if (request.BomId.IsEmpty()) { throw new Exception("没有指定标准BomId。"); }
            master_part record = this.Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and bom_part_nbr = @BomId", new { BomId = request.BomId }).First();
            if (record == null) { throw new Exception("标准Bom【" + request.BomId + "】不存在。"); }
            return new Models.ConfigBomMod.GetResponse() { info = this.ConvertToConfigBom(record) };
        }

        /// <summary>
        /// 查询物料绑定的最新单耗消耗
        /// </summary>
        /// <param name="workorder"></param>
        /// <param name="matCode"></param>
        /// <returns></returns>
        public double QueryMaterialSerialRequirement(string workorder, string matCode)
        {
            // Reads the standard BOM usage of a material for the product of a work order. The left
            // join is filtered on a config_bom column, so without a BOM line no row comes back,
            // and ISNULL turns a null requirement into 0. Example: for a work order of product P
            // whose config_bom lists the material at 144, the result is 144.
            string sql = @"SELECT ISNULL(bom.serial_requirement, 0) as mat_require
from mes_main.dbo.New_WorkOrder_info wo
left join mes_main.dbo.config_bom bom on wo.product_code = bom.product_code 
where bom.bom_part_nbr = '" + matCode + "' and wo.workorder = '" + workorder + "'";
            return this.MesDB.Cell(sql, false).Double();
        }
        #endregion

        #region [工单接口]
        /// <summary>
        /// Maps a work order row to the response model and fetches the area, work order type and
        /// order type descriptions with three extra queries per call.
        /// </summary>
        private Workorder ToWorkorder(New_WorkOrder_info @record)
        {
            if (@record == null) { return null; }
            return new Workorder()
            {
                Code = @record.workorder,
                AreaCode = @record.area_code,
                TypeCode = @record.workorder_type,
                OrderCode = @record.sale_order,
                OrderTypeCode = @record.Order_Type,
                Customer = @record.customer,
                OEMCustomer = @record.OEMcustomer,
                ProductCode = @record.product_code,
                ProductGrade = @record.GoodProductGrade,
                PlanNum = @record.plan_qty,
                WarnNum = @record.warnning_qty,
                TargetNum = @record.target_qty,
                BeginTime = @record.plan_date.Sql(),
                EndTime = @record.finish_time.Sql(),
                CreateTime = @record.create_date,
                AreaDesc = MesDB.Cell("select descriptions from df_areas where area_code = '" + @record.area_code + "'", true),
                TypeDesc = MesDB.Cell("select descriptions from df_wo_type where workorder_type = '" + @record.workorder_type + "'", true),
                OrderTypeDesc = MesDB.Cell("select descriptions from df_order_type where order_type = '" + @record.Order_Type + "'", true),
            };
        }

        //增加工单
        public Models.AddWorkorder.Response AddWorkorder(Models.AddWorkorder.Request request)
        {
            // Creates a work order in three stages. First come validation and lookups. Next,
            // config_bom_mfg rows are built from request.bom. Last, one transaction inserts the
            // work order and its BOM rows and keeps the product-level config_bom in step.
            // Afterwards the progress row is written through Poly, and the stored work order is
            // read back for the response.
            if (request.Code.IsEmpty()) { throw new ArgumentException("没有指定工单号。"); }
            if (request.AreaCode.IsEmpty()) { throw new ArgumentException("没有指定车间。"); }
            if (request.ProductCode.IsEmpty()) { throw new ArgumentException("没有指定产品。"); }
            // All three quantities must be strictly positive here, whereas EditWorkorder also
            // accepts 0.
            if (request.PlanNum <= 0) { throw new ArgumentOutOfRangeException("计划数量无效。"); }
            if (request.WarnNum <= 0) { throw new ArgumentOutOfRangeException("预警数量无效。"); }
            if (request.TargetNum <= 0) { throw new ArgumentOutOfRangeException("工单交付数量无效。"); }
            Class<DateTime> begin = ClockUtility.Parse(request.BeginTime);
            if (begin == null) { throw new ArgumentException("起始时间无效。"); }
            Class<DateTime> end = ClockUtility.Parse(request.EndTime);
            if (end == null) { throw new ArgumentException("结束时间无效。"); }
            // End must be strictly after begin, so equal times are rejected as well.
            if (end.Value <= begin.Value) { throw new ArgumentException("结束时间早于起始时间。"); }
            AntiInject(request.AreaCode, "车间代码");
            AntiInject(request.BeginTime, "开始时间");
            AntiInject(request.EndTime, "结束时间");
            AntiInject(request.Code, "工单号");
            AntiInject(request.Customer, "客户");
            AntiInject(request.OEMCustomer, "OEM客户");
            AntiInject(request.OrderCode, "订单编号");
            AntiInject(request.OrderTypeCode, "订单类型");
            AntiInject(request.ProductCode, "产品编码");
            AntiInject(request.ProductGrade, "良品等级");
            AntiInject(request.Profile, "厂区代码");  //从财务ERP系统传入工单来源
            AntiInject(request.TypeCode, "工单类型");
            if (MesDB.Cell("select count(*) from new_workorder_info where workorder = '" + request.Code + "'", true).Int32() > 0) { throw new ArgumentException("工单【" + request.Code + "】已存在。"); } //单号是否已存在。
            if (MesDB.Cell("select count(*) from New_ProductAuthorizedState where product_code = '" + request.ProductCode + "'", true).Int32() < 1) { throw new ArgumentException("产品【" + request.ProductCode + "】不存在。"); } //查询产品授权表中的数据是否存在。
            // The request's AreaCode is an ERP code; the matching active df_areas row supplies the
            // MES area_code that gets stored.
            var areas = MesDB.Query<df_areas>("select * from df_areas where  erp_code = '" + request.AreaCode + "' and active_flag = 1 ").ToArray().FirstOrDefault(); //查询车间是否存在。
            if (areas.IsNull()) { throw new ArgumentException("车间【" + request.AreaCode + "】不存在。"); }
            if (request.OrderCode.NotEmpty() && MesDB.Cell("select count(*) from orderdata where saleorder = '" + request.OrderCode + "'", true).Int32() < 1) { throw new ArgumentException("订单【" + request.OrderCode + "】不存在。"); } //查询订单是否存在。
            if (request.OrderTypeCode.NotEmpty() && MesDB.Cell("select count(*) from df_order_type where order_type = '" + request.OrderTypeCode + "'", true).Int32() < 1) { throw new ArgumentException("订单类型【" + request.OrderTypeCode + "】不存在。"); } //查询订单类型是否存在。
            DateTime dateTimeNow = DateTime.Now;
            New_WorkOrder_info info = new New_WorkOrder_info();
            info.workorder = request.Code;
            info.sale_order = request.OrderCode;
            info.product_code = request.ProductCode;
            info.area_code = areas.area_code;
            info.workorder_type = request.TypeCode;
            info.plan_qty = request.PlanNum;
            info.target_qty = request.TargetNum;
            info.warnning_qty = request.WarnNum;
            info.FinalOperatingTime = dateTimeNow;
            info.create_date = dateTimeNow.Sql();
            info.plan_date = begin.Value;
            info.finish_time = end.Value;
            info.customer = request.Customer;
            info.OEMcustomer = request.OEMCustomer;
            info.GoodProductGrade = request.ProductGrade;
            info.Order_Type = request.OrderTypeCode;

            #region 增加Bom表

            // The active part types and all station bindings are loaded once and searched in
            // memory for every BOM entry.
            var partTypes = Level4.Query<df_part_type>("select * from df_part_type where active_flag = 1").ToArray();
            var bindStations = Level4.Query<MaterialBindStation>("select * from MaterialBindStation").ToArray();
            List<config_bom_mfg> bom = new List<config_bom_mfg>();
            if (request.bom.NotEmpty() && request.bom.Count > 0)
            {
                string bomId = string.Empty;
                foreach (var entry in request.bom)
                {
                    AntiInject(entry);
                    // An entry whose material is not active in master_part, or whose type is not
                    // an active part type, is skipped without error.
                    var mat = Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and bom_part_nbr = @materialCode", new { materialCode = entry.MaterialCode }).First();
                    if (mat.IsNull()) { continue; }
                    var type = partTypes.Find((x) => x.part_type == mat.part_type);
                    if (type.IsNull()) { continue; }
                    // The first binding for the part type provides the process code; with no
                    // binding, process_code stays null.
                    string process = bindStations.Find((x) => (x.PartTypeCode == type.part_type))?.ProcessCode;//匹配绑定工站
                    // A missing or zero SerialRequirement rejects the whole request, not only the
                    // entry.
                    if (entry.SerialRequirement.IsNull() || entry.SerialRequirement == 0)
                    {
                        throw new ArgumentException("物料" + entry.MaterialCode + "单耗不能为0");
                    }
                    //判断是否配置了供应商
                    if (entry.SupplierCode.NotEmpty() && entry.SupplierCode.NotNull())
                    {
                        // A supplier on a BOM line must be active and must be allowed for the
                        // material's category, which is derived from its part type.
                        var matSupplier = Level4.Query<master_supplier>("select * from [mes_level4_iface].[dbo].[master_supplier] where active_flag = 1 and supplier_code = @supplierCode", new { supplierCode = entry.SupplierCode }).First();
                        if (matSupplier.IsNull())
                        {
                            throw new ArgumentException("供应商" + entry.MaterialCode + "不存在，请在MES供应商中进行维护");
                        }
                        int flag = 1;
                        string part_type = type?.part_type;
                        // Part types are folded by substring before the switch, so EVA_2 becomes
                        // EVA. The checks run in order, so a type containing both EVA and GLASS
                        // ends up as GLASS.
                        if (part_type.Contains("EVA")) { part_type = "EVA"; }
                        if (part_type.Contains("HUILIU")) { part_type = "HUILIU"; }
                        if (part_type.Contains("FRAME")) { part_type = "FRAME"; }
                        if (part_type.Contains("GLASS")) { part_type = "GLASS"; }
                        // POE shares the EVA flag, and AGLUE and BGLUE share the AB glue flag.
                        // Matching is case-sensitive, and a type not listed passes with flag 1.
                        switch (part_type)
                        {
                            case "CELL":
                                flag = matSupplier.v_flag_cell;
                                break;
                            case "Solder":
                                flag = matSupplier.v_flag_solder;
                                break;
                            case "HULIAN":
                                flag = matSupplier.v_flag_hulian;
                                break;
                            case "HUILIU":
                                flag = matSupplier.v_flag_huiliu;
                                break;
                            case "EVA":
                                flag = matSupplier.v_flag_eva;
                                break;
                            case "POE":
                                flag = matSupplier.v_flag_eva;
                                break;
                            case "GLASS":
                                flag = matSupplier.v_flag_glass;
                                break;
                            case "BKSHEET":
                                flag = matSupplier.v_flag_bks;
                                break;
                            case "AGLUE":
                                flag = matSupplier.v_flag_abglue;
                                break;
                            case "BGLUE":
                                flag = matSupplier.v_flag_abglue;
                                break;
                            case "GLUE":
                                flag = matSupplier.v_flag_glue;
                                break;
                            case "FRAME":
                                flag = matSupplier.v_flag_frame;
                                break;
                            default:
                                flag = 1;
                                break;
                        }
                        if (flag == 0)
                        {
                            throw new ArgumentException("供应商" + entry.MaterialCode + "不是物料分类" + type.descriptions + "的供应商，请在MES供应商中进行维护");
                        }
                    }
                    // product_code falls back to the work order's product when the entry has none.
                    // A primary entry (IsPrimary 1) names itself as primary_part, while others
                    // keep the PrimaryPart given. bom_id is the empty bomId for every row.
                    config_bom_mfg mfgbom = new config_bom_mfg()
                    {
                        workorder = info.workorder,
                        product_code = entry.ProductCode ?? info.product_code,//bom无产品代码时，用工单产品代码代替。
                        bom_id = bomId,
                        bom_part_nbr = entry.MaterialCode,
                        is_primary = (byte)entry.IsPrimary,
                        primary_part = entry.IsPrimary == 1 ? entry.MaterialCode : entry.PrimaryPart,
                        process_code = process,
                        serial_requirement = Convert.ToDecimal(entry.SerialRequirement),
                        uom = entry.Uom,
                        part_type = type?.part_type,
                        part_type_desc = type?.descriptions,
                        lost_ratio = Convert.ToDecimal(entry.LostRatio),
                        orig_batch_nbr = entry.OrigBatchNbr,
                        supplier_code = entry.SupplierCode
                    };
                    bom.Add(mfgbom);
                }
            }
            #endregion

            // 保存信息到数据库中。
            SourceUtility.InTransaction(MesDB, () =>
            {
                string insertMFG = ((IDbOrm)MesDB).Insert(info);
                if (insertMFG.NotEmpty()) { throw new SqlException(insertMFG, null); }

                if (request.bom.NotEmpty() && request.bom.Count > 0)
                {
                    foreach (var config in bom)
                    {
                        // A row that already exists for the same material, product and work order
                        // is skipped, so a material repeated in the request is stored once with
                        // its first values, and its config_bom line is not touched again.
                        if (this.MesDB.Cell("select count(*) from  config_bom_mfg where bom_part_nbr = '" + config.bom_part_nbr + "' and product_code = '" + config.product_code + "'  and workorder = '" + config.workorder + "'").Int32() > 0) { continue; }
                        string insert = ((IDbOrm)MesDB).Insert(config);
                        if (insert.NotEmpty()) { throw new SqlException(insert, null); }
                        // The product-level config_bom line is overwritten with this work order's
                        // values, or created when absent, so the most recent work order defines
                        // the standard BOM.
                        if (MesDB.Cell("select count(*) from  config_bom where bom_part_nbr = '" + config.bom_part_nbr + "' and product_code = '" + config.product_code + "'  ").Int32() > 0)
                        {
                            string update = string.Format(@"UPDATE config_bom
                                        SET [is_primary] = {0},
                                        [primary_part] = '{1}',
                                        [process_code] = '{2}',
                                        [serial_requirement] = {3},
                                        [uom] = '{4}',
                                        [part_type] = '{5}',
                                        [part_type_desc] = '{6}',
                                        [lost_ratio] = {7}
                                        WHERE product_code= '{8}' AND bom_part_nbr= '{9}'",
                                                            config.is_primary, config.primary_part, config.process_code, config.serial_requirement, config.uom, config.part_type,
                                                            config.part_type_desc, config.lost_ratio, config.product_code, config.bom_part_nbr);

                            IExecute result = this.MesDB.Execute(update);
                            if (!result.Success) { throw new SqlException(result.Message, null); }
                        }
                        else
                        {
                            config_bom con = new config_bom()
                            {
                                product_code = config.product_code,
                                bom_id = config.bom_id,
                                bom_part_nbr = config.bom_part_nbr,
                                is_primary = config.is_primary,
                                primary_part = config.primary_part,
                                process_code = config.process_code,
                                serial_requirement = config.serial_requirement,
                                uom = config.uom,
                                part_type = config.part_type,
                                part_type_desc = config.part_type_desc,
                                lost_ratio = config.lost_ratio
                            };
                            string update = ((IDbOrm)MesDB).Insert(con);
                            if (update.NotEmpty()) { throw new SqlException(update, null); }
                        }
                    }
                }
            });

            // 增加工单进度（注意：无法保证在事务中进行）。
            Biz_WorkOrder progress = new Biz_WorkOrder();
            // Id and EntryId default to empty strings, and Profile records which factory's
            // instance created the work order.
            progress.WoCode = info.workorder;
            progress.Id = request.Id ?? "";
            progress.EntryId = request.EntryId ?? "";
            progress.AreaCode = request.AreaCode;
            progress.ProductCode = request.ProductCode;
            progress.Profile = this.Factory.Profile;
            this.Poly.Insert<Biz_WorkOrder>(progress);

            // 返回记录。
            info = MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = '" + request.Code + "'").FirstOrDefault();
            // Reading back confirms that the insert reached the database; a null row is reported
            // as a save failure.
            if (info == null) { throw new SqlException("保存记录失败。", null); }
            return new Models.AddWorkorder.Response() { Workorder = this.ToWorkorder(info) };
        }

        //修改工单
        public Models.EditWorkorder.Response EditWorkorder(Models.EditWorkorder.Request request)
        {
            // Updates an existing work order. After validation and lookups it rewrites
            // New_WorkOrder_info, logs a snapshot in New_WorkOrder_Log, creates or refreshes the
            // Biz_WorkOrder progress row, and copies the stored values into wo_mfg when that row
            // exists. All of these steps run inside one InTransaction call.
            if (request.Code.IsEmpty()) { throw new ArgumentException("没有指定工单号。"); }  // 单号。
            if (request.AreaCode.IsEmpty()) { throw new ArgumentException("没有指定车间。"); }  // 车间。
            if (request.ProductCode.IsEmpty()) { throw new ArgumentException("没有指定产品。"); } // 产品。
            // Quantities may be 0 here, but the later checks forbid them from dropping below the
            // stored values.
            if (request.PlanNum < 0) { throw new ArgumentOutOfRangeException("计划数量无效。"); } // 计划数量。
            if (request.WarnNum < 0) { throw new ArgumentOutOfRangeException("预警数量无效。"); } // 预警数量。
            if (request.TargetNum < 0) { throw new ArgumentOutOfRangeException("工单交付数量无效。"); } // 工单交付数量。
            Class<DateTime> begin = ClockUtility.Parse(request.BeginTime);
            if (begin == null) { throw new ArgumentException("起始时间无效。"); } // 起始日期。
            Class<DateTime> end = ClockUtility.Parse(request.EndTime);
            if (end == null) { throw new ArgumentException("结束时间无效。"); } // 结束日期。
            if (end.Value <= begin.Value) { throw new ArgumentException("结束时间早于起始时间。"); } // 结束日期。
            // Covers every string property of the request at once, optional ones included.
            AntiInject(request); //检查是否含有嵌入代码。

            var woInfo = MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = '" + request.Code + "'").FirstOrDefault(); //根据单号查询工单信息
            if (woInfo == null) { throw new Exception("工单【" + request.Code + "】不存在。"); } //工单是否存在。
            if (MesDB.Cell("select count(*) from New_ProductAuthorizedState where product_code = '" + request.ProductCode + "'", true).Int32() < 1) { throw new ArgumentException("产品【" + request.ProductCode + "】不存在。"); } //查询产品授权表中的数据是否存在。
            var areas = MesDB.Query<df_areas>("select * from df_areas where  erp_code = '" + request.AreaCode + "' and active_flag = 1 ").ToArray().FirstOrDefault(); //查询车间是否存在。
            if (areas.IsNull()) { throw new ArgumentException("车间【" + request.AreaCode + "】不存在。"); }
            if (request.OrderCode.NotEmpty() && MesDB.Cell("select count(*) from orderdata where saleorder = '" + request.OrderCode + "'", true).Int32() < 1) { throw new ArgumentException("订单【" + request.OrderCode + "】不存在。"); } //查询订单是否存在。
            if (request.OrderTypeCode.NotEmpty() && MesDB.Cell("select count(*) from df_order_type where order_type = '" + request.OrderTypeCode + "'", true).Int32() < 1) { throw new ArgumentException("订单类型【" + request.OrderTypeCode + "】不存在。"); } //查询订单类型是否存在。
            //增加交付时的数量判断，交付数量不能小于已生码数量
            if (request.TargetNum < woInfo.target_qty)
            {
                // Target and plan quantities can only stay the same or grow. A stored target of
                // 500 rejects 480 and accepts 500 or 520; the warning quantity is not compared.
                throw new ArgumentException(string.Format("参数 targetNum 的值【{0}】小于已生码数量，无法修改。", request.TargetNum));
            }
            if (request.PlanNum < woInfo.plan_qty)
            {
                throw new ArgumentException(string.Format("参数 planNum 的值【{0}】小于已生码数量，无法修改。", request.PlanNum));
            }

            // Set on the shared MesDB before the transaction and left set afterwards.
            MesDB.ThrowAdoException = true;
            Apewer.Source.SourceUtility.InTransaction(MesDB, () =>
            {
                // OrderCode, ProductCode, the area and the type fall back to empty strings, and
                // other null texts are also written as empty by string.Format. area_code is the
                // MES code looked up from the ERP code.
                string updateInfo = string.Format(@"
update New_WorkOrder_info
set
    sale_order = '{0}',
    product_code = '{1}',
    area_code = '{2}',
    workorder_type = '{3}',
    plan_qty = {4},
    target_qty = {5},
    warnning_qty = {6},
    plan_date = '{7}',
    finish_time = '{8}',
    customer = '{9}',
    OEMcustomer = '{10}',
    GoodProductGrade = '{11}',
    Order_Type = '{12}'
where
    workorder = '{13}'
"
             , request.OrderCode ?? "", request.ProductCode ?? "", areas.area_code ?? "", request.TypeCode ?? "", request.PlanNum, request.TargetNum, request.WarnNum,
             begin.Value.Sql(), end.Value.Sql(), request.Customer, request.OEMCustomer, request.ProductGrade, request.OrderTypeCode, request.Code
             );

                // 保存信息到数据库中。
                IExecute result = MesDB.Execute(updateInfo, null, false);
                if (!result.Success) { throw new SqlException(result, null); }

                // 重新获取工单。
                woInfo = MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = '" + request.Code + "'").FirstOrDefault();
                if (woInfo == null) { throw new Exception("保存后工单【" + request.Code + "】不存在。"); } //新建工单是否存在。

                // The log row copies the freshly read work order, so it holds the stored values
                // rather than those of the request.
                New_WorkOrder_Log woLog = woInfo.Clone<New_WorkOrder_info, New_WorkOrder_Log>(exactly: true);
                MesDB.Insert(woLog);    //工单插入绑定日志

                //先查进度业务表是否存在，如存在则按需更新，如不存在，则插入业务表数据
                Biz_WorkOrder indent = this.Poly.QueryBizWorkOrder(request.Code, this.Factory.Profile);
                // A missing progress row is created. An existing one changes only when both Id and
                // EntryId are supplied and differ from the stored pair.
                if (indent == null || indent.WoCode.IsEmpty())
                {
                    indent = new Biz_WorkOrder();
                    indent.WoCode = request.Code;
                    indent.Id = request.Id ?? "";
                    indent.EntryId = request.EntryId ?? "";
                    indent.AreaCode = request.AreaCode;
                    indent.ProductCode = request.ProductCode;
                    indent.Profile = this.Factory.Profile;
                    this.Poly.Insert<Biz_WorkOrder>(indent);
                }
                else if (request.Id.NotEmpty() && request.EntryId.NotEmpty())
                {
                    if (request.Id != indent.Id || request.EntryId != indent.EntryId)
                    {
                        indent.Id = request.Id;
                        indent.EntryId = request.EntryId;
                        this.Poly.Update<Biz_WorkOrder>(indent);
                    }
                }
                // 获取工单MFG。
                wo_mfg woMfg = MesDB.Query<wo_mfg>("select * from wo_mfg where workorder = @wo", new { wo = request.Code }).FirstOrDefault();
                // 同步工单mfg。
                if (woMfg != null)
                {
                    string sqlWoMfg = @"
update wo_mfg
set
    area_code           = @area_code,
    product_code        = @product_code,
    workorder_type      = @workorder_type,
    sale_order          = @sale_order,
    OEMcustomer         = @oemcustomer,
    customer            = @customer,
    plan_qty            = @plan_qty,
    target_qty          = @target_qty,
    warnning_qty        = @warnning_qty,
    plan_date           = @plan_date,
    finish_time         = @finish_time,
    good_product_grade  = @good_product_grade,
    Order_Type          = @Order_Type
where 
    workorder = @workorder
";
                    // wo_mfg receives the values read back from New_WorkOrder_info as parameters,
                    // which keeps the two tables equal for these columns.
                    SourceUtility.Execute(MesDB, sqlWoMfg, new
                    {
                        workorder = request.Code,
                        area_code = woInfo.area_code,
                        product_code = woInfo.product_code,
                        workorder_type = woInfo.workorder_type,
                        sale_order = woInfo.sale_order,
                        oemcustomer = woInfo.OEMcustomer,
                        customer = woInfo.customer,
                        plan_qty = woInfo.plan_qty,
                        target_qty = woInfo.target_qty,
                        warnning_qty = woInfo.warnning_qty,
                        plan_date = woInfo.plan_date,
                        finish_time = woInfo.finish_time,
                        good_product_grade = woInfo.GoodProductGrade,
                        Order_Type = woInfo.Order_Type
                    });
                }
            });
            return new Models.EditWorkorder.Response() { Workorder = this.ToWorkorder(woInfo) };
        }

        //工单列表
        public Models.ListWorkorder.Response ListWorkorder(Models.ListWorkorder.Request request)
        {
            // Work order codes come from both New_WorkOrder_info and wo_mfg. UNION already drops
            // duplicates, TextUtility.Distinct is applied again, and the array is sorted ascending
            // before it is returned.
            string totalSql = "select workorder from New_WorkOrder_info union select workorder from wo_mfg";
            string[] codes = TextUtility.Distinct(this.MesDB.Column(totalSql, true));
            codes.Ascend();
            return new Models.ListWorkorder.Response()
            {
                Codes = codes
            };
        }

        //查询工单
        public Models.GetWorkorder.Response GetWorkorder(Models.GetWorkorder.Request request)
        {
            // Exact lookup by code after AntiInject; a missing work order throws.
            if (request.Code.IsEmpty()) { throw new ArgumentException("没有指定工单号。"); } // 单号。
            AntiInject(request.Code, "工单号");
            New_WorkOrder_info record = MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = '" + request.Code + "'").FirstOrDefault();
            if (record == null) { throw new Exception("工单【" + request.Code + "】不存在。"); }
            return new Models.GetWorkorder.Response() { Workorder = this.ToWorkorder(record) };
        }

        //删除工单
        public Models.DeleteWorkorder.Response DeleteWorkorder(Models.DeleteWorkorder.Request request)
        {
            // Allowed only while no assembly_status row exists for the work order. Then
            // New_WorkOrder_info, wo_mfg and the work order's config_bom_mfg rows are deleted in
            // one InTransaction call. The product-level config_bom and the Biz_WorkOrder row are
            // left in place.
            if (request.Code.IsEmpty()) { throw new ArgumentException("没有指定工单号。"); }
            AntiInject(request);
            New_WorkOrder_info woInfo = MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = '" + request.Code + "'").First();
            if (woInfo == null) { throw new Exception("工单【" + request.Code + "】不存在。"); }
            // The number of generated serial numbers appears in the refusal, so 12 assemblies
            // produce a message naming 12.
            int count = MesDB.Cell("select count(*) from assembly_status where workorder = '" + request.Code + "'", true).Int32(); // 是否有组件。
            if (count > 0) { throw new Exception(string.Format("工单【{0}】已生成【{1}】个组件序列号，无法删除。", request.Code, count)); }

            SourceUtility.InTransaction(MesDB, () =>
            {
                // 清除工单。
                IExecute resultWo = MesDB.Execute("delete New_WorkOrder_info where workorder = '" + request.Code + "'");
                if (!resultWo.Success) { throw new SqlException(resultWo, null); }
                IExecute resultMfg = MesDB.Execute("delete wo_mfg where workorder = '" + request.Code + "'");
                if (!resultMfg.Success) { throw new SqlException(resultMfg, null); }
                IExecute resultConfig = MesDB.Execute("delete config_bom_mfg where  product_code = '" + woInfo.product_code + "'  and workorder = '" + woInfo.workorder + "'");
                if (!resultConfig.Success) { throw new SqlException(resultConfig, null); }
            });
            return new Models.DeleteWorkorder.Response();

        }

        //工单状态变更
        public Models.UpdateWorkStatus.Response UpdateWorkStatus(Models.UpdateWorkStatus.Request request)
        {
            // Sets wo_status in an existing wo_mfg row. A request to open a work order that is
            // already open (O), or to close one already closed (C), is refused; any other
            // transition or value is written as given.
            if (request.Code.IsEmpty()) { throw new ArgumentException("没有指定工单号。"); }
            if (request.wo_status.IsEmpty()) { throw new ArgumentException("没有指定工单状态。"); }
            AntiInject(request);
            wo_mfg record = MesDB.Query<wo_mfg>("select * from wo_mfg where workorder = '" + request.Code + "'").FirstOrDefault();
            if (record == null) { throw new Exception("工单【" + request.Code + "】不存在。"); }
            if (record.wo_status == "O" && request.wo_status == "O") { throw new Exception("工单【" + request.Code + "】当前已经为打开状态，不需要进行调整。"); }
            if (record.wo_status == "C" && request.wo_status == "C") { throw new Exception("工单【" + request.Code + "】当前已经为关闭状态，不需要进行调整。"); }
            string sqlUpdate = @"
                update wo_mfg
                set wo_status = '" + request.wo_status + @"'
                where workorder = '" + request.Code + "'";
            IExecute resultUpdate = MesDB.Execute(sqlUpdate);
            if (!resultUpdate.Success) { throw new SqlException(resultUpdate, null); }
            // The response is built from New_WorkOrder_info, read after the status update.
            New_WorkOrder_info info = MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = '" + request.Code + "'").FirstOrDefault();
            if (info == null) { throw new Exception("保存后工单【" + request.Code + "】不存在。"); } //新建工单是否存在
            return new Models.UpdateWorkStatus.Response() { Workorder = this.ToWorkorder(info) };
        }

        /// <summary>
        /// Sets the target, plan and warning quantities on New_WorkOrder_info and, when it exists,
        /// on wo_mfg, and logs the change, all in one InTransaction call. As in EditWorkorder,
        /// target and plan may not drop below their stored values.
        /// </summary>
        public Models.AddWorkorder.Response SetWorkorderNum(Models.SetWorkorderNum.Request request)
        {
            if (request.Code.IsEmpty()) { throw new ArgumentException("未指定工单号。"); }
            if (request.TargetNum < 0) { throw new ArgumentException("参数 targetNum 值无效。"); }
            if (request.PlanNum < 0) { throw new ArgumentException("参数 planNum 值无效。"); }
            if (request.WarnNum < 0) { throw new ArgumentException("参数 warnNum 值无效。"); }
            New_WorkOrder_info info = MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = @wo", new { wo = request.Code }).FirstOrDefault();
            if (info == null) { throw new ArgumentException("工单号【" + request.Code + "】不存在。"); }
            //增加交付时的数量判断，交付数量不能小于已生码数量
            if (request.TargetNum < info.target_qty)
            {
                throw new ArgumentException(string.Format("参数 targetNum 的值【{0}】小于已生码数量，无法修改。", request.TargetNum));
            }
            if (request.PlanNum < info.plan_qty)
            {
                throw new ArgumentException(string.Format("参数 planNum 的值【{0}】小于已生码数量，无法修改。", request.PlanNum));
            }

            //同步修改工单信息表和工单mfg表
            wo_mfg woMfg = MesDB.Query<wo_mfg>("select * from wo_mfg where workorder = @wo", new { wo = request.Code }).FirstOrDefault();

            // The log starts as a copy of the current row and takes the new quantities before it
            // is inserted, so it records the values being applied; a target raised from 500 to 600
            // logs 600.
            New_WorkOrder_Log woLog = info.Clone<New_WorkOrder_info, New_WorkOrder_Log>(exactly: true);    //日志记录
            woLog.target_qty = request.TargetNum;
            woLog.plan_qty = request.PlanNum;
            woLog.warnning_qty = request.WarnNum;

            MesDB.ThrowAdoException = true;
            #region 方式1 同时操作工单表的数量更新
            SourceUtility.InTransaction(MesDB, () =>
            {
                // The three integers are formatted into the statement text, while the work order
                // code goes in as the @wo parameter.
                string sql = string.Format("update New_WorkOrder_info set target_qty = {0}, plan_qty = {1}, warnning_qty = {2} where workorder = @wo",
                    request.TargetNum, request.PlanNum, request.WarnNum);
                string sqlMfg = string.Format("update wo_mfg set target_qty = {0}, plan_qty = {1}, warnning_qty = {2} where workorder = @wo",
                    request.TargetNum, request.PlanNum, request.WarnNum);

                SourceUtility.Execute(MesDB, sql, new { wo = request.Code }, false);
                if (woMfg.NotNull()) { SourceUtility.Execute(MesDB, sqlMfg, new { wo = request.Code }, false); }
                MesDB.Insert(woLog);
            });
            #endregion


            // Read back after the transaction for the response.
            info = MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where workorder = @wo", new { wo = request.Code }).FirstOrDefault();
            return new Models.AddWorkorder.Response() { Workorder = this.ToWorkorder(info) };
        }
        #endregion

        #region [工单Bom接口]
        /// <summary>
        /// Finds an active master_part row through MesDB using the qualified level-4 name; the
        /// batch methods treat null as an unknown material.
        /// </summary>
        public master_part GetMaterialByCode(string matCode)
        {
            return this.MesDB.Query<master_part>("select * from mes_level4_iface.dbo.master_part where active_flag = 1 and bom_part_nbr = @materialCode", new { materialCode = matCode }).First();
        }

        /// <summary>
        /// Copies a config_bom_mfg row to the response model, converting the decimal usage and loss
        /// ratio to double.
        /// </summary>
        private ConfigBomMfg ConvertToBomMfg(config_bom_mfg @record)
        {
            if (@record == null) { return null; }
            return new ConfigBomMfg()
            {
                Workorder = @record.workorder,
                ProductCode = @record.product_code,
                MaterialCode = @record.bom_part_nbr,
                IsPrimary = @record.is_primary,
                PrimaryPart = @record.primary_part,
                ProcessCode = @record.process_code,
                SerialRequirement = Convert.ToDouble(@record.serial_requirement),
                Uom = @record.uom,
                PartType = @record.part_type,
                PartTypeDesc = @record.part_type_desc,
                LostRatio = Convert.ToDouble(@record.lost_ratio),
                OrigBatchNbr = @record.orig_batch_nbr,
                SupplierCode = @record.supplier_code
            };
        }

        /// <summary>
        /// 接口-获取工单BOM by code
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Models.ConfigBomMod.GetMfgResponse getWorkorderBom(Models.ConfigBomMod.GetMfgRequest request)
        {
            // Returns every config_bom_mfg row of the work order, across all of its products.
            AntiInject(request.workorder, "工单号");
            string sql = "select * from  config_bom_mfg where workorder = '" + request.workorder + "'";
            var records = MesDB.Query<config_bom_mfg>(sql).ToList();
            return new Models.ConfigBomMod.GetMfgResponse()
            {
                list = records.Select((record) => ConvertToBomMfg(record)).ToArray()
            };
        }

        /// <summary>
        /// 工单下物料绑定--最新
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Models.ConfigBomMod.AddMfgResponse AddWorkorderBom(Models.ConfigBomMod.AddMfgRequest request)
        {
            // Adds or updates BOM lines of an existing work order. Entries are checked as in
            // AddWorkorder, except that an unknown material throws under the factory marker. The
            // lines are written in one InTransaction call as upserts of config_bom_mfg keyed by
            // work order, product and material, each followed by an upsert of the product-level
            // config_bom.
            if (request.Workorder.IsEmpty()) { throw new ArgumentException("工单号不能为空"); }
            AntiInject(request.Workorder, "工单号");
            if (this.MesDB.Query<New_WorkOrder_info>("select * from New_WorkOrder_info where  workorder = @workorder", new { workorder = request.Workorder }).First().IsNull()) { throw new ArgumentException("找不到该工单信息"); }

            var partTypes = Level4.Query<df_part_type>("select * from df_part_type where active_flag = 1").ToArray();
            var bindStations = Level4.Query<MaterialBindStation>("select * from MaterialBindStation").ToArray();
            List<config_bom_mfg> bom = new List<config_bom_mfg>();//泛型集合容器 用于存储订单BOM
            #region 增加Bom表
            // An empty bom list builds nothing, so the transaction has no work and the call
            // reports success.
            if (request.bom.Count > 0)
            {
                string bomId = string.Empty;
                foreach (var entry in request.bom)
                {
                    AntiInject(entry);
                    var material = Level4.Query<master_part>("select * from [mes_level4_iface].[dbo].[master_part] where active_flag = 1 and bom_part_nbr = @materialCode", new { materialCode = entry.MaterialCode }).First(); //查找物料信息业务模型
                    if (material.IsNull()) 
                    {
                        // Under the matching profile marker an unknown material rejects the
                        // request; otherwise the entry is skipped.
                        if (Factory.Profile.Contains("jalvirio"))
                        {
                            throw new MissingMaterialException(entry.MaterialCode);
                        }
                        continue; 
                    }
                    var type = partTypes.Find((x) => x.part_type == material.part_type);//根据物料信息业务模型查询物料类型信息
                    if (type.IsNull()) { continue; }
                    string process = bindStations.Find((x) => (x.PartTypeCode == type.part_type))?.ProcessCode;//匹配绑定工站
                    if (entry.SerialRequirement.IsNull() || entry.SerialRequirement == 0)
                    {
                        throw new ArgumentException("物料" + entry.MaterialCode + "单耗不能为0");
                    }
                    //判断是否配置了供应商
                    if (entry.SupplierCode.NotEmpty() && entry.SupplierCode.NotNull())
                    {
                        var matSupplier = Level4.Query<master_supplier>("select * from [mes_level4_iface].[dbo].[master_supplier] where active_flag = 1 and supplier_code = @supplierCode", new { supplierCode = entry.SupplierCode }).First();
                        if (matSupplier.IsNull())
                        {
                            throw new ArgumentException("供应商" + entry.MaterialCode + "不存在，请在MES供应商中进行维护");
                        }
                        int flag = 1;
                        string part_type = type?.part_type;
                        if (part_type.Contains("EVA")) { part_type = "EVA"; }
                        if (part_type.Contains("HUILIU")) { part_type = "HUILIU"; }
                        if (part_type.Contains("FRAME")) { part_type = "FRAME"; }
                        if (part_type.Contains("GLASS")) { part_type = "GLASS"; }
                        switch (part_type)
                        {
                            case "CELL":
                                flag = matSupplier.v_flag_cell;
                                break;
                            case "Solder":
                                flag = matSupplier.v_flag_solder;
                                break;
                            case "HULIAN":
                                flag = matSupplier.v_flag_hulian;
                                break;
                            case "HUILIU":
                                flag = matSupplier.v_flag_huiliu;
                                break;
                            case "EVA":
                                flag = matSupplier.v_flag_eva;
                                break;
                            case "POE":
                                flag = matSupplier.v_flag_eva;
                                break;
                            case "GLASS":
                                flag = matSupplier.v_flag_glass;
                                break;
                            case "BKSHEET":
                                flag = matSupplier.v_flag_bks;
                                break;
                            case "AGLUE":
                                flag = matSupplier.v_flag_abglue;
                                break;
                            case "BGLUE":
                                flag = matSupplier.v_flag_abglue;
                                break;
                            case "GLUE":
                                flag = matSupplier.v_flag_glue;
                                break;
                            case "FRAME":
                                flag = matSupplier.v_flag_frame;
                                break;
                            default:
                                flag = 1;
                                break;
                        }
                        if (flag == 0)
                        {
                            throw new ArgumentException("供应商" + entry.MaterialCode + "不是物料分类" + type.descriptions + "的供应商，请在MES供应商中进行维护");
                        }
                    }
                    //涉及旧数据添加工单时丽瀑sfoc反向同步新增数据匹配的是物料类型现为电池片一片，故特殊处理
                    if (request.Profile.Contains("telvofen"))
                    {
                        // For the CELL type under the second profile marker, an incoming usage of
                        // exactly 1 is replaced by an existing usage above 1 for the same work
                        // order and product. A stored 144 with an incoming 1 keeps 144, while an
                        // incoming 72 is stored as 72.
                        if (type?.part_type == "CELL")
                        {
                            var cellbom = this.MesDB.Query<config_bom_mfg>("select * from  config_bom_mfg where serial_requirement > 1 and part_type = '" + type?.part_type + "' and product_code = '" + entry.ProductCode + "'  and workorder = '" + request.Workorder + "'");
                            if (cellbom.Count() > 0 && entry.SerialRequirement == 1)
                            {
                                entry.SerialRequirement = Convert.ToDouble(cellbom.First().serial_requirement);
                            }
                        }
                    }
                    // Unlike AddWorkorder, product_code comes from the entry with no fallback to
                    // the work order's product.
                    config_bom_mfg mfgbom = new config_bom_mfg()
                    {
                        workorder = request.Workorder,
                        product_code = entry.ProductCode,
                        bom_id = bomId,
                        bom_part_nbr = entry.MaterialCode,
                        is_primary = (byte)entry.IsPrimary,
                        primary_part = entry.IsPrimary == 1 ? entry.MaterialCode : entry.PrimaryPart,
                        process_code = process,
                        serial_requirement = Convert.ToDecimal(entry.SerialRequirement),
                        uom = entry.Uom,
                        part_type = type?.part_type,
                        part_type_desc = type?.descriptions,
                        lost_ratio = Convert.ToDecimal(entry.LostRatio),
                        orig_batch_nbr = entry.OrigBatchNbr,
                        supplier_code = entry.SupplierCode
                    };
                    bom.Add(mfgbom);
                }
            }
            #endregion

            SourceUtility.InTransaction(MesDB, () =>
            {
                foreach (var config in bom)
                {
                    // An existing line is updated, including its batch and supplier, and a new
                    // line is inserted. The product-level upsert below runs in both cases.
                    if (this.MesDB.Cell("select count(*) from  config_bom_mfg where bom_part_nbr = '" + config.bom_part_nbr + "' and product_code = '" + config.product_code + "'  and workorder = '" + config.workorder + "'").Int32() > 0)
                    {
                        string update = string.Format(@"UPDATE config_bom_mfg
                                        SET [is_primary] = {0},
                                        [primary_part] = '{1}',
                                        [process_code] = '{2}',
                                        [serial_requirement] = {3},
                                        [uom] = '{4}',
                                        [part_type] = '{5}',
                                        [part_type_desc] = '{6}',
                                        [lost_ratio] = {7},
                                        [orig_batch_nbr] = '{8}',
                                        [supplier_code] = '{9}'
                                        WHERE workorder= '{10}'  AND product_code= '{11}' AND bom_part_nbr= '{12}'",
                                                            config.is_primary, config.primary_part, config.process_code, config.serial_requirement, config.uom, config.part_type,
                                                            config.part_type_desc, config.lost_ratio, config.orig_batch_nbr, config.supplier_code, config.workorder, config.product_code, config.bom_part_nbr);

                        IExecute result = this.MesDB.Execute(update);
                        if (!result.Success) { throw new SqlException(result.Message, null); }
                    }
                    else
                    {
                        string insert = ((IDbOrm)MesDB).Insert(config);
                        if (insert.NotEmpty()) { throw new SqlException(insert, null); }
                    }

                    if (this.MesDB.Cell("select count(*) from  config_bom where bom_part_nbr = '" + config.bom_part_nbr + "' and product_code = '" + config.product_code + "'  ").Int32() > 0)
                    {
                        string update = string.Format(@"UPDATE config_bom
                                        SET [is_primary] = {0},
                                        [primary_part] = '{1}',
                                        [process_code] = '{2}',
                                        [serial_requirement] = {3},
                                        [uom] = '{4}',
                                        [part_type] = '{5}',
                                        [part_type_desc] = '{6}',
                                        [lost_ratio] = {7}
                                        WHERE product_code= '{8}' AND bom_part_nbr= '{9}'",
                                                            config.is_primary, config.primary_part, config.process_code, config.serial_requirement, config.uom, config.part_type,
                                                            config.part_type_desc, config.lost_ratio, config.product_code, config.bom_part_nbr);

                        IExecute result = this.MesDB.Execute(update);
                        if (!result.Success) { throw new SqlException(result.Message, null); }
                    }
                    else
                    {
                        config_bom con = new config_bom()
                        {
                            product_code = config.product_code,
                            bom_id = config.bom_id,
                            bom_part_nbr = config.bom_part_nbr,
                            is_primary = config.is_primary,
                            primary_part = config.primary_part,
                            process_code = config.process_code,
                            serial_requirement = config.serial_requirement,
                            uom = config.uom,
                            part_type = config.part_type,
                            part_type_desc = config.part_type_desc,
                            lost_ratio = config.lost_ratio
                        };
                        string insert = ((IDbOrm)MesDB).Insert(con);
                        if (insert.NotEmpty()) { throw new SqlException(insert, null); }
                    }
                }
            });
            return new Models.ConfigBomMod.AddMfgResponse();
        }

        /// <summary>
        /// 工单下物料删除一条记录
        /// </summary>
        public Models.ConfigBomMod.DeleteMfgResponse DeleteBomMfgEntry(Models.ConfigBomMod.DeleteMfgRequest request)
        {
            // Deletes one BOM line identified by work order, product and material. It is refused
            // once any assembly of the work order has a process_idx above 1, and deleting no row
            // is reported as failure.
            if (request.Workorder.IsEmpty()) { throw new ArgumentException("没有指定工单号。"); }
            if (request.ProductCode.IsEmpty()) { throw new ArgumentException("没有指定产品编码。"); }
            if (request.MaterialCode.IsEmpty()) { throw new ArgumentException("没有指定物料编码。"); }
            AntiInject(request.Workorder, "工单号");
            AntiInject(request.ProductCode, "产品编码");
            AntiInject(request.MaterialCode, "物料编码");
            if (this.MesDB.Cell("select count(*) from assembly_status where workorder = '" + request.Workorder + "' and process_idx > 1", false).Int32() > 0) { throw new ArgumentException("工单已投产，无法删除bom内容。"); }  //工单是否已经开始投产
            IExecute execute = this.MesDB.Execute("delete config_bom_mfg where bom_part_nbr = '" + request.MaterialCode + "' and product_code = '" + request.ProductCode + "'  and workorder = '" + request.Workorder + "'");
            if (!execute.Success) { throw new SqlException(execute, null); }
            if (execute.Rows < 1) { throw new SqlException("未删除任何bom数据", null); }
            return new Models.ConfigBomMod.DeleteMfgResponse();
        }

        /// <summary>
        /// 工单下物料删除-BOM
        /// </summary>
        public Models.ConfigBomMod.DeleteMfgResponse DeleteBomMfg(Models.ConfigBomMod.DeleteMfgRequest request)
        {
            // Deletes all BOM lines of a work order for one product, under the same production
            // check; config_bom is not touched.
            if (request.Workorder.IsEmpty()) { throw new ArgumentException("没有指定工单号。"); }
            if (request.ProductCode.IsEmpty()) { throw new ArgumentException("没有指定产品编码。"); }
            AntiInject(request.Workorder, "工单号");
            AntiInject(request.ProductCode, "产品编码");
            if (this.MesDB.Cell("select count(*) from assembly_status where workorder = '" + request.Workorder + "' and process_idx > 1", false).Int32() > 0) { throw new ArgumentException("工单已投产，无法删除bom内容。"); }  //工单是否已经开始投产

            IExecute execute = this.MesDB.Execute("delete config_bom_mfg where  product_code = '" + request.ProductCode + "'  and workorder = '" + request.Workorder + "'");
            if (!execute.Success) { throw new SqlException(execute, null); }
            if (execute.Rows < 1) { throw new SqlException("未删除任何bom数据", null); }
            return new Models.ConfigBomMod.DeleteMfgResponse();
        }
        #endregion

        #region [选项接口]
        /// <summary>
        /// Lists active families, optionally by a substring of code or description, with CreateTime
        /// formatted by Lucid.
        /// </summary>
        public Models.SelectMod.ListFamilysResponse ListDfFamilys(Models.SelectMod.ListFamilysRequest request)
        {
            AntiInject(request.search, "搜索内容");
            string sql = "select * from df_familys where active_flag = 1 ";
            if (request.search.NotEmpty())
            {
                sql += " and (family_code like '%" + request.search + "%' or descriptions like '%" + request.search + "%' )";
            }
            df_familys[] query = this.MesDB.Query<df_familys>(sql);
            List<DfFamilys> list = new List<DfFamilys>();
            foreach (var po in query)
            {
                var family = new DfFamilys()
                {
                    FamilyCode = po.family_code,
                    AliasName = po.alias_name,
                    Descriptions = po.descriptions,
                    CreateTime = po.CreateTime.Lucid(true, true, true, true)
                };
                list.Add(family);
            }
            return new Models.SelectMod.ListFamilysResponse()
            {
                list = list.ToArray()
            };
        }

        /// <summary>
        /// Copies a df_source row to the DfSource model field by field.
        /// </summary>
        private DfSource ConvertToDfSource(df_source @record)
        {
            if (@record == null) { return null; }
            return new DfSource()
            {
                SourceId = @record.source_id,
                SourceGroupName = @record.source_group_name,
                SourceGroupDesc = @record.source_group_desc,
                SourceValue = @record.source_value,
                SourceDesc = @record.source_desc,
            };
        }

        /// <summary>
        /// df_source holds the option lists, keyed by source_group_name. This method and the five
        /// after it differ only in the group, FEATURE_CODE here, and filter active entries by a
        /// substring of the description.
        /// </summary>
        public Models.SelectMod.ListSourceResponse ListFeatureCode(Models.SelectMod.ListSourceRequest request)
        {
            AntiInject(request.search, "搜索内容");
            string sql = "select * from df_source where source_group_name = 'FEATURE_CODE' and active_flag = 1 ";
            if (request.search.NotEmpty())
            {
                sql += " and  source_desc like '%" + request.search + "%' ";
            }
            var query = this.MesDB.Query<df_source>(sql);
            return new Models.SelectMod.ListSourceResponse()
            {
                list = query.Select((record) => this.ConvertToDfSource(record)).ToArray()
            };
        }

        /// <summary>
        /// Options of the CELL_QTY group; AddProduct and UpdateProduct look up these ids to derive
        /// the cell count.
        /// </summary>
        public Models.SelectMod.ListSourceResponse ListCellQty(Models.SelectMod.ListSourceRequest request)
        {
            AntiInject(request.search, "搜索内容");
            string sql = "select * from df_source where source_group_name = 'CELL_QTY' and active_flag = 1 ";
            if (request.search.NotEmpty())
            {
                sql += " and  source_desc like '%" + request.search + "%' ";
            }
            var query = this.MesDB.Query<df_source>(sql);
            return new Models.SelectMod.ListSourceResponse()
            {
                list = query.Select((record) => this.ConvertToDfSource(record)).ToArray()
            };
        }

        /// <summary>
        /// Options of the PROCESS_TYPE group, filtered the same way.
        /// </summary>
        public Models.SelectMod.ListSourceResponse ListProcessType(Models.SelectMod.ListSourceRequest request)
        {
            AntiInject(request.search, "搜索内容");
            string sql = "select * from df_source where source_group_name = 'PROCESS_TYPE' and active_flag = 1 ";
            if (request.search.NotEmpty())
            {
                sql += " and  source_desc like '%" + request.search + "%' ";
            }
            var query = this.MesDB.Query<df_source>(sql);
            return new Models.SelectMod.ListSourceResponse()
            {
                list = query.Select((record) => this.ConvertToDfSource(record)).ToArray()
            };
        }

        /// <summary>
        /// Options of the CRYS_TYPE group, filtered the same way.
        /// </summary>
        public Models.SelectMod.ListSourceResponse ListCrysType(Models.SelectMod.ListSourceRequest request)
        {
            AntiInject(request.search, "搜索内容");
            string sql = "select * from df_source where source_group_name = 'CRYS_TYPE' and active_flag = 1 ";
            if (request.search.NotEmpty())
            {
                sql += " and  source_desc like '%" + request.search + "%' ";
            }
            var query = this.MesDB.Query<df_source>(sql);
            return new Models.SelectMod.ListSourceResponse()
            {
                list = query.Select((record) => this.ConvertToDfSource(record)).ToArray()
            };
        }

        /// <summary>
        /// Options of the BUSBAR group, filtered the same way.
        /// </summary>
        public Models.SelectMod.ListSourceResponse ListBusBar(Models.SelectMod.ListSourceRequest request)
        {
            AntiInject(request.search, "搜索内容");
            string sql = "select * from df_source where source_group_name = 'BUSBAR' and active_flag = 1 ";
            if (request.search.NotEmpty())
            {
                sql += " and  source_desc like '%" + request.search + "%' ";
            }
            var query = this.MesDB.Query<df_source>(sql);
            return new Models.SelectMod.ListSourceResponse()
            {
                list = query.Select((record) => this.ConvertToDfSource(record)).ToArray()
            };
        }

        /// <summary>
        /// Options of the MOD_SIZE group, filtered the same way.
        /// </summary>
        public Models.SelectMod.ListSourceResponse ListModSize(Models.SelectMod.ListSourceRequest request)
        {
            AntiInject(request.search, "搜索内容");
            string sql = "select * from df_source where source_group_name = 'MOD_SIZE' and active_flag = 1 ";
            if (request.search.NotEmpty())
            {
                sql += " and  source_desc like '%" + request.search + "%' ";
            }
            var query = this.MesDB.Query<df_source>(sql);
            return new Models.SelectMod.ListSourceResponse()
            {
                list = query.Select((record) => this.ConvertToDfSource(record)).ToArray()
            };
        }
        #endregion

        #region [缺陷查询]
        /// <summary>
        /// Returns defects created in the half-open window from StartTime up to, but not including,
        /// EndTime, with defect group, defect type and work order details joined in. The defects
        /// are grouped by process code into one Defects entry per station type.
        /// </summary>
        public Models.GetDefects.ListResponse ListSerialDefects(Models.GetDefects.ListRequest request)
        {
            Class<DateTime> begin = ClockUtility.Parse(request.StartTime);
            if (begin == null) { throw new ArgumentException("起始时间无效。"); }
            Class<DateTime> end = ClockUtility.Parse(request.EndTime);
            if(end == null) { throw new ArgumentException("结束时间无效。"); }
            if (end.Value <= begin.Value) { throw new ArgumentException("结束时间早于起始时间。"); }

            #region [SQL语句]
            // MENDING and MENDED defects are reported under the process code QEL, so they land in
            // a single group.
            string sqlWhere = string.Format(@"SELECT a.serial_nbr SerialNbr
                    , a.wks_id WksId
                    ,a.create_date CreateTime
	                ,c.defect_group_desc DefectGroupDesc
                    ,b.defect_type_desc DefectTypeDesc
                    ,a.defect_position DefectPosition
                    ,a.operator Operator
                    ,case when a.process_code = 'MENDING' or a.process_code = 'MENDED' then 'QEL' else a.process_code end ProcessCode
                    ,a.process_code_desc ProcessCodeDesc
                    ,d.workorder Workorder
	                ,d.product_code ProductCode
                    FROM[mes_main].[dbo].[defects] a
                    left join mes_main.dbo.config_defect_type b on a.defect_type_id = b.defect_type_id
                    left join mes_main.dbo.config_defect_group c on b.defect_group_id = c.defect_group_id
                    left join mes_main.dbo.assembly_status d on a.serial_nbr = d.serial_nbr
                    where a.create_date >= '{0}' and a.create_date < '{1}'", begin, end);
            #endregion

            // Grouping happens in memory after the query, and groups keep the order in which their
            // first defect was returned.
            DefectList[] defects = this.MesDB.Query<DefectList>(sqlWhere);
            return new Models.GetDefects.ListResponse()
            {
                list = defects.GroupBy((x)=>x.ProcessCode).Select((group)=>new Defects()
                {
                    StationType=group.Key,
                    DefectList=group.ToList()
                }).ToArray()
            };
        }
        #endregion
    }
}
