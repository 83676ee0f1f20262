/*
 * Queries raw-material task records from rm_task_record by handler, using the base TaskService for
 * source access.
 */
using Apewer.Source;
using One.MesGroup;
using System;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmTaskService : TaskService<RmTaskRecord>
    {
        public RmTaskService(IDbClient source, bool throwException = true) : base(source, throwException)
        {
        }

        public RmTaskRecord[] GetRmTasksByHandler(string handler , string profile)
        {
            // Only rows with _flag 1 and _stage 2 match; quotes are doubled, so a'b becomes a''b,
            // and the profile filter is added only when profile is non-empty.
            var sql = "select * from rm_task_record where _handler='" + EscapeText(handler) + "' and _flag = 1 and _stage = 2";
            if(profile.NotEmpty())
                sql += " and _profile = '"+ EscapeText(profile) + "'";
            return Source.Query(sql).Fill<RmTaskRecord>();
        }

        private static string EscapeText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
