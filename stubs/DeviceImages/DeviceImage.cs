// Stand-in for Windows' setup-class icons (SetupDiLoadClassIcon): a blank placeholder image per device class.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EMCommon
{
    public static class DeviceImage
    {
        public static ImageSource GetImage(Guid classGuid)
        {
            var image = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
            image.Freeze();
            return image;
        }
    }
}
