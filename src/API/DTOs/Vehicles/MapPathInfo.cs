/*
 * Pairs a string's original and encoded forms with a parent value.
 */
namespace Zalrador.Core.Services.Vehicles
{
    public class MapPathInfo
    {
        public string OriginalValue { get; set; }

        public string Parent { get; set; }

        public string EncodedValue { get; set; }
    }
}
