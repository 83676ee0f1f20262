/*
 * Declares the account user record for the _account_user table, which combines identity, admin
 * flag, organisation fields and profile keys. The two columns id and _id share one value through
 * OaId, and two computed flags derive admin status from Admin.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("_account_user", "mes_group")]
    public class User : RecordBase
    {
        [Column("_admin", ColumnType.Long)]
        public long Admin { get; set; }

        [Column("_company", ColumnType.NVarChar, 191)]
        public string Company { get; set; }

        [Column("_department", ColumnType.NVarChar, 191)]
        public string department { get; set; }

        [Column("_gender", ColumnType.Long)]
        public long Gender { get; set; }

        [Column("_icon", ColumnType.NVarChar, 191)]
        public string Icon { get; set; }

        [Column("id", ColumnType.NVarChar, 191)]
        public string id { get; set; }

        /// <summary>OA 人员 id 的另一列，与 id 相同：Business 按 _id 读取人员（Accessor.Sale.cs GetUserById），其余按 id。</summary>
        [Column("_id", ColumnType.NVarChar, 191)]
        public string OaId { get { return id; } set { if (value != null) id = value; } }

        [Column("IdCard", ColumnType.NVarChar, 191)]
        public string IdCard { get; set; }

        /// <summary>
        /// Only the exact value 1 counts as admin; 0, 2 or -1 all leave IsAdmin false.
        /// </summary>
        public bool IsAdmin => Admin == 1;

        [Column("_name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("_nick", ColumnType.NVarChar, 191)]
        public string Nick { get; set; }

        /// <summary>
        /// The exact complement of IsAdmin: it is true for every Admin value other than 1.
        /// </summary>
        public bool NotAdmin => Admin != 1;

        [Column("OnboardDate", ColumnType.NVarChar, 191)]
        public string OnboardDate { get; set; }

        [Column("status", ColumnType.Long)]
        public int status { get; set; }

        /// <summary>OA 分部 id。</summary>
        [Column("subcompanyid1", ColumnType.NVarChar, 191)]
        public string subcompanyid1 { get; set; }

        [Column("TelPhone", ColumnType.NVarChar, 191)]
        public string TelPhone { get; set; }

        [Column("workcode", ColumnType.NVarChar, 191)]
        public string workcode { get; set; }

        [Column("wms_profile", ColumnType.NVarChar, 191)]
        public string profile { get; set; }

        [Column("portal_key", ColumnType.NVarChar, 191)]
        public string PortalKey { get; set; }

        public static implicit operator bool(User record) => record != null;
    }

}
