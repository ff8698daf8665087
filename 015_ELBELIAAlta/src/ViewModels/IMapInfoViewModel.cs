/*
 * Declares an interface with no members, which classes can implement without adding code.
 */
namespace ELBELIA.Alta.ViewModels
{
    public interface IMapInfoViewModel
    {
    }
}
