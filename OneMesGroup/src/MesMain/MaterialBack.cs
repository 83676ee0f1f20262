namespace One.MesMain
{

    /// <summary>MES 退料记录（表 MaterialBack），只用于判断记录是否存在。</summary>
    public class MaterialBack
    {
    }

}
