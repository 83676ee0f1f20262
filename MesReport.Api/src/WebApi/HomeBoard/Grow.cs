/*
 * Names three trend states, unchanged, rising and falling, numbered 0, 1 and 2.
 */
namespace Warehouse.WebApi.HomeBoard
{
    public enum Grow
    {
        不动 = 0,
        上升 = 1,
        下降 = 2,
    }
}
