/*
 * Reads one page of option records joined to their groups, filtered by enabled state and an
 * optional description substring, and returns them with the total match count. One where clause is
 * built once and shared by the count query and the paged select, so both apply the same filter.
 */
using Apewer;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace One.MesGroup.Option
{
    public class OptionAccessor : AccessorBase
    {
        /// <summary>
        /// Receives the single Cnt column of the count query.
        /// </summary>
        private class CountRow
        {
            public int Cnt { get; set; }
        }

        public OptionAccessor() : base() { }

        public OptionAccessor(Apewer.Source.IDbClient source) : base(source) { }

        public PagedResult<OptionResponse> GetOptionList(bool isActive, string desc, int pageIndex, int pageSize)
        {
            var whereClause = new StringBuilder();
            // Because b is left-joined, requiring b._flag = 1 also drops options with no matching
            // group.
            whereClause.Append(@" where a._flag = 1 and b._flag = 1 ");

            whereClause.Append(isActive ? " and a.enabled = 1 " : " and a.enabled = 0 ");

            // The description goes in as a bound parameter wrapped in % wildcards, not as text in
            // the SQL.
            var hasDesc = desc.NotEmpty();
            if (hasDesc)
            {
                whereClause.Append(" and a.description like @desc ");
            }

            // A page index below 1 becomes 1, and a page size below 1 becomes 20.
            if (pageIndex < 1)
            {
                pageIndex = 1;
            }

            if (pageSize < 1)
            {
                pageSize = 20;
            }

            var sqlCount = "select count(*) as Cnt from option_source a " +
                "left join option_source_group b on a.group_code = b.code " + whereClause;
            var countRow = hasDesc ? Source.Query<CountRow>(sqlCount, new { desc = $"%{desc}%" }) : Source.Query<CountRow>(sqlCount);
            // An empty result gives a total of 0.
            var count = countRow.Length > 0 ? countRow[0].Cnt : 0;

            // 分页
            var sqlOption = @"select a.code Code,a.description as 'Desc',a.group_code GroupCode,b.description GroupDesc,
                  a._created CreateTime,(a.creator_id + '|' + a.creator) as Creator, a.enabled ActiveFlag
                  from option_source a
                  left join option_source_group b on a.group_code = b.code " + whereClause +
             " order by b.code asc,a._created desc offset " + ((pageIndex - 1) * pageSize) + " row fetch next " + pageSize + " row only";

            // The offset is (pageIndex - 1) * pageSize, so page 3 with size 20 skips 40 rows and
            // fetches the next 20.
            var lstOption = (hasDesc ? Source.Query<OptionResponse>(sqlOption, new { desc = $"%{desc}%" }) : Source.Query<OptionResponse>(sqlOption)).ToList();

            var pagedResult = new PagedResult<OptionResponse>
            {
                List = lstOption,
                Total = count
            }; ;

            return pagedResult;
        }
    }
}
