/*
 * Builds the 数据查询 report rows, each row being one component record whose values come from
 * One.MesReport.Table.数据查询. Execute hands the work to the base class's generic Standard call,
 * which gets a database client from the condition's Profile and calls the private Standard method.
 * That method first turns the filter fields into a list of serial numbers, then queries the data
 * sets for those serials. It copies each set into a Row by matching property names to keys. Every
 * row is stamped with the factory alias passed in by the base call.
 */
using System;
using One;
using One.MesReport;

namespace One.MesGroup.Report.MES
{
    [Template("数据查询", "/report/mes/DataQuery")]
    public sealed partial class 数据查询 : TemplateBase
    {
        /// <summary>
        /// No check is made here; the answer is true for every profile and condition.
        /// </summary>
        public override Boolean Available()
        {
            return true;
        }

        public override String Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The selector x =&gt; x.Profile tells the base helper which profile to use. Of the three
        /// values handed to the callback, the client and the condition go straight through, and
        /// only the Alias of the third is used, as the 生产基地 of each row.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>
        /// 由 One.MesReport.Table.数据查询 按条件筛选组件并查询其数据；Row 的各字段按同名的键取值。
        /// </summary>
        private Row[] Standard(Apewer.Source.IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // The using declaration disposes the query object when the method returns, after both
            // Serials and Query have run on it. Both calls must therefore stay inside this
            // method's scope.
            using var query = new One.MesReport.Table.数据查询(mesMain);
            // Every filter field, including a null or empty one, is passed as it stands. The two
            // time strings are parsed with ClockUtility.Parse before the call, and the resulting
            // list of serial numbers is what Query uses next.
            var serials = query.Serials(condition.WorkOrders, condition.Serials, condition.SerialBegin, condition.SerialEnd, condition.SerialStatus, condition.ProcessCode, Apewer.ClockUtility.Parse(condition.BeginTime), Apewer.ClockUtility.Parse(condition.EndTime));
            // The property list is read once and reused for every set. Because the matching goes
            // by name, adding a public property to Row makes the loop try to fill it from a key of
            // the same name.
            var properties = typeof(Row).GetProperties();
            // One Row is made for each returned set, in the same order, so the result is an empty
            // array when no set comes back.
            var sets = query.Query(serials);
            var rows = new Row[sets.Length];
            for (var i = 0; i < sets.Length; i++)
            {
                // The alias is written before the copy loop. If a set has a non-null value under
                // the key 生产基地, that value overwrites the alias.
                rows[i] = new Row { 生产基地 = factoryAlias };
                foreach (var property in properties)
                {
                    // The set's indexer is looked up with the property name, so 组件编号 reads the key
                    // "组件编号". A key the set does not have is treated the same as a null value.
                    var value = sets[i][property.Name];
                    // Null values are skipped, which leaves the property null, or the alias in the
                    // case of 生产基地. Any other value is turned into text with Convert.ToString, and
                    // SetValue relies on every Row property being a string.
                    if (value != null) property.SetValue(rows[i], Convert.ToString(value));
                }
            }
            return rows;
        }

        /// <summary>
        /// Carries the request fields that the base helper fills and hands to the private Standard
        /// method. WorkOrders and Serials are arrays, and the remaining filters are single strings.
        /// </summary>
        public sealed class Condition
        {
            public String Profile { get; set; }
            public String[] WorkOrders { get; set; }
            public String SerialStatus { get; set; }
            public String SerialBegin { get; set; }
            public String SerialEnd { get; set; }
            public String ProcessCode { get; set; }

            public String[] Serials { get; set; }
            public String BeginTime { get; set; }
            public String EndTime { get; set; }
        }

        /// <summary>
        /// Each property name is at the same time a report column and the key read from the data
        /// set. Renaming a property therefore changes which value it receives. A property with no
        /// matching key stays null, except 生产基地, which keeps the factory alias.
        /// </summary>
        public class Row
        {
            public string 生产基地 { get; set; }
            public string 组件编号 { get; set; }
            public string 托盘号 { get; set; }
            public string 柜号 { get; set; }
            public string 车间编号 { get; set; }
            public string 组件状态 { get; set; }
            public string 焊接日期 { get; set; }
            public string 焊接机台编号 { get; set; }
            public string 焊接机台名称 { get; set; }
            public string 焊接人员编号 { get; set; }
            public string 焊接操作人员 { get; set; }
            public string 焊接操作班次 { get; set; }
            public string 电池片效率 { get; set; }
            public string 虚拟id { get; set; }
            public string 叠层日期 { get; set; }
            public string 叠层机台编号 { get; set; }
            public string 叠层机台名称 { get; set; }
            public string 叠层人员编号 { get; set; }
            public string 叠层操作人员 { get; set; }
            public string 叠层操作班次 { get; set; }
            public string 前EL测试日期 { get; set; }
            public string 前EL机台编号 { get; set; }
            public string 前EL机台名称 { get; set; }
            public string 前EL人员编号 { get; set; }
            public string 前EL操作人员 { get; set; }
            public string 前EL测试结果 { get; set; }
            public string 层压日期 { get; set; }
            public string 层压机台编号 { get; set; }
            public string 层压机台名称 { get; set; }
            public string 层压机位置 { get; set; }
            public string 层压人员编号 { get; set; }
            public string 层压操作人员 { get; set; }
            public string 层压操作班次 { get; set; }
            public string 层压后检验日期 { get; set; }
            public string 层压后检验人员编号 { get; set; }
            public string 层压后检验操作人员 { get; set; }
            public string 层压后检验操作班次 { get; set; }
            public string 装框日期 { get; set; }
            public string 装框机台编号 { get; set; }
            public string 装框机台名称 { get; set; }
            public string 装框人员编号 { get; set; }
            public string 装框操作人员 { get; set; }
            public string 装框操作班次 { get; set; }
            public string 接线盒拍照时间 { get; set; }
            public string 固化时间 { get; set; }

            public string 进料时间 { get; set; }
            public string 出料时间 { get; set; }

            public string 固化线别 { get; set; }

            public string 清洗日期 { get; set; }
            public string 清洗机台编号 { get; set; }
            public string 清洗机台名称 { get; set; }
            public string 清洗人员编号 { get; set; }
            public string 清洗操作人员 { get; set; }
            public string 清洗操作班次 { get; set; }
            public string IV测试日期 { get; set; }
            public string IV机台编号 { get; set; }

            public string IV机台名称 { get; set; }

            public string 功率挡位 { get; set; }
            public string 测试功率 { get; set; }
            public string 标准功率 { get; set; }
            public string 功率损失 { get; set; }
            public string 短路电压 { get; set; }
            public string 短路电流 { get; set; }
            public string 工作电压 { get; set; }
            public string 测试电流 { get; set; }
            public string FF { get; set; }
            public string EFF { get; set; }
            public string 环境温度 { get; set; }
            public string 组件温度 { get; set; }
            public string 绝缘耐压 { get; set; }

            public string 后EL测试日期 { get; set; }
            public string 后EL机台编号 { get; set; }
            public string 后EL机台名称 { get; set; }

            public string 后EL测试结果 { get; set; }

            public string 全检日期 { get; set; }
            public string 全检机台编号 { get; set; }
            public string 全检机台名称 { get; set; }
            public string 全检人员编号 { get; set; }
            public string 全检操作人员 { get; set; }
            public string 全检结果 { get; set; }

            public string 工单类型 { get; set; }
            public string 工单号 { get; set; }
            public string 客户名称 { get; set; }

            public string 发货客户 { get; set; }


            public string 片源批号 { get; set; }
            public string 片源厂商 { get; set; }
            public string 片源颜色 { get; set; }
            public string 片源档位 { get; set; }
            public string 电池尺寸 { get; set; }
            public string 分选操作人员 { get; set; }

            public string 片源规格 { get; set; }
            public string 片源用量 { get; set; }
            public string 单片功率 { get; set; }
            public string 电池种类 { get; set; }
            public string 助焊剂厂商 { get; set; }
            public string 助焊剂批号 { get; set; }
            public string 助焊剂型号 { get; set; }
            public string 焊带互联条厂商 { get; set; }
            public string 焊带互联条批号 { get; set; }
            public string 焊带互联条型号 { get; set; }
            public string 高透EVA规格 { get; set; }
            public string 高透EVA批号 { get; set; }
            public string 高透EVA厂商 { get; set; }
            public string EPE批号 { get; set; }
            public string EPE型号 { get; set; }
            public string EPE厂商 { get; set; }
            public string 玻璃厂商 { get; set; }
            public string 玻璃规格 { get; set; }
            public string 玻璃批号 { get; set; }
            public string 汇流条厂商 { get; set; }
            public string 汇流条规格 { get; set; }
            public string 普通EVA厂商 { get; set; }
            public string 普通EVA规格 { get; set; }
            public string 普通EVA批号 { get; set; }
            public string 背板厂商 { get; set; }
            public string 背板规格 { get; set; }
            public string 背板批号 { get; set; }
            public string 汇流条批号 { get; set; }
            public string 线盒厂商 { get; set; }
            public string 线盒规格 { get; set; }
            public string 线盒批号 { get; set; }
            public string 线盒胶厂商 { get; set; }
            public string 线盒胶批号 { get; set; }


            public string 型材厂商 { get; set; }
            public string 型材规格 { get; set; }
            public string 型材批号 { get; set; }
            public string 型材胶厂商 { get; set; }
            public string 型材胶批号 { get; set; }
            public string A胶批号 { get; set; }
            public string A胶型号 { get; set; }
            public string A胶厂商 { get; set; }
            public string B胶批号 { get; set; }
            public string B胶型号 { get; set; }
            public string B胶厂商 { get; set; }
            public string 白色EVA批号 { get; set; }
            public string 白色EVA型号 { get; set; }
            public string 白色EVA厂商 { get; set; }
            public string 高透POE批号 { get; set; }
            public string 高透POE型号 { get; set; }
            public string 高透POE厂商 { get; set; }
            public string 高截止POE批号 { get; set; }
            public string 高截止POE型号 { get; set; }
            public string 高截止POE厂商 { get; set; }
            public string 高截止EVA批号 { get; set; }
            public string 高截止EVA型号 { get; set; }
            public string 高截止EVA厂商 { get; set; }
            public string 高透EVA5批号 { get; set; }
            public string 高透EVA5型号 { get; set; }
            public string 高透EVA5厂商 { get; set; }
            public string 正面玻璃批号 { get; set; }
            public string 正面玻璃型号 { get; set; }
            public string 正面玻璃厂商 { get; set; }
            public string 背面玻璃批号 { get; set; }
            public string 背面玻璃型号 { get; set; }
            public string 背面玻璃厂商 { get; set; }
            public string 绝缘条批号 { get; set; }
            public string 绝缘条型号 { get; set; }
            public string 绝缘条厂商 { get; set; }
            public string 短边框批号 { get; set; }
            public string 短边框型号 { get; set; }
            public string 短边框厂商 { get; set; }
            public string 连接器批号 { get; set; }
            public string 连接器型号 { get; set; }
            public string 连接器厂商 { get; set; }
            public string 灌封胶批号 { get; set; }
            public string 灌封胶型号 { get; set; }
            public string 灌封胶厂商 { get; set; }
            public string 密封胶批号 { get; set; }
            public string 密封胶型号 { get; set; }
            public string 密封胶厂商 { get; set; }
            public string 长型材批号 { get; set; }
            public string 长型材规格 { get; set; }
            public string 长型材厂商 { get; set; }
            public string 短型材批号 { get; set; }
            public string 短型材规格 { get; set; }
            public string 短型材厂商 { get; set; }
            public string 外观等级 { get; set; }
            public string EL等级 { get; set; }
            public string 最终等级 { get; set; }
            public string 层后检外观不良 { get; set; }
            public string EL不良 { get; set; }
            public string 是否被扣留过 { get; set; }
        }
    }

}
