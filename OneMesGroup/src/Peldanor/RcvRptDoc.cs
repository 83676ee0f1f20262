/*
 * Builds a receive/issue document with one line and posts it to the ERP web API. The caller fills
 * the public properties, then Call checks the required references and copies them into locals,
 * using empty strings for missing texts. It nests them into anonymous objects shaped like the
 * API's document and line, and serializes a one-element document array to JSON. It then logs in
 * with Auth.Code and sends the text with the inherited HttpPost. BusinessDate is preset at
 * construction. Two private helpers read a pallet from the MES database and turn a grade name into
 * its ERP value.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using One.MesMain;

namespace One.MesGroup.Peldanor
{
    public sealed class RcvRptDoc : ErpClient    
    {

        /// <summary>单据日期.</summary>
        public string BusinessDate { get; set; }

        /// <summary>收发单号.</summary>
        public string DocNo { get; set; }

        /// <summary>收发类型.</summary>
        public ErpModel DocType { get; set; }

        /// <summary>收发人.</summary>
        public ErpModel RcvPerson { get; set; }

        /// <summary>仓位.</summary>
        public ErpModel Bin { get; set; }

        /// <summary>收发数量.</summary>
        public long CompleteQty { get; set; }

        /// <summary>判定等级.</summary>
        public long Grade { get; set; }

        /// <summary>料品.</summary>
        public ErpModel Item { get; set; }

        /// <summary>料品批号.</summary>
        public string LotNo { get; set; }

        /// <summary>工单.</summary>
        public ErpMo MoKey { get; set; }

        /// <summary>计划.</summary>
        public ErpMo PlsKey { get; set; }

        /// <summary>货主组织.</summary>
        public ErpModel OwnerOrg { get; set; }

        /// <summary>收发仓库.</summary>
        public ErpModel Warehouse { get; set; }

        /// <summary>收发批号有效日期.</summary>
        public string RcvLotEffectivedate { get; set; }

        /// <summary>收发有效天数.</summary>
        public int RcvValiddate { get; set; }

        /// <summary>
        /// BusinessDate starts as the current time from the inherited Now, formatted by Lucid.
        /// Setting the property before Call replaces it, and Call sends an empty date when it is
        /// null.
        /// </summary>
        public RcvRptDoc()
        {
            this.BusinessDate = this.Now.Lucid();
        }

        /// <summary>
        /// 传送数据.
        /// </summary>
        public ErpResponse Call()
        {

            #region 字段读取.

            // 单据号.
            var docNo = this.DocNo ?? "";

            // 业务日期.
            var businessDate = this.BusinessDate ?? "";

            // 收发类型.
            if (this.DocType == null) throw new Exception("没有指定单据类型。");
            // The type's ID and Code travel together in RcvRptDocType, and a null Code is sent as
            // an empty string.
            var rptdoctypeId = DocType?.ID;
            var rptdoctypeCode = this.DocType?.Code ?? "";

            // 引用附加子单据的附加子单据类型：默认收货单.
            var relationfromval = 0;

            // 员工ID.
            if (RcvPerson == null) throw new Exception("没有指定入库人账号。");
            var rcvpersonCode = this.RcvPerson?.Code ?? "";
            var rcvpersonId = this.RcvPerson?.ID;

            // 上游单据类型：无上游单据
            var upDocType = relationfromval;

            // 上游单据 ID.
            var upDocID = 0;

            // 引用附加子单据号.
            if (MoKey == null) throw new Exception("没有指定入 MOKey。");
            // Both keys are required because the line carries MOKey and PLSKey, each with its ID,
            // OrgID and DocNo.
            if (PlsKey == null) throw new Exception("没有指定入 PLSKey。");
            var mokeyId = MoKey?.ID;
            var mokeyOrgId = MoKey?.OrgID;
            var mokeyDocNo = MoKey?.DocNo ?? "";
            var plskeyID = PlsKey?.ID;
            var plskeyOrgId = PlsKey?.OrgID;
            var plskeyDocNo = PlsKey?.DocNo ?? "";

            // 合格数量.
            var completeQty = this.CompleteQty;
            // One quantity fills three line fields: CompleteQty, CompleteQtyA and RcvQty all
            // receive CompleteQty, so a value of 50 is sent as 50 in each.
            var completeQtyA = this.CompleteQty;

            // 收发数量.
            var doubleCompleteQty = this.CompleteQty;

            // 库存方向：增加.
            var inventoryDirectionval = 4;


            // 源关系类型.
            var relationFrom = 0;

            // 收发仓库.
            if (Warehouse == null) throw new Exception("没有指定仓库。");
            var warehouseCode = this.Warehouse?.Code ?? "";
            var warehouseId = this.Warehouse?.ID;

            // 收发仓位.
            if (Bin == null) throw new Exception("没有指定仓库。");
            var binCode = this.Bin?.Code ?? "";
            var binId = this.Bin?.ID;

            // 判定等级.
            var grade = this.Grade;

            var storageType = -1;

            // 收发批号.
            var lotNo = this.LotNo ?? "";

            // 物料.
            if (Item == null) throw new Exception("没有指定料品信息。");
            var itemCode = this.Item?.Code ?? "";
            var itemId = this.Item?.ID;

            // 货主.
            if (OwnerOrg == null) throw new Exception("没有指定货主组织。");
            var ownerOrgId = this.OwnerOrg?.ID;
            var ownerOrgCode = this.OwnerOrg?.Code ?? "";

            // 收发有效天数.
            var rcvValiddate = Math.Max(this.RcvValiddate, 0);

            // 收发批号有效日期.
            var lotEffectiveDate = rcvValiddate <= 0 ? "" : (this.BusinessDate ?? "");

            #endregion

            #region rcvline.

            // 单据体
            var details = new List<Object>();

            // The single line hardcodes LineNo 0, no upstream or source document, and zero project
            // and task. ValidDays is RcvValiddate clamped at 0, and LotEffectiveDate is
            // BusinessDate only when that clamped value is positive. For example, RcvValiddate 30
            // sends 30 and the business date, while -5 sends 0 and an empty date.
            details.Add(
                new
                {
                    MOKey = new { EntityType = "", ID = mokeyId, DocNo = mokeyDocNo, OrgID = mokeyOrgId, Valid = true, Name = "", Sort = 0 },
                    PLSKey = new { EntityType = "", ID = plskeyID, DocNo = plskeyDocNo, OrgID = plskeyOrgId, Valid = true, Name = "", Sort = 0 },
                    Wh = new { ID = warehouseId, Code = warehouseCode, Name = "" },
                    Bin = new { ID = binId, Code = binCode, Name = "" },
                    UpDocType = upDocType,
                    InventoryDirection = inventoryDirectionval,
                    Grade = grade,
                    StorageType = storageType,
                    LineNo = 0,
                    LotNo = lotNo,
                    CompleteQty = completeQty,
                    CompleteQtyA = completeQtyA,
                    RcvQty = doubleCompleteQty,
                    UpDocID = upDocID,
                    SrcDocKey = new { EntityType = "", ID = 0, DocNo = "", OrgID = 0, Valid = true, Name = "", Sort = 0 },
                    DescFlexField = new { },
                    Project = new { ID = 0, Code = "", Name = "" },
                    Task = new { ID = 0, Code = "", Name = "" },
                    OwnerOrg = new { ID = ownerOrgId, Code = ownerOrgCode, Name = "" },
                    RelationFrom = relationFrom,
                    ItemInfo = new { ID = itemId, Code = itemCode, Name = "" },
                    SrcDocLineNo = 0,
                    SrcDocSubLineNo = 0,
                    StorageCategory = 0,
                    IsCancel = 0,
                    IsReturn = 0,
                    LotEffectiveDate = lotEffectiveDate,
                    ValidDays = rcvValiddate
                }
              );

            #endregion

            // The API body is an array of documents even though only one document is sent, and
            // IsAutoApprove is always sent as true.
            var someRcvRptDocs = new Object[]
            {
                new
                {
                    DocNo = docNo,
                    RcvRptDocType = new { ID = rptdoctypeId, Code = rptdoctypeCode, Name = "" },
                    BusinessDate = businessDate,
                    Memo = "",
                    RelationFrom = relationfromval,
                    IsAutoApprove = true,
                    Status = 0,
                    Remark = "",
                    RcvPerson = new { ID = rcvpersonId, Code = rcvpersonCode },
                    RcvRptDocLines = details.ToArray(), // 料品.
                }
            };

            // 登录凭证.
            if (Auth == null) throw new Exception("没有指定登录账号。");
            // The login check comes after all field checks, so a missing field is reported before
            // a missing account. AuthLogin runs on every Call.
            var token = AuthLogin(Auth.Code);

            // Json 序列化.
            var requestText = Json.From(someRcvRptDocs).ToString();

            // The first argument names the operation for HttpPost, and the response is returned as
            // the inherited client produces it.
            return HttpPost("RcvRptDoc", "/u9c/webapi/RcvRptDoc/Create", requestText, token);
        }



        #region MES API - get pallet

        private pack_pallets GetPallet(string pallet_nbr)
        {
            // UseMesDB runs the callback against the MES database of Factory and hands back its
            // result. The pallet number is escaped before it is quoted, and a null first row is
            // reported as an unknown pallet.
            var mes = this.Poly.UseMesDB(Factory, (db) =>
            {
                var pallets = db.Query<pack_pallets>("select * from pack_pallets where pallet_nbr = '" + SourceUtility.Escape(pallet_nbr) + "'");
                var pallet = pallets.First();
                if (pallet == null) throw new Exception("托盘号【" + pallet_nbr + "】不存在。");
                return pallet;
            });
            return mes;
        }

        #endregion

        #region ERP API - grade

        // 获取等级ID.
        private long GetGradeValue(string grade)
        {
            // 没有指定则 无等级.
            if (grade.IsEmpty()) return 0;

            // 从ERP获取等级信息.
            var erpGrades = Dao.ListGrade();

            // 匹配等级名称.
            var result = erpGrades.FindAll(x => x.EName == grade);
            // Grades are matched by exact EName, and an empty grade returns 0 without contacting
            // the ERP. When several grades match, the EValue of the first one is converted to
            // Int64.
            if (result.IsEmpty()) throw new Exception("ERP 中未定义等级【" + (grade ?? "'") + "】。");

            // 获取等级值.
            return result.First().EValue.Int64();
        }

        #endregion

    }
}
