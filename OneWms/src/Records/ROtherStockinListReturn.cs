namespace One.Wms
{
    /// <summary>The rows of the return list: the same columns as ROtherStockinList.</summary>
    public class ROtherStockinListReturn : ROtherStockinList
    {
    }
}
