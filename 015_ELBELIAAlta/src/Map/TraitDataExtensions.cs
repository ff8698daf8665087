/*
 * Turns a possibly null TraitData into T?: null input gives null, otherwise Value is cast to T?.
 */
namespace ELBELIA.Alta.Map
{
    public static class TraitDataExtensions
    {
        public static T? ToNullable<T>(this TraitData traitData) where T : struct
        {
            if (traitData == null)
            {
                return null;
            }

            return (T?)traitData.Value;
        }
    }
}
