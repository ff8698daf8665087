/*
 * A mutable pair of strings, filled either through the two-argument constructor or by setting Key
 * and Value.
 */
namespace ELBELIA.Alta
{
    public class KeyValuePair
    {
        public KeyValuePair()
        {
        }

        public KeyValuePair(string n_key, string n_value)
        {
            Key = n_key;
            Value = n_value;
        }

        public string? Key { get; set; }

        public string? Value { get; set; }
    }
}
