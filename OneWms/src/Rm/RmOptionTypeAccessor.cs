/*
 * Reads the rows of rm_options_type where _flag is 1 as ROptionsType objects through the base
 * accessor's Query, optionally narrowed by a substring match on Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.Source;

namespace One.Wms.Rm
{
    public class RmOptionTypeAccessor : RmAccessorBase
    {
        public RmOptionTypeAccessor(string profile, OneLanguage lang) : base(profile, lang)
        {
        }

        public RmOptionTypeAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang)
        {
        }

        public List<ROptionsType> GetTypePage(string name)
        {
            var strSql = @"  SELECT _key Id , Name FROM rm_options_type where _flag = 1 ";

            if (!string.IsNullOrEmpty(name))
            {
                // Doubling single quotes keeps the name inside the SQL literal; a null or empty
                // name skips this filter and returns every flagged row.
                strSql += @" and Name like '%" + name.Replace("'", "''") + "%'";
            }

            using (var rd = Query(strSql))
            {
                return rd.Fill<ROptionsType>().ToList();
            }

        }
    }

}
