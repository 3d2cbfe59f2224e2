/*
 * Caches one image per device class Guid, loading it on first request and serving later requests
 * from a static dictionary shared by every instance.
 */
using EMCommon;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace DeviceImages
{
    public class DeviceImages
    {
        private static readonly IDictionary<Guid, ImageSource> images = new Dictionary<Guid, ImageSource>();
        public static readonly DeviceImages Instance = new DeviceImages();

        public ImageSource GetClassImage(Guid guidClass)
        {
            if (!images.ContainsKey(guidClass))
            {
                // A null result is stored too, so that class is not looked up again.
                images.Add(guidClass, DeviceImage.GetImage(guidClass));
            }

            if (images.ContainsKey(guidClass))
                return images[guidClass];

            return null;
        }
    }
}
