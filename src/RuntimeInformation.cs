/*
 * Holds runtime settings: the constructor reads host URL, version and the long-polling flag from
 * appSettings, while restaurant and image file names are set afterwards. Logo and QR code paths
 * resolve against the running assembly's folder.
 */
using PrintKOT;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Configuration;


namespace PrintKOT
{
    class RuntimeInformation
    {
        public string RestaurantId { get; set; }

        public string RestaurantName { get; set; }

        public string HostURL { get; set; }

        public string Version { get; set; }

        public bool IsLongPollingEnabled { get; set; }

        public string LogoFileName { get; set; }

        public string QRCodeFileName { get; set; }

        /// <summary>
        /// LogoFileName must be set first, since Path.Combine throws on null; an absolute file name
        /// is returned unchanged.
        /// </summary>
        public string LogoPath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), LogoFileName);
            }
        }

        public string QRCodePath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), QRCodeFileName);
            }
        }

        public RuntimeInformation()
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            HostURL = appSettings["hostURL"];
            RestaurantName = string.Empty;
            Version = appSettings["version"];
            // Boolean.Parse throws if the key is missing or not "true"/"false" (any case), so
            // construction fails.
            IsLongPollingEnabled = Boolean.Parse(appSettings["isLongPollingEnabled"]);
        }
    }
}
