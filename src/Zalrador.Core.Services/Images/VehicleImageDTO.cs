/*
 * Describes one stored vehicle image: long ids for the image and vehicle, a dealer id, a content
 * hash with its algorithm name, MIME type, size version, position, name, pixel width and height,
 * and size in kilobytes. Setters are internal, so code outside this assembly can read these
 * objects but not fill them.
 */
using System;

namespace Zalrador.Core.Services.Images
{
    public class VehicleImageDTO
    {
        public long IDImage
        {
            get;
            internal set;
        }
        public long IDVehicle
        {
            get;
            internal set;
        }
        public int IDDealer
        {
            get;
            internal set;
        }
        /// <summary>
        /// ImageHash comes paired with ImageHashAlg, so a reader knows which algorithm produced the
        /// hash before comparing it.
        /// </summary>
        public string ImageHash
        {
            get;
            internal set;
        }
        public string ImageHashAlg
        {
            get;
            internal set;
        }
        public string MimeType
        {
            get;
            internal set;
        }
        public short ImageSizeVersion
        {
            get;
            internal set;
        }
        public DateTime LastUpdate
        {
            get;
            internal set;
        }
        public int ImageOrder
        {
            get;
            internal set;
        }
        public string ImageName
        {
            get;
            internal set;
        }
        public int Width
        {
            get;
            internal set;
        }
        public int Height
        {
            get;
            internal set;
        }
        public int SizeKB
        {
            get;
            internal set;
        }
    }
}
