/*
 * Turns an OfficeType into a lowercase plural or singular word, and carries an office's type with
 * its own relative URL and its parent's.
 */
using System;

namespace Zalrador.Core.Services.Offices
{
    public static class OfficeTypeExtensions
    {
        /// <summary>
        /// Any value outside the four listed cases yields an empty string rather than throwing, so
        /// callers must handle "" for unknown types.
        /// </summary>
        public static string ToPluralString(this OfficeType type)
        {
            switch (type)
            {
                case OfficeType.Rivenditore:
                    return "rivenditori";
                case OfficeType.Officina:
                    return "officine";
                case OfficeType.Carrozzeria:
                    return "carrozzerie";
                // Quicklane uses the same word in both forms.
                case OfficeType.Quicklane:
                    return "quicklane";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Singular counterpart of ToPluralString; for example, Officina gives "officina" here and
        /// "officine" there.
        /// </summary>
        public static string ToSingularString(this OfficeType type)
        {
            switch (type)
            {
                case OfficeType.Rivenditore:
                    return "rivenditore";
                case OfficeType.Officina:
                    return "officina";
                case OfficeType.Carrozzeria:
                    return "carrozzeria";
                case OfficeType.Quicklane:
                    return "quicklane";
                default:
                    return "";
            }
        }
    }

    public class OfficeInfos
    {
        public OfficeType Type { get; set; }
        public string RelativeUrl { get; set; }
        public string ParentRelativeUrl { get; set; }
    }
}
