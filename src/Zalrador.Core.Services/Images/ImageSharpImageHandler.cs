using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.IO;
using SixLabors.Primitives;

namespace Zalrador.Core.Services.Images
{
    /// <summary>
    /// Implementazione tramite il componente gratuito e multipiattaforma ImageSharp. Rispetto a System.Drawing, ha il vantaggio che consente di eseguire il ridimensionamento e l'elaborazione delle immagini grazie agli stream.
    /// </summary>
    class ImageSharpImageHandler : IImageHandler
    {
        //Custom proprieties
        private int MAXDPI = 72;                    //72 dpi,su standard europei
        private int COMPRESSIONLEVEL = 85;          // 85%
        private bool isLandscapeOrientation = true; // di default ritiene le immagini con orientamento orizzontale (landscape)
        private Dictionary<int, Tuple<int, int>> sizes = new Dictionary<int, Tuple<int, int>>(); // voce del dizionario + tupla di larghezza e lunghezza per definire la nuova dimensione di un immagine ridimensionata

        /// <summary>
        /// A missing or non-positive option value keeps the default above. A null options object
        /// also falls back, because the lifted comparison is false.
        /// </summary>
        public ImageSharpImageHandler(ImageServiceOptions options)
        {
            MAXDPI = options?.ImageMaxDPI > 0 ? options.ImageMaxDPI : MAXDPI;
            COMPRESSIONLEVEL = options?.ImageCompressionLevel > 0 ? options.ImageCompressionLevel : COMPRESSIONLEVEL;

            // Keys follow ImageSizeVersions 0-4. Each entry is a landscape width by height box,
            // swapped for portrait images.
            sizes.Add(0, new Tuple<int, int>(1280, 960));
            sizes.Add(1, new Tuple<int, int>(1024, 768));
            sizes.Add(2, new Tuple<int, int>(640, 480));
            sizes.Add(3, new Tuple<int, int>(320, 240));
            sizes.Add(4, new Tuple<int, int>(160, 120));
        }

        public ImageInfo CloneImageVersion(byte[] originalImage, ImageSizeVersions version)
        {
            Tuple<int, int> size;
            byte[] output = null;
            bool needResize = true;
            int imageWidth = 0, imageHeight = 0;


            //Leggo i paletti di riferimento di larghezza / altezza per sapere qual è la "nuova taglia di ridimensionamento"
            switch (version)
            {
                case ImageSizeVersions.Original:
                    size = sizes[0];
                    break;
                case ImageSizeVersions.Large:
                    size = sizes[1];
                    break;
                case ImageSizeVersions.Medium:
                    size = sizes[2];
                    break;
                case ImageSizeVersions.Small:
                    size = sizes[3];
                    break;
                case ImageSizeVersions.XSmall:
                    size = sizes[4];
                    break;
                // Values outside the enum fall back to the Large box.
                default:                        // nel caso random
                    size = sizes[1];
                    break;

            }


            using (Image<Rgba32> image = Image.Load(originalImage)) //Leggo l'immagine originale dall'array di bytes
            {
                imageWidth = image.Size().Width;
                imageHeight = image.Size().Height;

                // Square images count as portrait and get the swapped box.
                isLandscapeOrientation = imageWidth > imageHeight;       // rilevo l'orientamento dell'immagine originale

                Size NewSize = isLandscapeOrientation ? new SixLabors.Primitives.Size(size.Item1, size.Item2) : new SixLabors.Primitives.Size(size.Item2, size.Item1);

                //Ho le nuove dimensioni e la richiesta di ridimensionare decido se l'immagine va ridimensionata
                needResize = (version == ImageSizeVersions.Original) && ((imageWidth < NewSize.Width) || (imageHeight < NewSize.Height)) ? false : true;

                if (needResize)
                {
                    //Opzioni di ridimensionamento
                    var resizeOptions = new ResizeOptions
                    {
                        Mode = ResizeMode.Max,      //< più piccolo;
                        Size = NewSize
                    };

                    // Max keeps the aspect ratio inside the box: a 3000x2000 image at Medium comes
                    // out 640 wide and about 427 high.
                    using (Image<Rgba32> newImage = image.Clone(operation => operation.Resize(resizeOptions)))
                    {
                        //Salvo l'immagine elaborata
                        imageWidth = newImage.Width;
                        imageHeight = newImage.Height;

                        // Sets only resolution metadata; pixel dimensions are unaffected.
                        newImage.MetaData.HorizontalResolution = MAXDPI;
                        newImage.MetaData.VerticalResolution = MAXDPI;
                        // The output therefore carries no Exif data, including any orientation
                        // tag.
                        newImage.MetaData.ExifProfile = null;        // Strippo difetto sharpening su resize "ImageSharp 1.0" https://github.com/SixLabors/ImageSharp/issues/836

                        MemoryStream imageStream = new MemoryStream();

                        JpegEncoder jpegsettings = new JpegEncoder
                        {
                            Quality = COMPRESSIONLEVEL
                        };

                        // Resized output is always JPEG whatever the input format, whereas
                        // untouched originals keep theirs.
                        newImage.SaveAsJpeg(imageStream, jpegsettings);

                        output = imageStream.ToArray();
                    }
                }
            }

            // The original bytes are returned with their own measured dimensions.
            if (needResize == false)
            {
                //Se non va ridimensionata ritorno l'originale
                return new ImageInfo
                {
                    Image = originalImage, // ritorno comnque il byte originale ...con le sue dimensioni originali
                    Width = imageWidth,
                    Height = imageHeight
                };
            }

            return new ImageInfo
            {
                Image = output,
                Width = imageWidth,
                Height = imageHeight
            };
        }


    }


    /// <summary>
    /// Image holds either the caller's original bytes or a newly encoded JPEG.
    /// </summary>
    class ImageInfo
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public Byte[] Image { get; set; }
    }
}
