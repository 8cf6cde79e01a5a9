/*
 * Sets JPEG quality and DPI for ImageSharpImageHandler; zero or negative values keep its defaults
 * of 85 and 72.
 */
namespace Zalrador.Core.Services.Images
{
    public class ImageServiceOptions
    {
        public int ImageCompressionLevel { get; set; }

        public int ImageMaxDPI { get; set; }
    }

}
