/*
 * Lists option data for the sync tool, namely final-grade matching items and defect groups, each
 * read through an OptionService over the shared Poly source.
 */
using One.MesGroup.Option;
using One.MesGroup.Poly;
using Apewer.Web;

using A = One.MesGroup.Poly.Accessor;

namespace One.MesSync
{

    [Apewer.Api("Option")]
    public class OptionController : ControllerBase
    {

        /// <summary>
        /// A new OptionService is built on every access, so each action works with its own
        /// instance.
        /// </summary>
        OptionService Service
        {
            get
            {
                var db = Poly.Source;
                return new OptionService(db);
            }
        }

        [Apewer.Caption("列出最终等级的匹配关系的项")]
        public void ListOptionFinalGrade()
        {
            var list = Service.List<OptionFinalGrade>();
            Response.Set(list);
        }
        [Apewer.Caption("列出不良类型")]
        public void ListOptionDefectGroup()
        {
            var list = Service.ListDefectGroup(true);
            Response.Set(list);
        }
    }
}
