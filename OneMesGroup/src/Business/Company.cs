/*
 * Declares a company record for the biz_company table with code, name, contact details, a debt
 * figure, an OA id and the creator. Supplier carries both a CompanyKey column and a Company
 * property of this type.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    /// <summary>往来公司（供应商、客户所属的公司）。</summary>
    [Table("biz_company", "mes_group")]
    public class Company : RecordBase
    {
        [Column("code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("address", ColumnType.NVarChar, 191)]
        public string Address { get; set; }

        [Column("contact", ColumnType.NVarChar, 191)]
        public string Contact { get; set; }

        [Column("telephone", ColumnType.NVarChar, 191)]
        public string Telephone { get; set; }

        [Column("debt", ColumnType.Long)]
        public double Debt { get; set; }

        [Column("oa_id", ColumnType.NVarChar, 191)]
        public string OAId { get; set; }

        /// <summary>
        /// The creator id and name are stored as separate copies, so renaming a creator elsewhere
        /// does not update CreatorName here.
        /// </summary>
        [Column("creator_id", ColumnType.NVarChar, 191)]
        public string CreatorId { get; set; }

        [Column("creator_name", ColumnType.NVarChar, 191)]
        public string CreatorName { get; set; }

        public static implicit operator bool(Company record) => record != null;
    }

}
