using Apewer;
using Apewer.Source;
using System;
using System.ComponentModel;
using System.Reflection;

namespace One.Wms
{
    /// <summary>The operation log of the finished-goods warehouse, and the text of its status values.</summary>
    public static class WhExtensions
    {
        /// <summary>Writes one row to wh_model_log; returns the error text, or null.</summary>
        public static string Log(IDbClient source, string profile, string model, string action, string head, string headKey, long status = 0, string value = null, string userKey = null)
        {
            if (source == null) return "数据库无效。";
            var log = new WhModelLog
            {
                Profile = profile,
                Model = model,
                Action = action,
                Head = head,
                HeadKey = headKey,
                Status = status,
                Value = value,
                UserKey = userKey,
            };
            log.ResetKey();
            log.Created = DateTime.Now.Stamp();
            log.Updated = log.Created;
            var error = source.Insert(log, null, true);
            return error.IsEmpty() ? null : error;
        }

        /// <summary>The [Description] of an enum value, or its name where it has none.</summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null) return null;
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>(false);
            return description == null ? value.ToString() : description.Description;
        }
    }
}
