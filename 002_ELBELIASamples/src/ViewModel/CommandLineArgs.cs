/*
 * Splits command-line tokens into groups by flag. A token that starts with '-' is lowercased and
 * becomes the current flag, and each later token is added to that flag's list. Tokens that come
 * before any flag are kept under the empty-string key. Queries normalize the flag name they are
 * given before looking it up.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Samples.ViewModel
{
    public class CommandLineArgs
    {
        private readonly IEnumerable<string> _rawArgs;
        private readonly Dictionary<string, List<string>> _flagsToArgs = new Dictionary<string, List<string>>();

        public CommandLineArgs( IEnumerable<string> args )
        {
            _rawArgs = args;
            var list = new List<string>( _rawArgs );
            var currentFlag = string.Empty;
            // The empty key is seeded so that leading tokens have a list. For example, "a -X b c"
            // gives ""→[a] and "-x"→[b, c].
            _flagsToArgs.Add( currentFlag, new List<string>() );
            foreach( var arg in list )
            {
                if( string.IsNullOrEmpty( arg ) )
                    continue;

                if( arg[0] == '-' )
                {
                    currentFlag = arg.ToLower();
                    // When a flag is repeated, its new tokens are added to the existing list
                    // instead of replacing it.
                    if( !_flagsToArgs.ContainsKey( currentFlag ) )
                        _flagsToArgs.Add( currentFlag, new List<string>() );
                    continue;
                }

                _flagsToArgs[currentFlag].Add( arg );
            }
        }

        public IReadOnlyDictionary<string, List<string>> FlagsToArgs => _flagsToArgs;

        public IReadOnlyList<string> Flags => _flagsToArgs.Keys.ToList();

        /// <summary>
        /// Flattens every list, including the values under the empty key, in dictionary enumeration
        /// order.
        /// </summary>
        public IReadOnlyList<string> Arguments => _flagsToArgs.SelectMany( pair => pair.Value ).ToList();

        public bool HasFlag( string flag )
        {
            if( flag == null )
                return false;

            flag = NormalizeFlag( flag );
            return _flagsToArgs.ContainsKey( flag );
        }

        private string NormalizeFlag( string flag )
        {
            if( flag == null )
                return null;

            flag = flag.ToLowerInvariant();

            // For example, "GG" becomes "-gg". A name that already contains a dash anywhere is
            // left as it is.
            if( !string.IsNullOrWhiteSpace( flag ) && !flag.Contains( "-" ) )
                flag = "-" + flag;

            return flag;
        }

        public override string ToString()
        {
            return _rawArgs.Aggregate( string.Empty, ( current, arg ) => current + arg + " " ).Trim();
        }

        public IList<string> GetParameters( string flag )
        {
            flag = NormalizeFlag( flag );
            // The indexer throws when the flag is absent, so callers check HasFlag first.
            return _flagsToArgs[flag];
        }
    }
}
