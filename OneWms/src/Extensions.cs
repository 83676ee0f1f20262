/*
 * Creates finished-goods and raw-material warehouse services bound to a plant's database, writes
 * operation log rows, and provides small helpers for messages, text and enum labels. Both factory
 * methods work in the same order: they look up the profile's database, fail if it is missing, set
 * Source, Profile and Poly (plus Lang for finished goods), and call Init last. Log reports failure
 * as text and success as null.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using System;
using System.ComponentModel;
using System.Reflection;

namespace One.Wms
{
    /// <summary>仓库服务的创建、操作日志，以及访问器共用的小工具。</summary>
    public static class Extensions
    {
        #region 服务

        /// <summary>创建成品仓服务：连接厂区的成品仓数据库（WhDB）；未指定语言时提示文本用中文。</summary>
        public static TService NewWhService<TService>(this Service poly, string profile, OneLanguage lang = null) where TService : WhService, new()
        {
            if (poly == null) throw new ArgumentNullException(nameof(poly));
            var source = poly.WhDB(profile);
            // An unconfigured profile stops here with an exception naming the profile, so a
            // service is never returned without a database.
            if (source == null) throw new ArgumentException("厂区【" + profile + "】未配置成品仓数据库。");
            var service = new TService();
            service.Source = source;
            service.Profile = profile;
            service.Poly = poly;
            // Lang is never left null, even when the caller passes none.
            service.Lang = lang ?? new OneLanguage(null);
            // Init runs only after every property above is set, so it can rely on them.
            service.Init();
            return service;
        }

        /// <summary>创建原料仓服务：连接厂区的原料仓数据库（RmDB）。</summary>
        public static TService NewRmService<TService>(this Service poly, string profile) where TService : RmService, new()
        {
            if (poly == null) throw new ArgumentNullException(nameof(poly));
            var source = poly.RmDB(profile);
            if (source == null) throw new ArgumentException("厂区【" + profile + "】未配置原料仓数据库。");
            var service = new TService();
            service.Source = source;
            service.Profile = profile;
            service.Poly = poly;
            // Unlike NewWhService, no Lang is assigned before Init here.
            service.Init();
            return service;
        }

        #endregion

        #region 日志

        /// <summary>向 wh_model_log 写入一条操作日志，返回错误信息。</summary>
        public static string Log(IDbClient source, string profile, string model, string action, string head, string headKey, long status = 0, string value = null, string userKey = null)
        {
            // A missing database is reported as an error string, not an exception, which fits the
            // return contract.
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
            var error = source.Insert(log, null, true);
            // An empty error from Insert becomes null, so callers can treat null as success.
            return error.IsEmpty() ? null : error;
        }

        #endregion

        /// <summary>异常的消息，含内部异常的消息。</summary>
        public static string Message(Exception ex)
        {
            if (ex == null) return null;
            // The messages of the whole inner-exception chain are joined with spaces, so outer "A"
            // over inner "B" over inner "C" gives "A B C".
            return ex.InnerException == null ? ex.Message : ex.Message + " " + Message(ex.InnerException);
        }

        /// <summary>提示文本。</summary>
        public static string Text(this string text) => text;

        public static bool IsEmpty(string text) => TextUtility.IsEmpty(text);

        public static long Stamp(DateTime value) => ClockUtility.Stamp(value);

        /// <summary>枚举值的 [Description]，没有时为其名称。</summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null) return null;
            // The field is found by the value's ToString name. An undefined number has no such
            // field, so GetField returns null and the method falls back to ToString.
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>(false);
            return description == null ? value.ToString() : description.Description;
        }
    }
}
