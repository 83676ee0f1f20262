/*
 * Declares a contract computing a destination member's value from the source, the destination, the
 * current member value and the mapping context.
 */
namespace AutoMapper
{
    [System.Obsolete]
    public interface IValueResolver<in TSource, in TDestination, TDestMember>
    {
        [System.Obsolete]
        TDestMember Resolve(TSource source, TDestination destination, TDestMember destMember, ResolutionContext context);
    }
}
