/*
 * Turns command-line tokens into one startup action plus a manifest path, an output path, data
 * files and the set of flags seen. Tokens starting with '-' are mapped to flags, and each other
 * token is routed by the most recently added flag, so "-o out.mpb" fills OutputPath and "-d x"
 * adds a data file. Action flags are checked against each other, so choosing two different actions
 * raises an error. When no action flag appears, the action falls back to Install or None. All
 * parsing happens in the constructor, and the properties only read its results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELBELIA.PluginManager.Properties;
using ELBELIA.Plugins.Hosting;
using JS.Common;

namespace ELBELIA.PluginManager
{
    public class Arguments
    {
        /// <summary>
        /// Stays null during parsing until an action flag is seen; the constructor always gives it
        /// a value before returning, and the Action property relies on that.
        /// </summary>
        private readonly StartupAction? _action;
        private readonly List<string> _dataFiles = new List<string>();
        /// <summary>
        /// Holds each distinct flag once, in the order it first appeared; bare tokens are routed by
        /// its last entry.
        /// </summary>
        private readonly List<ArgumentFlag> _flags;
        private readonly string _manifestFile;
        private readonly string _outputPath;

        public Arguments(IEnumerable<string> args)
        {
            var arguments = new List<string>(args);
            _flags = new List<ArgumentFlag>();
            foreach (var arg in arguments)
            {
                // Null or empty tokens are skipped, which also keeps arg[0] from throwing below.
                if(string.IsNullOrEmpty(arg))
                    continue;
                if (arg[0] == '-')
                {
                    var flag = ConvertToFlag(arg);
                    // A repeated flag is not appended again, so Last() keeps its earlier position:
                    // for "-d a -i b -d c" the list is DataDirectory, Install, and "c" is treated
                    // as part of the manifest path.
                    if (!_flags.Contains(flag))
                        _flags.Add(flag);
                    switch (flag)
                    {
                        case ArgumentFlag.ActivateOnly:
                            // Repeating the same action flag is allowed; only a different action
                            // already chosen throws, so "-i -u" fails with both names in the
                            // message.
                            if(_action.HasValue && _action != StartupAction.Active)
                                throw new InvalidOperationException(string.Format(Resources.Arguments_Arguments_Multiple_action_flags_provided___Cannot_perform_both__0__and__1_, _action, flag));
                            _action = StartupAction.Active;
                            break;
                        case ArgumentFlag.Install:
                            if (_action.HasValue && _action != StartupAction.Install)
                                throw new InvalidOperationException(string.Format(Resources.Arguments_Arguments_Multiple_action_flags_provided___Cannot_perform_both__0__and__1_, _action, flag));
                            _action = StartupAction.Install;
                            break;
                        case ArgumentFlag.Repair:
                            if (_action.HasValue && _action != StartupAction.Repair)
                                throw new InvalidOperationException(string.Format(Resources.Arguments_Arguments_Multiple_action_flags_provided___Cannot_perform_both__0__and__1_, _action, flag));
                            _action = StartupAction.Repair;
                            break;
                        case ArgumentFlag.Uninstall:
                            if (_action.HasValue && _action != StartupAction.Uninstall)
                                throw new InvalidOperationException(string.Format(Resources.Arguments_Arguments_Multiple_action_flags_provided___Cannot_perform_both__0__and__1_, _action, flag));
                            _action = StartupAction.Uninstall;
                            break;
                        case ArgumentFlag.Output:
                            if (_action.HasValue && _action != StartupAction.Output)
                                throw new InvalidOperationException(string.Format(Resources.Arguments_Arguments_Multiple_action_flags_provided___Cannot_perform_both__0__and__1_, _action, flag));
                            _action = StartupAction.Output;
                            break;
                        // Validate overwrites whatever action came before, so "-i -v" ends as
                        // Validate.
                        case ArgumentFlag.Validate:
                            _action = StartupAction.Validate;
                            break;
                    }
                }
                else
                {
                    // A bare token before any flag counts as a manifest path.
                    switch (_flags.Count == 0 ? ArgumentFlag.Manifest : _flags.Last())
                    {
                        case ArgumentFlag.Manifest:
                        case ArgumentFlag.Install:
                        case ArgumentFlag.Silent:
                        case ArgumentFlag.Repair:
                        case ArgumentFlag.Uninstall:
                        case ArgumentFlag.Validate:
                            // Later bare tokens are joined to the manifest with a space, so a path
                            // split by the shell is rebuilt: "-m C:\My" "Plugin.mpb" gives "C:\My
                            // Plugin.mpb". Only the first piece passes through Path.GetFullPath.
                            if(string.IsNullOrEmpty(_manifestFile))
                                _manifestFile = Path.GetFullPath(arg);
                            else
                                _manifestFile += " " + arg;
                            break;
                        case ArgumentFlag.DataDirectory:
                            _dataFiles.Add(Path.GetFullPath(arg));
                            break;
                        case ArgumentFlag.Output:
                            _outputPath = Path.GetFullPath(arg);
                            break;
                        // ActivateOnly and Unknown reach here, and the token replaces any manifest
                        // path collected so far.
                        default:
                            _manifestFile = Path.GetFullPath(arg);
                            break;
                    }
                }
            }
            // Without an action flag, a manifest path implies Install, so "plugin.mpb" alone
            // installs it; Silent and DataDirectory never set an action themselves.
            if(!_action.HasValue)
                _action = ManifestFile != null ? StartupAction.Install : StartupAction.None;
        }

        public string ManifestFile
        {
            get { return _manifestFile; }
        }

        public string OutputPath
        {
            get { return _outputPath; }
        }

        public IReadOnlyList<string> DataFiles
        {
            get { return _dataFiles; }
        }

        public StartupAction Action
        {
            // Reads the nullable directly, because the constructor always assigns it.
            get { return _action.Value; }
        }

        public IReadOnlyCollection<ArgumentFlag> Flags
        {
            get { return _flags; }
        }

        /// <summary>
        /// Matching ignores case because the token is lowercased first. An unrecognised token is
        /// logged through Core.Logger, which must already be assigned, and returns Unknown.
        /// </summary>
        private static ArgumentFlag ConvertToFlag(string flag)
        {
            flag = flag.ToLower();
            switch (flag)
            {
                case "-a":
                    return ArgumentFlag.ActivateOnly;

                case "-m":
                    return ArgumentFlag.Manifest; ;

                case "-d":
                    return ArgumentFlag.DataDirectory;

                case "-i":
                    return ArgumentFlag.Install;

                case "-s":
                    return ArgumentFlag.Silent;

                case "-r":
                    return ArgumentFlag.Repair;

                case "-u":
                    return ArgumentFlag.Uninstall;

                case "-o":
                    return ArgumentFlag.Output;

                case "-v":
                    return ArgumentFlag.Validate;

                default:
                    Core.Logger.WarnFormatted("Unknown flag {0}", flag);
                    return ArgumentFlag.Unknown;
            }
        }

        public enum ArgumentFlag
        {
            ActivateOnly,
            Manifest,
            DataDirectory,
            Install,
            Silent,
            Repair,
            Uninstall,
            Unknown,
            Output,
            Validate
        }

        public enum StartupAction
        {
            None,
            Active,
            Install,
            Uninstall,
            Repair,
            Output,
            Validate
        }
    }
}
