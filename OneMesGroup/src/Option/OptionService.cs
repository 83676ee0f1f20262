/*
 * Queries option data through the Dao of ServiceBase. It lists defect groups with an optional
 * enabled filter, and lists the enabled options of one group from option_source.
 */
using Apewer.Source;
using One.MesFactory;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Option
{

    /// <summary>选项服务：选项源、最终等级与不良大类。</summary>
    public class OptionService : ServiceBase<OptionAccessor>
    {

        public OptionService() { }

        /// <summary>
        /// Wraps the given client in a new OptionAccessor and passes it to the base.
        /// </summary>
        public OptionService(IDbClient source) : base(new OptionAccessor(source)) { }

        /// <summary>列出不良大类；enabled 为 true 时只列出启用的。</summary>
        public DefectGroup[] ListDefectGroup(bool enabled)
        {
            // With enabled true the text ends " where _flag = 1 and enabled = 1"; with false only
            // the _flag filter remains.
            var sql = "select * from " + Table<DefectGroup>() + " where _flag = 1" + (enabled ? " and enabled = 1" : "");
            return Dao.Query<DefectGroup>(sql);
        }

        /// <summary>列出指定分组中启用的选项。</summary>
        public List<OptionBaseResponse> GetGroupListByGroup(string groupCode)
        {
            // Columns are aliased to Code and Desc to match OptionBaseResponse; the group code is
            // bound as @group instead of being concatenated into the text.
            var sql = "select code Code, description as 'Desc' from option_source where _flag = 1 and enabled = 1 and group_code = @group order by code";
            return Dao.Query<OptionBaseResponse>(sql, new { group = groupCode }).ToList();
        }

    }

}
