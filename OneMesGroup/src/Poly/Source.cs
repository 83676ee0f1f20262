/*
 * Holds the connection settings of one database and turns them into a live client. Connect chooses
 * the client class from Type and passes Address, Store, User and Pass to its constructor in that
 * order. Each call creates a new client object.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesGroup.Poly
{

    /// <summary>
    /// 数据源：厂区各个数据库的连接参数。
    /// </summary>
    [Caption("数据源")]
    [Table("_poly_source", "mes_group")]
    public class Source : RecordBase
    {

        /// <summary>所属聚合标记。</summary>
        [Column("_profile", ColumnType.NVarChar191, 191)]
        public string Profile { get; set; }

        /// <summary>别名。</summary>
        [Column("_alias", ColumnType.NVarChar191, 191)]
        public string Alias { get; set; }

        /// <summary>类型（1：SQL Server；2：MySQL）。</summary>
        [Column("_type", ColumnType.Integer, 0)]
        public long Type { get; set; }

        /// <summary>地址。</summary>
        [Column("_address", ColumnType.NVarChar191, 191)]
        public string Address { get; set; }

        /// <summary>库名。</summary>
        [Column("_store", ColumnType.NVarChar191, 191)]
        public string Store { get; set; }

        /// <summary>用户。</summary>
        [Column("_user", ColumnType.NVarChar191, 191)]
        public string User { get; set; }

        /// <summary>密码。</summary>
        [Column("_pass", ColumnType.NVarChar191, 191)]
        public string Pass { get; set; }

        /// <summary>按类型创建到此数据源的连接。</summary>
        public IDbClient Connect()
        {
            // Type is a long, and only the values 1 and 2 have cases. A record whose Type was
            // never set has the value 0, so it reaches default and throws.
            switch (Type)
            {
                case 1: return new SqlClient(Address, Store, User, Pass);
                case 2: return new MySql(Address, Store, User, Pass);
                // The message embeds the unsupported value, for example 3, so a misconfigured row
                // can be identified from the exception text.
                default: throw new Exception(string.Format("数据源类型 {0} 暂不支持。", Type));
            }
        }

    }

}
