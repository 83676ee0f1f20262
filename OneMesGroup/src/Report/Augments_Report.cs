/*
 * Metadata that lets reports describe themselves by reflection. Column.Reflect turns a row type's
 * public properties into display columns, reading Hidden, Width, Caption and Lang attributes,
 * while ConditionForm.Parse turns a condition type's properties into form items that carry their
 * Lang, ConditionOption and ConditionDateTime attributes. The option attributes and their preset
 * subclasses hold fixed field names, and ConditionDateTime can have its bounds filled from default
 * values of sibling properties. Config keeps two condition strings in the server's Report
 * configuration section.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report
{
    /// <summary>表示一个列信息。</summary>
    [Serializable]
    public sealed class Column
    {

        /// <summary>初始化 Column 类的新实例。</summary>
        public Column()
        {
        }

        /// <summary>初始化 Column 类的新实例。</summary>
        /// <param name="field">列字段。</param>
        /// <param name="langID">翻译 ID。</param>
        /// <param name="title">列标题。</param>
        /// <param name="width">列宽度。</param>
        public Column(string field, int langID, string title, int width = 0)
        {
            Field = TextUtility.Camel(field);
            LangID = langID;
            Title = title;
            Width = width;
        }

        /// <summary>获取或设置列字段。</summary>
        public string Field { get; set; }

        /// <summary>获取或设置列宽度。</summary>
        public int Width { get; set; }

        /// <summary>获取或设置列标题。</summary>
        public string Title { get; set; }

        /// <summary>获取或设置多语言翻译 ID。</summary>
        public int LangID { get; set; }

        /// <summary>从指定类型创建一组 Column 实例。</summary>
        public static Column[] Reflect<T>() where T : class, new()
        {
            // Properties marked Hidden are skipped entirely; the rest become columns in the order
            // reflection returns them.
            var iProperties = typeof(T).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
            var iColumns = new List<Column>(iProperties.Length);
            foreach (var iProperty in iProperties)
            {
                var iHidden = iProperty.GetAttribute<HiddenAttribute>();
                if (iHidden != null) continue;

                var iField = TextUtility.Camel(iProperty.Name);
                var iTitle = (string)null;
                var iWidth = 0;
                var iWidthAttribute = iProperty.GetAttribute<WidthAttribute>();
                if (iWidthAttribute != null) iWidth = iWidthAttribute.Value;
                // A missing Width attribute or a value below 1 falls back to the preset width for
                // the property's type.
                if (iWidth < 1) iWidth = WidthAttribute.GetPresetWidth(iProperty.PropertyType);
                // Title precedence is Caption, then the Lang default, then the property name; a
                // property Amount carrying only Lang(5, "金额") gets title 金额 and LangID 5, while
                // one with no attributes gets title Amount and LangID 0.
                var iCaption = iProperty.GetAttribute<CaptionAttribute>();
                if (iCaption != null && iCaption.Title.NotEmpty()) iTitle = iCaption.Title;

                var iLangID = 0;
                var iLangAttribute = iProperty.GetAttribute<LangAttribute>();
                if (iLangAttribute != null)
                {
                    iLangID = iLangAttribute.Id;
                    if (iTitle.IsEmpty()) iTitle = iLangAttribute.Default;
                }

                if (iTitle.IsEmpty()) iTitle = iProperty.Name;

                iColumns.Add(new Column(iField, iLangID, iTitle, iWidth));
            }
            return iColumns.ToArray();
        }
    }

    /// <summary>
    /// Describes a date-time condition: MinProperty and MaxProperty name sibling properties whose
    /// default values ConditionForm.Parse copies into MinValue and MaxValue, and ToJson sends only
    /// the format, the two values and HideNow.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ConditionDateTimeAttribute : Attribute, IToJson
    {

        /// <summary>时间格式。</summary>
        public string TimeFormat { get; set; }

        /// <summary>最小值。</summary>
        public string MinProperty { get; set; }

        /// <summary>最大值。</summary>
        public string MaxProperty { get; set; }

        public bool HideNow { get; set; }
        /// <summary>最小值。</summary>
        public string MinValue { get; set; }

        /// <summary>最大值。</summary>
        public string MaxValue { get; set; }

        /// <summary>
        /// Sets both bounds directly, replacing whatever Parse may have copied from the named
        /// properties.
        /// </summary>
        public void SetRange(string min, string max)
        {
            MinValue = min;
            MaxValue = max;
        }

        public Json ToJson()
        {
            return Json.From(new { TimeFormat, MinValue, MaxValue, HideNow });
        }
    }

    /// <summary>提供用于查询条件的表单信息。</summary>
    public sealed class ConditionForm
    {

        /// <summary>查询条件类型。</summary>
        public string ConditionType { get; set; }

        /// <summary>表单条目。</summary>
        public ConditionFormItem[] Items { get; set; }

        /// <summary>解析查询条件返回查询条件表单。</summary>
        public static ConditionForm Parse<TCondition>() where TCondition : class
        {
            return Parse(typeof(TCondition));
        }

        /// <summary>解析查询条件返回查询条件表单。</summary>
        public static ConditionForm Parse(Type conditionType)
        {
            // Only reference types are accepted; a null type or a value type throws before any
            // reflection.
            if (conditionType == null) throw new ArgumentNullException(nameof(conditionType));
            if (conditionType.IsValueType) throw new ArgumentException("类型不能为值类型。", nameof(conditionType));

            var iItems = new List<ConditionFormItem>();
            // Only public instance properties are read; unlike Column.Reflect, hidden ones stay in
            // the form with Hidden set, and Index counts every property, hidden ones included.
            var iProperties = conditionType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.SetProperty);
            var iIndex = 0;
            foreach (var iProperty in iProperties)
            {
                var iHidden = iProperty.GetAttribute<HiddenAttribute>();
                var iLang = iProperty.GetAttribute<LangAttribute>();
                var iOption = iProperty.GetAttribute<ConditionOptionAttribute>();
                var iDateTime = iProperty.GetAttribute<ConditionDateTimeAttribute>();


                if (iDateTime != null)
                {
                    // Any failure here, such as a type with no public parameterless constructor,
                    // is swallowed and the item is still added with the attribute as it stood.
                    try
                    {
                        // A fresh instance is built so the named Max and Min properties yield
                        // their initial values; DateTime values are written as yyyy-MM-dd HH:mm:ss
                        // and anything else with ToString, while a null value or a missing
                        // property leaves the bound unchanged.
                        var iInstance = Activator.CreateInstance(conditionType);
                        if (iDateTime.MaxProperty.NotEmpty())
                        {
                            var iWith = conditionType.GetProperty(iDateTime.MaxProperty, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
                            if (iWith != null)
                            {
                                var iPropertyValue = iWith.Get(iInstance);
                                if (iPropertyValue != null) iDateTime.MaxValue = iPropertyValue is DateTime ? ((DateTime)iPropertyValue).ToString("yyyy-MM-dd HH:mm:ss") : iPropertyValue.ToString();
                            }
                        }
                        if (iDateTime.MinProperty.NotEmpty())
                        {
                            var iWith = conditionType.GetProperty(iDateTime.MinProperty, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
                            if (iWith != null)
                            {
                                var iPropertyValue = iWith.Get(iInstance);
                                if (iPropertyValue != null) iDateTime.MinValue = iPropertyValue is DateTime ? ((DateTime)iPropertyValue).ToString("yyyy-MM-dd HH:mm:ss") : iPropertyValue.ToString();
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                var iType = iProperty.PropertyType;
                // Nullable DateTime is reported as DateTime, so Type reads "DateTime" for both;
                // other types keep their short name such as "String" or "Int32".
                if (iType.Equals(typeof(DateTime?))) iType = typeof(DateTime);

                iItems.Add(new ConditionFormItem { Index = iIndex, Hidden = iHidden != null, Name = iProperty.Name, Type = iType.Name, Lang = iLang, Option = iOption, DateTime = iDateTime });
                iIndex++;
            }

            // ConditionType holds the full type name including namespace.
            return new ConditionForm { ConditionType = conditionType.FullName, Items = iItems.ToArray() };
        }
    }

    /// <summary>
    /// One form entry; Lang, Option and DateTime hold the attribute objects found on the property,
    /// or null when absent.
    /// </summary>
    public class ConditionFormItem
    {

        public int Index { get; set; }

        public bool Hidden { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public LangAttribute Lang { get; set; }

        public ConditionOptionAttribute Option { get; set; }
        public ConditionDateTimeAttribute DateTime { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConditionOptionAttribute : Attribute, IToJson
    {

        /// <summary>
        /// Parent and LinkField take a single property name from the constructor, while the Parents
        /// and LinkFields arrays are set only through their properties; ToJson sends all of them
        /// together.
        /// </summary>
        public ConditionOptionAttribute(string field, string name, string value, string parent = null, string linkField = null, bool icbFilter = false)
        {
            Field = field;
            Name = name;
            Value = value;
            Parent = parent;
            LinkField = linkField;
            IcbFilter = icbFilter;
        }

        public string Field { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }


        /// <summary>父级统计条件属性名称。</summary>
        public string Parent { get; set; }

        /// <summary>联动统计条件属性名称。</summary>
        public string LinkField { get; set; }

        /// <summary>父级统计条件属性名称。</summary>
        public string[] Parents { get; set; }

        /// <summary>联动统计条件属性名称。</summary>
        public string[] LinkFields { get; set; }

        public bool IcbFilter { get; set; }

        public Json ToJson() => Json.From(new { Field, Name, Value, Parent, LinkField, Parents, LinkFields, IcbFilter });
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConditionProcessAttribute : ConditionOptionAttribute
    {


        /// <summary>
        /// Preset option fixed to tracingProcess with desc as Name and code as Value; no parent or
        /// link is set.
        /// </summary>
        public ConditionProcessAttribute() : base("tracingProcess", "desc", "code")
        {
        }
    }


    /// <summary>
    /// Preset option fixed to factoriesTree with alias as Name and profile as Value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConditionProfileAttribute : ConditionOptionAttribute
    {

        /// <summary>初始化 ConditionProfileAttribute 类的新实例。</summary>
        public ConditionProfileAttribute() : base("factoriesTree", "alias", "profile")
        {
        }
    }


    /// <summary>多语言翻译信息。</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class LangAttribute : Attribute, IToJson
    {

        /// <summary>初始化 LangAttribute 类的新实例。</summary>
        public LangAttribute(int id, string @default)
        {
            // The single-argument constructor sets Id to 0, the same LangID Column.Reflect uses
            // when a property has no Lang attribute.
            Id = id;
            Default = @default;
        }

        /// <summary>初始化 LangAttribute 类的新实例。</summary>
        public LangAttribute(string @default) : this(0, @default)
        {
        }

        /// <summary>翻译 ID。</summary>
        public int Id { get; set; }

        /// <summary>默认文本。</summary>
        public string Default { get; set; }

        public Json ToJson() => Json.From(new { Id, Default });
    }


    /// <summary>报表服务配置。</summary>
    public static class Config
    {

        /// <summary>
        /// Each read and write goes straight to Server.Service under section Report and key
        /// CommonConditions; nothing is cached here.
        /// </summary>
        public static string CommonConditions
        {
            get => Server.Service.GetConfig("Report", "CommonConditions");
            set => Server.Service.SetConfig("Report", "CommonConditions", value);
        }

        public static string MesBatchConditions
        {
            // Same pattern for MesBatchConditions in the Report section.
            get => Server.Service.GetConfig("Report", "MesBatchConditions");
            set => Server.Service.SetConfig("Report", "MesBatchConditions", value);
        }

    }
}
