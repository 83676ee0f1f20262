/*
 * Describes report templates in two forms: Template, the stored row with availability, batch and
 * condition form, and TemplateAttribute, the marker placed on report classes.
 * TemplateAttribute.Enumerate scans every loaded assembly once for non-abstract classes that carry
 * the marker and derive from TemplateBase, records each class on its attribute, and caches the
 * result. Runner keys its template lookup on the attribute Name, and Service turns attributes into
 * Template rows through ToTemplate.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report
{
    /// <summary>
    /// 报表模板。
    /// </summary>
    [Apewer.Caption("报表模板")]
    [Table("_report_template", "mes_group")]
    public class Template : RecordBase, IToJson
    {
        /// <summary>
        /// 更新批次。
        /// </summary>
        [Apewer.Caption("更新批次")]
        [Column("_batch", ColumnType.NVarChar191, 191)]
        public long Batch { get; set; }

        /// <summary>
        /// 此模板可用。
        /// </summary>
        [Apewer.Caption("此模板可用")]
        [Column("_available", ColumnType.NVarChar191, 191)]
        public long Available { get; set; }

        /// <summary>
        /// 模板名称。
        /// </summary>
        [Apewer.Caption("模板名称")]
        [Column("_name", ColumnType.NVarChar191, 191)]
        public string Name { get; set; }

        /// <summary>
        /// 实现模板的类型。
        /// </summary>
        [Apewer.Caption("实现模板的类型")]
        [Column("_type", ColumnType.NVarChar191, 191)]
        public string Type { get; set; }

        /// <summary>
        /// 模板的 Web 路径。
        /// </summary>
        [Apewer.Caption("模板的 Web 路径")]
        [Column("url_path", ColumnType.NText, 191)]
        public string UrlPath { get; set; }

        /// <summary>
        /// 模板的条件表单。
        /// </summary>
        [Apewer.Caption("模板的条件表单")]
        [Column("condition_form", ColumnType.NText, 191)]
        public string ConditionForm { get; set; }

        public override string ToString()
        {
            // A null Name or UrlPath is concatenated as empty text.
            return Name + ", URL = " + UrlPath;
        }

        /// <summary>
        /// 生成 Json 数据。
        /// </summary>
        public Json ToJson()
        {
            // Leaves out the condition form, which ToWholeJson adds.
            return new Json()
            {
                ["name"] = Name,
                ["type"] = Type,
                ["urlPath"] = UrlPath
            };
        }

        /// <summary>
        /// 生成 Json 数据。
        /// </summary>
        public Json ToWholeJson()
        {
            var retval = new Json();
            retval["name"] = Name;
            retval["type"] = Type;
            retval["urlPath"] = UrlPath;
            // ConditionForm holds JSON text. It is added only when the parsed Json tests true;
            // otherwise the property is left out.
            var form = Json.From(ConditionForm);
            if (form) {
                retval.SetProperty("conditionForm", form);
            }
            return retval;
        }
    }

    /// <summary>
    /// 表示一个报表模板。
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class TemplateAttribute : Attribute, IToJson
    {
        /// <summary>
        /// 获取模板的名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 获取模板的 Web 路径。
        /// </summary>
        public string UrlPath { get; private set; }

        /// <summary>
        /// 获取一个值，指示此模板是否可用。
        /// </summary>
        public bool Available { get; private set; }


        /// <summary>
        /// 获取模板的实现类型。
        /// </summary>
        public Type Type { get; private set; }


        /// <summary>
        /// 初始化新 TemplateAttribute 类的实例。
        /// </summary>
        /// <param name="name">任务的名称。</param>
        /// <param name="urlPath">任务的 Web 路径。</param>
        public TemplateAttribute(string name, string urlPath = null)
        {
            // An empty or null name throws ArgumentNullException, so every constructed attribute
            // has a name.
            if (name.IsEmpty())
            {
                throw new ArgumentNullException("name");
            }
            Name = name;
            UrlPath = urlPath;
        }


        /// <summary>
        /// 获取模板实现类型的实例。
        /// </summary>
        internal object Instance()
        {
            // Type is set only by Enumerate. An attribute it has not assigned has no type and
            // gives null.
            if (Type == null)
            {
                return null;
            }
            return Activator.CreateInstance(Type);
        }

        /// <summary>
        /// 获取 JSON 数据。
        /// </summary>
        public Json ToJson()
        {
            var retval = Json.NewObject();
            retval.SetProperty("name", Name);
            if (Type == null)
            {
                // Without a type, the property is written with no value.
                retval.SetProperty("type");
            }
            else
            {
                retval.SetProperty("type", Type.FullName);
            }
            return retval;
        }

        /// <summary>
        /// 将任务函数转换为任务模板对象。
        /// </summary>
        public Template ToTemplate()
        {
            var template = new Template();
            // Becomes the class's full name, or null when Enumerate has not assigned a type.
            template.Type = Type?.FullName;
            template.Name = Name;
            template.UrlPath = UrlPath;
            return template;
        }

        #region Statics

        /// <summary>
        /// Filled on the first Enumerate call and never cleared.
        /// </summary>
        private static TemplateAttribute[] _cached;

        /// <summary>
        /// 从当前程序集中扫描并获取所有可用的任务函数。
        /// </summary>
        public static TemplateAttribute[] Enumerate()
        {
            if (_cached == null) {
                var result = new List<TemplateAttribute>(1000);
                var names = new List<string>(1000);

                // 匹配报表模板类。
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                var baseType = typeof(TemplateBase);
                foreach (var assembly in assemblies) {
                    foreach (var type in RuntimeUtility.GetTypes(assembly)) {
                        // Abstract types and non-class types are passed over before the attribute
                        // is read.
                        if (type.IsClass && !type.IsAbstract) {
                            var ta = RuntimeUtility.GetAttribute<TemplateAttribute>(type, false);
                            if (ta != null) {
                                // Controller 名字不能冲突。
                                if (!ta.Name.IsEmpty() && !names.Contains(ta.Name)) {
                                    // 报表模板类必须继承自 TemplateBase。
                                    if (baseType.IsAssignableFrom(type)) {
                                        // When two classes share a name, the first one met in
                                        // assembly and type order is kept and later ones are
                                        // ignored. A marked class that does not derive from
                                        // TemplateBase is skipped without reserving its name.
                                        ta.Type = type;
                                        result.Add(ta);
                                        names.Add(ta.Name);
                                    }
                                }
                            }
                        }
                    }
                }
                // The list is cached after the first scan, so assemblies loaded later are not
                // picked up.
                _cached = result.ToArray();
            }
            // Callers get a new array each time, so changing it leaves the cache intact, but the
            // attribute objects inside are the same instances.
            var array = new TemplateAttribute[_cached.Length];
            _cached.CopyTo(array, 0);
            return array;
        }

        #endregion
    }
}
