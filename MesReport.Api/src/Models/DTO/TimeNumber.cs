namespace Warehouse.Models.DTO
{
    /// <summary>
    /// Element of Response.TimePass and TimeBadPass; nothing fills these lists yet.
    /// </summary>
    public class TimeNumber
    {
    }
}
