/*
 * Three button sizes: small, medium and large.
 */
namespace ELBELIA.Alta.Messaging
{
    public enum ButtonSize
    { Small, Medium, Large }
}
