using Apewer;
using System;

namespace One.MesGroup.Peldanor
{
    /// <summary>
    /// Posts a material issue document. Before serialization, the reference fields on the header
    /// and on every line are overwritten.
    /// </summary>
    public sealed class MaterialDeliveryDoc : ErpClient
    {

        // 新建物料出库.
        public ErpResponse Create(MaterialDeliveryDocData data)
        {
            // 检查变量.
            if (Auth == null) throw new Exception("没有指定登录账号。");

            // 登录凭证.
            var token = AuthLogin(Auth.Code);

            // m: MaterialDeliveryDocType = 出库类别 资源API -> 获取物料出库类别
            // l[]: MaterialDeliveryDocLines = 行记录.
            // l: Item = 物料.
            // l: Lot = 批号.
            // l: Bin = 仓位.
            // l: Wh = 仓库.
            // l: MOPickList = 工单.
            // l: Grade = 等级.
            // l: RecedeReason = 退料原因.
            // m: IssuePerson = 出库人.
            // m: IssueDepartment = 出库部门.
            // m: DemangOrg = 需求部门.
            // l: DemandQty = 需求数量，取值为 IssuedQty;
            // l: IssuedQty = 实际出库数量;

            #region 修改单

            if (data != null && data.MaterialDeliveryDocLines != null)
            {
                if (data.MaterialDeliveryDocType != null)
                {
                    // Codes are blanked so that only the ID identifies the referenced entity. For
                    // Lot and Item the ID is zeroed instead, so those are matched by Code.
                    data.MaterialDeliveryDocType.Code = "";
                }

                // These header values are forced for every request, whatever the caller supplied.
                data.IssueType = 1;

                data.Memo = "备注";

                if (data.IssuePerson != null) data.IssuePerson.Code = "";

                if (data.IssueDepartment != null) data.IssueDepartment.Code = "";

                // 需求组织.
                if (data.DemandOrg != null) data.DemandOrg.Code = "";

                // foreach里面是对行记录进行设置.

                foreach (var line in data.MaterialDeliveryDocLines)
                {
                    // 来源单据类型：无来源单据.
                    line.SourceDocType = 0;

                    // 工单
                    if (line.MOPickList != null) line.MOPickList.Code = "";

                    // 仓库
                    if (line.Wh != null) line.Wh.Code = "";

                    // 仓位
                    if (line.Bin != null) line.Bin.Code = "";

                    // 批号.
                    if (line.Lot != null) line.Lot.ID = 0;

                    // 物料ID.
                    if (line.Item != null) line.Item.ID = 0;

                    // 退料原因.
                    line.RecedeReason = 3;

                    // 判定等级 = 合格.
                    line.Grade = new ErpModel(1, "");
                }
            }

            #endregion

            // Json 序列化.
            var json = Json.From(new object[] { data }).ToString();

            //发送Post
            return HttpPost("MaterialDeliveryDoc.Create", "/u9c/webapi/MaterialDeliveryDoc/Create", json, token);
        }

    }

    /// <summary>
    /// Serialized as a one-element array; the property names form the request schema sent to the
    /// ERP API.
    /// </summary>
    [Serializable]
    public class MaterialDeliveryDocData
    {
        // 物料出库类型.
        public ErpModel MaterialDeliveryDocType { get; set; }

        // 物料出库单行记录.
        public MaterialDeliveryDocLine[] MaterialDeliveryDocLines { get; set; }

        /// <summary>出库类型 = 正常出库 / 退料.</summary>
        public long IssueType { get; set; }
        /// <summary>备注信息.</summary>
        public string Memo { get; set; }
        /// <summary>出库人.</summary>
        public ErpModel IssuePerson { get; set; }
        /// <summary>出库部门.</summary>
        public ErpModel IssueDepartment { get; set; }
        /// <summary>需求部门.</summary>
        public ErpModel DemandOrg { get; set; }
        /// <summary>单据日期.</summary>
        public string BusinessDate { get; set; }
    }

    /// <summary>
    /// The property names are sent as-is as JSON field names on each document line.
    /// </summary>
    [Serializable]
    public class MaterialDeliveryDocLine
    {

        /// <summary>来源类型.</summary>
        public long SourceDocType { get; set; }

        /// <summary>工单.</summary>
        public ErpModel MOPickList { get; set; }

        /// <summary>出库仓库.</summary>
        public ErpModel Wh { get; set; }

        /// <summary>出库仓位.</summary>
        public ErpModel Bin { get; set; }

        /// <summary>需求数量.</summary>
        //仅作类集中数量字段命名规范
        //实际使用的是Self.IssuedQty;
        public double DemandQty
        {
            get
            {
                // Reads the issued quantity, so the demand quantity and the issued quantity are
                // always equal. The property is read-only.
                return this.IssuedQty;
            }
        }


        /// <summary>实际出库数量(代码中真正使用的数量字段）.</summary>
        public double IssuedQty { get; set; }

        /// <summary>出库批号.</summary>
        public ErpModel Lot { get; set; }

        /// <summary>Item.</summary>
        public ErpModel Item { get; set; }

        /// <summary>退料原因 / 常规出库(tx).</summary>
        public long RecedeReason { get; set; }

        /// <summary>判定等级.</summary>
        public ErpModel Grade { get; set; }
    }
}
