/*
 * Reads the whole product list from the MES database, joined to its module part description, and
 * writes it into the aggregate product table for this profile. The Connect callback fetches first
 * and, if anything came back, runs Save inside Base.InLock. Save updates products whose key is
 * already stored for the profile and inserts the rest.
 */
using System.Collections.Generic;
using System.Linq;
using Apewer;
using One.MesFactory;

namespace One.MesSync {
    [Cron(300)]
    public class 产品 : MesSync.Base {

        public 产品() {

            Connect(() => {

                var products = this.Fetch();
                if (products.IsEmpty()) return;
                Base.InLock(() => Save(products));

            });

        }

        /// <summary>
        /// 同步 MES 数据库的产品列表。
        /// </summary>
        private Product[] Fetch() {

            // ISNULL gives an empty description for products that have no module part in
            // master_part.
            const string sql = @"select cp.product_code,cp.family_code,cp.crys_type_desc,cp.busbar_type_desc,cp.cell_qty
, cp.cell_color_desc,cp.mod_spec_desc,cp.process_type_desc,cp.mod_weight,ISNULL(mp.descriptions, '') as product_desc
from mes_main.dbo.config_products cp
left join mes_level4_iface.dbo.master_part mp on cp.product_code = mp.bom_part_nbr and mp.part_type = 'MODULE'
";
            var list = new List<Product>();
            using (var rs = MesDB.Query(sql)) {

                if (!rs.Success) throw new SqlException(rs);

                int i = rs.Rows;
                // Null is returned here, and the callback stops at its IsEmpty check.
                if (i < 1) { Logger.Write(this, "没有查询到产品。"); return null; }
                list.Capacity = i;

                for (int index = 0; index < i; index++) {

                    var product = new Product();
                    product.prd_code = rs.Text(index, "product_code").ToTrim();
                    product.prd_family = rs.Text(index, "family_code").ToTrim();
                    product.prd_crys = rs.Text(index, "crys_type_desc").ToTrim();
                    product.prd_busbar = rs.Text(index, "busbar_type_desc").ToTrim();
                    product.prd_cells = rs.Int64(index, "cell_qty");
                    product.prd_color = rs.Text(index, "cell_color_desc").ToTrim();
                    product.prd_spec = rs.Text(index, "mod_spec_desc").ToTrim();
                    product.prd_process = rs.Text(index, "process_type_desc").ToTrim();
                    product.prd_weight = rs.Text(index, "mod_weight").ToTrim();
                    // prd_split starts at 1 and becomes 2 when the process description contains
                    // 半片. For example, a process of 双面半片 gives 2.
                    product.prd_split = 1;
                    product.prd_desc = rs.Text(index, "product_desc").ToTrim();

                    // Rows without a product code are dropped.
                    if (!product.prd_code.IsEmpty()) {
                        if (product.prd_process.NotEmpty() && product.prd_process.Contains("半片")) product.prd_split = 2;

                        // The key is the MD5 of the product code alone, so the profile is kept
                        // only in its own field.
                        product.Key = Base.MD5(product.prd_code);
                        product.Flag = 1;
                        product.Profile = this.Profile;
                        list.Add(product);
                    }

                }

            }

            return list.ToArray();

        }

        /// <summary>
        /// 更新聚合库的数据。
        /// </summary>
        private void Save(Product[] products) {

            if (products.IsEmpty()) return;

            // Only keys stored for this profile are loaded, so a key stored under another profile
            // counts as new here.
            var keysArray = PolyDB.Column($"select _key from product where _profile = '{Profile}'", true);
            var keys = keysArray.ToList();

            for (int i = products.Length, index = 0; index < i; index++) {

                var product = products[index];

                // The first failed write throws, and the products before it stay saved.
                if (keys.Contains(product.Key)) {
                    var e = PolyDB.Update(product);
                    if (e.NotEmpty()) throw new SqlException(e);
                }
                else {
                    var e = PolyDB.Insert(product);
                    if (e.NotEmpty()) throw new SqlException(e);
                }

            }

       }

    }

}
