/*
 * Gives scripts access to videos found under registered directories and to strings and images from
 * resource managers. String lookups try the shared device resources first and fall back to this
 * assembly's resources.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Python
{
    public static class HM800ResourceModule
    {
        #region Fields

        /// <summary>
        /// Shared by all callers and filled only through AddSearchPath; searched in the order paths
        /// were added.
        /// </summary>
        private static readonly List<string> SearchPaths = new List<string>();

        #endregion Fields
        #region Methods

        /// <summary>
        /// Adds an additional search path to find the video
        /// </summary>
        /// <param name="searchPath">The directory where the video can be found</param>
        public static void AddSearchPath(string searchPath)
        {
            // Duplicates are skipped, so a path keeps the position of its first registration.
            if (SearchPaths.Contains(searchPath))
            {
                return;
            }

            SearchPaths.Add(searchPath);
        }

        public static string find_video(string videoName)
        {
            if (SearchPaths == null)
            {
                return null;
            }

            foreach (var directory in SearchPaths)
            {
                if (Directory.Exists(directory))
                {
                    // Matches any extension, e.g. "intro" finds intro.mp4 in the directory or any
                    // subfolder; directories that don't exist are skipped.
                    var files = Directory.GetFiles(directory, string.Format("{0}.*", videoName), SearchOption.AllDirectories);
                    if (files.Length > 0)
                    {
                        return files[0]; // return the first instance of the file found
                    }
                }
            }

            return null;
        }

        public static string resource_format(string resourceName, params object[] values)
        {
            // If neither resource set has the name, base_resource is null and string.Format throws
            // ArgumentNullException.
            var base_resource = resource(resourceName);
            return string.Format(CultureInfo.CurrentCulture, base_resource, values);
        }

        public static Bitmap resource_image(string resourceName)
        {
            // Returns null when the object is missing or is not a Bitmap.
            return Resources.ResourceManager.GetObject(resourceName) as Bitmap;
        }

        public static string resource(string resourceName)
        {
            var retVal = ELBELIA.Devices.Properties.Resource.ResourceManager.GetString(resourceName);
            // An empty string in the shared resources counts as missing, so the local resource is
            // tried.
            if (!string.IsNullOrEmpty(retVal))
            {
                return retVal;
            }

            return Resources.ResourceManager.GetString(resourceName);
        }

        #endregion Methods
    }
}
