/*
 * Plain request, wrapper and table-mapped types used by the warehouse service.
 */
using Apewer.Source;

namespace One.Wms.model
{
    [System.Serializable]
    public class logRequest
    {
        public string username { get; set; }

        public string password { get; set; }

        public string factoryid { get; set; }

        public string profile { get; set; }
    }

    /// <summary>
    /// AllProperties maps every public property as a column.
    /// </summary>
    [Table(AllProperties = true)]
    public class PathList
    {
        public string path { get; set; }
        public string _profile { get; set; }
    }

    [System.Serializable]
    public class RequestData<T>
    {
        public T data { get; set; }
    }

}
namespace One.Wms.model
{
    /// <summary>
    /// Extends RmCBatch with one extra key property.
    /// </summary>
    public class ChildrenBackSqlData : RmCBatch
    {
        public string ChilhKey { get; set; }
    }

}
