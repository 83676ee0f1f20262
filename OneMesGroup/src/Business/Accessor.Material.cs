/*
 * Reads material master data, material type correlations, NCC binding records and outsourced EL/IV
 * data by key or code. Most lookups escape the argument, build a SQL string against the entity's
 * table and take the first row. The material-code lookup and the serial lookup instead call
 * Source.Query directly, so they can raise SqlException when the query fails and throw when
 * duplicate rows are found. Empty arguments return null before any SQL runs.
 */
using Apewer.Source;
using One.MesGroup.Account;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Business
{
    public partial class Accessor : AccessorBase
    {
        /// <summary>
        /// 根据业务表和业务Key获取NCC绑定信息
        /// </summary>
        /// <param name="table"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public CommonNccBinding GetNccBindingInfo(string table, string key)
        {
            // Both table and key are required; if either is empty the result is null.
            if(key.IsEmpty() || table.IsEmpty())
            {
                return null;
            }
            table = SourceUtility.Escape(table);
            key = SourceUtility.Escape(key);
            // Only successful bindings count, with ncc_success stored as the text 'true'. Ordering
            // by stamp descending makes FirstOrDefault pick the most recent binding when a record
            // was bound several times.
            string sql = $"select * from {Table<CommonNccBinding>()} where biz_table = '{table}' and  biz_key = '{key}' and ncc_success = 'true'  order by stamp desc ";
            return Query<CommonNccBinding>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 获取物料档案
        /// </summary>
        /// <returns></returns>
        public BizMaterial[] GetMaterial()
        {
            // The list is sorted by Created, ascending, in memory after it has been loaded.
            return Source.List<BizMaterial>(1).OrderBy(x=>x.Created)?.ToArray();
        }

        /// <summary>
        /// 通过物料编码获取对应信息
        /// </summary>
        /// <param name="code">物料编码</param>
        /// <returns></returns>
        public BizMaterial[] GetMaterialByCode(string code)
        {
            if (code.IsEmpty())
            {
                return null;
            }
            code = SourceUtility.Escape(code);
            string sql = $"select * from {Table<BizMaterial>()} where code = '{code}'";
            // The using block disposes the query result. Success is checked first, so a database
            // error surfaces as SqlException instead of as an empty array.
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var materials = query.Fill<BizMaterial>();
                // Material code is expected to be unique, so the returned array holds zero or one
                // element. Two or more rows throw instead of returning an arbitrary pick.
                if (materials.Length > 1)
                {
                    throw new Exception($"数据库中存在重复的 物料编码 =【{code}】，请检查。");
                }

                return materials;
            }
        }

        /// <summary>
        /// 获取物料类别档案
        /// </summary>
        /// <returns></returns>
        public MesGroup.MaterialTypeCorrelation[] GetMaterialType()
        {
            return Source.List<MesGroup.MaterialTypeCorrelation>(0).ToArray();
        }

        /// <summary>
        /// 通过物料类别key获取物料类别
        /// </summary>
        /// <param name="key">物料类别key</param>
        /// <returns></returns>
        public MesGroup.MaterialTypeCorrelation GetMaterialTypeByKey(string key)
        {
            if (key.IsEmpty())
            {
                return null;
            }
            key = SourceUtility.Escape(key);
            string sql = $"select * from {Table<MesGroup.MaterialTypeCorrelation>()} where _key = '{key}'";
            return Query<MesGroup.MaterialTypeCorrelation>(sql).FirstOrDefault(); ;
        }

        /// <summary>
        /// 通过ERP代码和物料类别代码获取物料类别
        /// </summary>
        /// <param name="ErpCode">ERP代码</param>
        /// <param name="MateriaoTypeCode">物料类别代码</param>
        /// <returns></returns>
        public MesGroup.MaterialTypeCorrelation GetMaterialTypeBycode(string ErpCode,string MateriaoTypeCode)
        {
            if (ErpCode.IsEmpty() || MateriaoTypeCode.IsEmpty())
            {
                return null;
            }
            ErpCode = SourceUtility.Escape(ErpCode);
            MateriaoTypeCode = SourceUtility.Escape(MateriaoTypeCode);
            // Both the ERP code and the material type code must match. Unlike the code and serial
            // lookups, duplicates here are not reported and the first row is taken.
            string sql = $"select * from {Table<MesGroup.MaterialTypeCorrelation>()} where erp_code = '{ErpCode}' and material_type_code = '{MateriaoTypeCode}'";
            return Query<MesGroup.MaterialTypeCorrelation>(sql).FirstOrDefault(); ;
        }

        /// <summary>
        /// 根据组件序列号获取数据
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public OutsourceELAndIVDate GetOutSourceDateBySerial(string serial)
        {
            if (serial.IsEmpty())
            {
                return null;
            }
            serial = SourceUtility.Escape(serial);
            // Only active rows (_flag = 1) are searched, so an inactive duplicate does not trigger
            // the duplicate error below.
            var sql = $"select * from {Table<OutsourceELAndIVDate>()} where _flag = 1 and serial_nbr = '{serial}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                OutsourceELAndIVDate[] eL_IV_Date = query.Fill<OutsourceELAndIVDate>();
                if (eL_IV_Date.Length > 1)
                {
                    throw new Exception($"数据库中存在重复的 组件序列号 =【{serial}】，请检查。");
                }

                return eL_IV_Date.FirstOrDefault();
            }
        }
    }
}
