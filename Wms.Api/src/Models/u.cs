/*
 * Pairs a title with a value, each of its own type. The constructor sets both, and both stay
 * writable afterward.
 */
namespace One.Wms.Web
{
    /// <summary>筛选项：标题和值。</summary>
    public class u<TTitle, TValue>
    {
        public u(TTitle title, TValue value)
        {
            this.title = title;
            this.value = value;
        }

        public TTitle title { get; set; }

        public TValue value { get; set; }
    }
}
