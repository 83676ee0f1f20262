using Apewer;
using Apewer.Source;
using Apewer.Text;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Accessor;
using One.MesGroup.Hr;

namespace One.Wms.Rm
{
	/// <summary>
	/// 原辅料明细（辅助）
	/// </summary>
	public partial class RmMaterialService : ServiceBase
	{
	}
}
