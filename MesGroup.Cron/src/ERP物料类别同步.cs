/*
 * Inserts a fixed set of material type codes into MaterialTypeCorrelation for each factory that
 * has a MesDB value, and does nothing under the two profile names tested first. The constructor
 * does the whole run: it dedupes the codes, loads every correlation once, narrows them per factory
 * to Flag 1 rows of that factory's profile, and Sync inserts each code not yet among them. Both
 * loops return as soon as CronAttribute.Breaking is set.
 */
using System.Collections.Generic;
using System.Linq;
using Apewer;
using One.MesGroup.Poly;

namespace One.MesGroup.Cron
{
	[CronAttribute(60)]
	public class ERP物料类别同步
	{
		string[] codes = { "MODULE", "ABGLUE", "AGLUE", "BGLUE", "BKSHEET", "BOMID", "CELL", "EVA", "EVA2", "EVA3", "FRAMEGLUE", "GLASS", "GLASS2", "HUILIU", "HULIAN", "IsolatingBar", "JBOX", "JBOXGLUE", "LFRAME", "MODULE", "Photovoltaic", "POE", "SFRAME", "Solder" }; 


		public ERP物料类别同步()
		{
			var profile = OneProgram.ProfileName;
			if (profile == "英利集团" || profile == "英利集团测试")
			{
				return;
			}
			else
			{
				this.codes = TextUtility.Distinct(codes);//去掉重复数据。
				using (Service poly = new Service())
				{
					var factorys = poly.ListFactory().FindAll(x => x.MesDB.NotEmpty());//获取工厂。
					var types = poly.List<MaterialTypeCorrelation>();
					foreach (var factory in factorys)
					{

						if (CronAttribute.Breaking) { return; }

						//根据工厂获取专用物料类型标准表。
						var tlist = types.Where(x => x.Flag == 1 && x.Profile == factory.Profile).ToList();
						#region ERP物料类型同步
						Sync(poly, factory, tlist);
						#endregion
					}
					

				}

			}
		
		}

		void Sync(Service poly, Factory factory, List<MaterialTypeCorrelation> tlist)//获取物料类别。
		{
			string[] names = tlist.Select(x => x.MaterialTypeCode).ToArray();
			foreach (var item in this.codes)
			{

				if (CronAttribute.Breaking) { return; }


				// Codes already present are skipped, so a rerun adds no rows; a new row uses the
				// code as both ErpCode and MaterialTypeCode.
				if (!item.In(names))
				{
					MaterialTypeCorrelation data = new MaterialTypeCorrelation()
					{
						ErpCode = item,
						MaterialTypeCode = item,
						Profile = factory.Profile,
					
					};
                    data.Flag = 1;
                    poly.Insert(data);
				}
			}
		}
		

		
	}
}
