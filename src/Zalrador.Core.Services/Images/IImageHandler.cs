namespace Zalrador.Core.Services.Images
{
    /// <summary>
    /// Interfaccia comune alle implementazioni
    /// </summary>
    internal interface IImageHandler
    {
        /// <summary>
        /// Each call builds one ImageSizeVersions variant from the original bytes.
        /// </summary>
        ImageInfo CloneImageVersion(byte[] originalImage, ImageSizeVersions version);

    }
}
