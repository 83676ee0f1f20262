using One.MesGroup.Server;

namespace One.MesGroup.Menu
{
    /// <summary>
    /// 厂区库位信息
    /// </summary>
    public class FactoryWarehouse
    {
        /// <summary>
        /// id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// name
        /// </summary>
        public string Name { get; set; }
    }
}
