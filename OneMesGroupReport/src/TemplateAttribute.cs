namespace One.MesGroup.Report
{
    using System;

    /// <summary>
    /// 动态报表模块特征。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TemplateAttribute : Attribute
    {
        /// <summary>
        /// 初始化 <see cref="TemplateAttribute"/> 类的新实例。
        /// </summary>
        public TemplateAttribute(string name, string description = null)
        {
            // Name is the module name; no check is made here, so a null or empty name is stored as
            // given.
            Name = name;
            Description = description;
        }

        /// <summary>
        /// 获得模块名。
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 获得模块描述。
        /// </summary>
        public string Description { get; }
    }
}
