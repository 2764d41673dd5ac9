using System;
using System.IO;

namespace Cef.Desktop.Service
{
    public class ApplicationConfigurationService
    {
        // Each run writes its images into its own folder.
        private static readonly string InstanceGuid = Guid.NewGuid().ToString();

        /// <summary>
        /// The image folder: Documents\Cef.Desktop\Images\{InstanceGuid}, created when asked for
        /// absolute; with absolute false the relative "Images\{InstanceGuid}\".
        /// </summary>
        public string GetImageDirectory(bool absolute = true)
        {
            if (!absolute)
            {
                return $"Images\\{InstanceGuid}\\";
            }

            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Cef.Desktop", "Images", InstanceGuid);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
