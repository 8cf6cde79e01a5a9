/*
 * Describes one motorcycle image: a Guid id, its position for the vehicle, its last update time
 * and its MIME type. Setters are internal, so only this assembly fills these values.
 */
using System;

namespace Zalrador.Core.Services.Images
{
    public class MotorCycleImageDTO
    {

        public Guid IDImage
        {
            get;
            internal set;
        }

        public int ImageOrder
        {
            get;
            internal set;
        }

        public DateTime LastUpdate
        {
            get;
            internal set;
        }

        public string MimeType
        {
            get;
            internal set;
        }

        public long IDVehicle { get; internal set; }
    }
}
