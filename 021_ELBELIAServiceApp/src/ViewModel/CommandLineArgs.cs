/*
 * Splits a command line into flags and the words after them. The constructor walks the arguments
 * once: a word starting with '-' becomes the current key, lowercased, and later words join that
 * key's list until the next flag. HasFlag and GetParameters normalize the name they get, so "GG"
 * and "-gg" match the same key.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.ServiceApp.ViewModel
{
    public class CommandLineArgs
    {
        private readonly IEnumerable<string> _rawArgs;

        /// <summary>
        /// The empty key holds words seen before any flag; e.g. "a -GG x -gg y" gives "" → [a] and
        /// "-gg" → [x, y], because a repeated flag reuses its list.
        /// </summary>
        private readonly Dictionary<string, List<string>> _flagsToArgs = new Dictionary<string, List<string>>();

        public CommandLineArgs(IEnumerable<string> args)
        {
            _rawArgs = args;

            var list = new List<string>(_rawArgs);

            var key = string.Empty;

            // The empty key corresponds to arguments that are not parameters to a flag.
            _flagsToArgs.Add(key, new List<string>());

            foreach (var s in list)
            {
                // Skipping empty words also keeps s[0] from being read on an empty string.
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }

                if (s[0] == '-')
                {
                    // This s is a flag
                    key = s.ToLower();
                    if (!_flagsToArgs.ContainsKey(key))
                    {
                        _flagsToArgs.Add(key, new List<string>());
                    }
                }
                else
                {
                    // This is a flag parameter or a standalone parameter
                    _flagsToArgs[key].Add(s);
                }
            }
        }

        public IReadOnlyDictionary<string, List<string>> FlagsToArgs
        {
            get { return _flagsToArgs; }
        }

        public IReadOnlyList<string> Flags
        {
            get { return _flagsToArgs.Keys.ToList(); }
        }

        public IReadOnlyList<string> Arguments
        {
            get { return _flagsToArgs.SelectMany(pair => pair.Value).ToList(); }
        }

        public bool HasFlag(string flag)
        {
            if (flag == null)
            {
                return false;
            }

            flag = NormalizeFlag(flag);

            return _flagsToArgs.ContainsKey(flag);
        }

        private string NormalizeFlag(string flag)
        {
            if (flag == null)
            {
                return null;
            }

            flag = flag.ToLowerInvariant();

            // A hyphen is added only when the name contains none, so "gg" becomes "-gg".
            if (!string.IsNullOrWhiteSpace(flag)
                && !flag.Contains("-"))
            {
                flag = "-" + flag;
            }

            return flag;
        }

        public override string ToString()
        {
            var str = _rawArgs.Aggregate(string.Empty, (current, arg) => current + arg + " ");

            return str.Trim();
        }

        public IList<string> GetParameters(string flag)
        {
            // The flag must exist, since the dictionary indexer throws for an unknown key; callers
            // check HasFlag first.
            flag = NormalizeFlag(flag);

            return _flagsToArgs[flag];
        }
    }
}
