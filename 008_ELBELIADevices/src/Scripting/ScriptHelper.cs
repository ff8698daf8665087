using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>How a script file was found when it was looked up.</summary>
    public enum ScriptValidationResult
    {
        OK,
        Pass = OK,
        Valid = OK,
        NotFound,
        IgnoredFileIntegrity,
        Empty,
        ErrorDefaultScriptInvalid = Empty,
        InvalidContent,
        ErrorContentInvalid = InvalidContent,
        MissingContent,
        ErrorContentMissing = MissingContent,
        ExtraContent,
        CommentsOnly,
        Dynammic,
        InvalidSettingReference
    }

    /// <summary>The outcome of looking up one script.</summary>
    public class ScriptValidationItem
    {
        public ScriptValidationItem(string scriptName, string scriptPath, ScriptValidationResult result)
        {
            ScriptName = scriptName;
            ScriptPath = scriptPath;
            Result = result;
        }

        public string ScriptName { get; }

        public string ScriptPath { get; }

        public ScriptValidationResult Result { get; }
    }

    /// <summary>A shipped script and the checksums (SHA-256, hex) of its released versions.</summary>
    public class ScriptFileInfo
    {
        public string FileName { get; set; }

        public List<string> Checksums { get; set; } = new List<string>();
    }

    /// <summary>Text a script must (or must not) contain: a regular expression, or plain text.</summary>
    public class ScriptContentRequirement
    {
        public ScriptContentRequirement(string content, bool isRegularExpression = true)
        {
            Content = content;
            IsRegularExpression = isRegularExpression;
        }

        public string Content { get; }

        public bool IsRegularExpression { get; }

        /// <summary>True when the content must be present; false when it must be absent.</summary>
        public bool MustMatch { get; set; } = true;

        public string Message { get; set; }

        public bool IsSatisfiedBy(string script)
        {
            var found = IsRegularExpression ? Regex.IsMatch(script, Content) : script.Contains(Content);
            return found == MustMatch;
        }
    }

    /// <summary>
    /// What a script must contain: the required content makes a script unusable when missing;
    /// the recommended content only gives a warning.
    /// </summary>
    public class ScriptContentRequirements
    {
        public ScriptContentRequirements(IList<ScriptContentRequirement> required, IList<ScriptContentRequirement> recommended = null)
        {
            Required = required ?? new List<ScriptContentRequirement>();
            Recommended = recommended ?? new List<ScriptContentRequirement>();
        }

        public IList<ScriptContentRequirement> Required { get; }

        public IList<ScriptContentRequirement> Recommended { get; }
    }

    /// <summary>Tells shipped scripts from changed ones by their checksums.</summary>
    public class ScriptFilesValidator
    {
        private readonly List<ScriptFileInfo> _scriptFiles;

        public ScriptFilesValidator()
            : this(null)
        {
        }

        public ScriptFilesValidator(List<ScriptFileInfo> scriptFiles)
        {
            _scriptFiles = scriptFiles;
        }

        /// <summary>
        /// True when the script is a shipped version; without a checksum list every script is
        /// taken as shipped.
        /// </summary>
        public bool IsKnownVersion(string fileName, string content)
        {
            var info = _scriptFiles?.FirstOrDefault(f => string.Equals(f.FileName, fileName, StringComparison.OrdinalIgnoreCase));
            if (info == null)
            {
                return true;
            }

            var checksum = GetChecksum(content);
            return info.Checksums.Any(c => string.Equals(c, checksum, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetChecksum(string content)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(content)).Select(b => b.ToString("x2")));
            }
        }
    }

    /// <summary>
    /// Finds the scripts of a device: a missing or empty script is restored from the defaults, a
    /// script lacking required content is archived under "Old" and replaced by the default.
    /// </summary>
    public class ScriptHelper
    {
        public const string ArchiveFolderName = "Old";

        private readonly ScriptFilesValidator _validator;
        private readonly IDeviceLogger _logger;

        public ScriptHelper(ScriptFilesValidator validator, IDeviceLogger logger)
        {
            _validator = validator ?? new ScriptFilesValidator();
            _logger = logger;
        }

        public string GetScriptPath(string scriptName, string scriptsPath, string defaultScriptsPath, out ScriptValidationResult result,
            ScriptContentRequirements requirements = null, bool optional = false)
        {
            return GetScriptPath(scriptName, scriptsPath, defaultScriptsPath, optional, out result, requirements);
        }

        /// <summary>
        /// The path of the script in <paramref name="scriptsPath"/>; null when an optional script
        /// is found nowhere.
        /// </summary>
        public string GetScriptPath(string scriptName, string scriptsPath, string defaultScriptsPath, bool optional, out ScriptValidationResult result,
            ScriptContentRequirements requirements = null)
        {
            var path = Path.Combine(scriptsPath, scriptName);
            if (!File.Exists(path))
            {
                if (!CopyDefaultFileToCurrent(scriptName, defaultScriptsPath, scriptsPath))
                {
                    result = ScriptValidationResult.NotFound;
                    _logger?.Warn($"Script {scriptName} was not found in {scriptsPath} or {defaultScriptsPath}");
                    return optional ? null : path;
                }
            }

            var content = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(content))
            {
                RestoreDefault(scriptName, scriptsPath, defaultScriptsPath, false);
                result = ScriptValidationResult.Empty;
                return path;
            }

            var missing = requirements?.Required.FirstOrDefault(r => !r.IsSatisfiedBy(content));
            if (missing != null)
            {
                _logger?.Warn(missing.Message ?? $"Script {scriptName} does not contain '{missing.Content}'");
                RestoreDefault(scriptName, scriptsPath, defaultScriptsPath, true);
                result = ScriptValidationResult.MissingContent;
                return path;
            }

            foreach (var recommended in requirements?.Recommended.Where(r => !r.IsSatisfiedBy(content)) ?? Enumerable.Empty<ScriptContentRequirement>())
            {
                _logger?.Warn(recommended.Message ?? $"Script {scriptName} does not contain '{recommended.Content}'");
            }

            result = _validator.IsKnownVersion(scriptName, content) ? ScriptValidationResult.OK : ScriptValidationResult.IgnoredFileIntegrity;
            return path;
        }

        /// <summary>Copies the default file into the current folder; false when there is no default.</summary>
        public bool CopyDefaultFileToCurrent(string fileName, string defaultsPath, string currentPath)
        {
            var source = Path.Combine(defaultsPath ?? string.Empty, fileName);
            if (string.IsNullOrEmpty(defaultsPath) || !File.Exists(source))
            {
                return false;
            }

            Directory.CreateDirectory(currentPath);
            File.Copy(source, Path.Combine(currentPath, fileName), true);
            _logger?.Info($"Copied default {fileName} to {currentPath}");
            return true;
        }

        private void RestoreDefault(string scriptName, string scriptsPath, string defaultScriptsPath, bool archive)
        {
            var path = Path.Combine(scriptsPath, scriptName);
            if (archive)
            {
                var archivePath = Path.Combine(scriptsPath, ArchiveFolderName);
                Directory.CreateDirectory(archivePath);
                File.Copy(path, Path.Combine(archivePath, scriptName), true);
            }

            CopyDefaultFileToCurrent(scriptName, defaultScriptsPath, scriptsPath);
        }
    }
}
