using System;

namespace One.MesGroup.Open.Models.ListFactory
{
    // ---------- [类型] ----------

    /// <summary>
    /// 工厂。
    /// </summary>
    [Serializable]
    public class Factory
    {

        /// <summary>
        /// 获取工厂代码。
        /// </summary>
        public String Profile { get; set; }

        /// <summary>
        /// 获取工厂名称。
        /// </summary>
        public String Alias { get; set; }
    }

    // ---------- [Request/Response] ----------

    /// <summary>
    /// <para>Factory</para>
    /// <para>工厂列表</para>
    /// </summary>
    [Serializable]
    public class Response : ResponseBase
    {
        /// <summary>
        /// 工厂列表。
        /// </summary>
        public Factory[] Factories { get; set; }

    }

}
