/*
 * Static extension helpers for presenting vehicle and dealer data: distances between coordinates,
 * text clean-up, phone prefixes, title casing, URL and path slugs, Italian number and date
 * formatting, emission and fuel values, vehicle-type parsing, model categories, schema.org opening
 * hours and list shuffling. The slug methods pass input through one of four private
 * character-replacement routines, then optionally URI-escape and lowercase it. Most numeric
 * formatters format with the it-IT culture, so the thousands separator is "." and the decimal
 * separator is ",", and they fall back to "n.d." for missing values. The only shared state is
 * three static fields: a cached it-IT TextInfo, a hyphen-collapsing regex and the shared Random.
 * No method needs another to be called first.
 */
using Microsoft.AspNetCore.Html;
using Newtonsoft.Json;
using PhoneNumbers;
using lanbevan.umbraco.ModelsStandard;
using Zalrador.Core.Services.Vehicles;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;

namespace Zalrador.Core.Services
{

    public static class ExtensionMethods
    {

        /// <summary>
        /// Italian TextInfo used by both ToTitleCase overloads; passing false for useUserOverride
        /// means the machine's regional customisations cannot change the casing rules.
        /// </summary>
        private static TextInfo textInfo = new CultureInfo("it-IT", false).TextInfo;
        /// <summary>
        /// Matches any run of two or more hyphens; the replacement routines use it to collapse runs
        /// like "--" or "---" into a single "-" left behind after several characters become
        /// hyphens.
        /// </summary>
        private static Regex aSingleHyphenRegex = new Regex("[-]{2,}", RegexOptions.None);
        /// <summary>
        /// Default random source for Shuffle when no seed is given; Random.Shared is the
        /// framework's thread-safe shared instance, so concurrent callers need no lock.
        /// </summary>
        private static Random rng = Random.Shared;
                

        // Calcola la distanza in base agli offset geometici - restituisce la distanza in miglia ('K' chilometri, 'N' miglia nautiche)
        public static double GeometryDistance(double lat1, double lon1, double lat2, double lon2, char unit)
        {
            // Spherical law of cosines: the cosine of the central angle between the two points is
            // computed from their latitudes and the longitude difference.
            double theta = lon1 - lon2;
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            // Rounding can push the cosine slightly above 1 for identical or very close points,
            // which would make Math.Acos return NaN; clamping to 1 gives an angle of 0 instead.
            dist = Math.Acos(Math.Min(dist, 1));
            dist = rad2deg(dist);
            // The angle in degrees times 60 gives nautical miles (one minute of arc each), and
            // times 1.1515 turns that into statute miles. Example: two points one degree of
            // latitude apart on the same meridian give 1 × 60 × 1.1515 = 69.09 miles.
            dist = dist * 60 * 1.1515;
            // Any unit other than 'K' or 'N' leaves the result in statute miles; the 69.09-mile
            // example becomes about 111.19 km with 'K' and about 60 nautical miles with 'N'.
            if (unit == 'K')
            {
                dist = dist * 1.609344;
            }
            else if (unit == 'N')
            {
                dist = dist * 0.8684;
            }
            return (dist);
        }

        //  private::::convertitore da gradi decimali a radianti
        private static double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        //    private::::convertitore da radianti a gradi decimali
        private static double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }

        // Per fare una copia di un oggetto e di tutti i sui riferimenti interni
        public static T Clone<T>(this T source)
        {
            // Deep copy by round-tripping through Json.NET: the serialized text is parsed into
            // brand-new objects, so nested references are not shared with the source. Only what
            // Json.NET serializes survives, so members it skips come back with default values.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }


        // Per rimuover tutti gli spazi in una stringa
        public static string StripWhiteSpaces(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            // Only the ordinary space character is removed here; tabs and line breaks survive
            // inside the string and are dropped only at the ends by Trim. Example: "  A B\t"
            // becomes "AB".
            str = str.Replace(" ", "");
            return str.Trim();
        }
        
        /// <summary>
        /// Collapses every run of at least moreThan spaces into one space and trims the ends. With
        /// the default 2, "a   b" becomes "a b"; with moreThan 3, "a  b" keeps both spaces because
        /// the run is too short.
        /// </summary>
        public static string StripInternalWhiteSpaces(this string str, int moreThan = 2)
        {
            if (string.IsNullOrWhiteSpace(str))
                return "";

            return Regex.Replace(str, "[ ]{" + moreThan + ",}", " ").Trim();
        }
        
        // Per eliminare i tag html da una stringa
        public static string StripHtml(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            // Removes each tag from "<" up to the next ">", and also a trailing "<" with no
            // closing ">" (the "$" alternative), so truncated markup like "text <b" becomes "text
            // ".
            var removeHtmlRegex = new Regex(@"<[^>]*(>|$)");
            str = removeHtmlRegex.Replace(str, "");

            // After tags are gone, every run of whitespace, including line breaks, becomes one
            // space, so block-level markup split across lines turns into a single line of text.
            var removeInternalWhiteSpace = new Regex(@"[\s\r\n]+");
            str = removeInternalWhiteSpace.Replace(str, " ");
            return str.Trim();
        }

        /// <summary>
        /// Renders the HTML content to a string with HtmlEncoder.Default and then applies the
        /// string overload, so the same tag and whitespace rules apply; HTML entities in the
        /// rendered text are not decoded.
        /// </summary>
        public static string StripHtml(this IHtmlContent html)
        {
            StringWriter writer = new StringWriter();
            html.WriteTo(writer, HtmlEncoder.Default);
            return writer.ToString().StripHtml();
        }        

        // Per mettere il prefisso al telefono nel formato +39
        public static string PrefixedPhoneNumber(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            // Numbers with neither "+" nor "0039" get "+39" in front; "0039" is rewritten as
            // "+39"; any other "+" number is kept. Examples: "3331234567" becomes "+393331234567",
            // "00393331234567" becomes "+393331234567", "+441234" stays as is.
            if (!str.StartsWith("+") && !str.StartsWith("0039"))
                return "+39" + str;
            else
                return str.StartsWith("0039") ? "+39" + str.Substring(4) : str;
        }

        // Per mettere il prefisso al telefono nel formato whatsapp
        public static string WhatsAppPhoneNumber(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            // The result must be digits with the country code but no "+" or "00"; Replace removes
            // every "+" in the string, not only the leading one.
            if (str.StartsWith("+")) str = str.Replace("+", "");
            if (str.StartsWith("00")) str = str.Substring(2);

            // Example: "+39 333" becomes "39 333", "00393331234567" becomes "393331234567", and
            // "3331234567" becomes "393331234567". A number that already begins with "39" after
            // stripping is returned unchanged.
            if (!str.StartsWith("39"))
                return "39" + str;
            else
                return str;
        }
        
        // Per mettere in una stringa la prima lettera maiuscola e tutte le altre minuscole
        public static string ToTitleCaseFirst(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            // The whole string is lowercased first, so "FIAT PANDA" becomes "Fiat panda"; only the
            // very first character is raised. The whitespace check above guarantees the array has
            // a first element.
            char[] charArray = str.ToLower().ToCharArray();
            charArray[0] = char.ToUpper(charArray[0]);
            return new string(charArray);
        }

        // Per trasformare tutte le prime lettere della stringa in maiuxcolo
        public static string ToTitleCase(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            // TextInfo.ToTitleCase leaves words that are entirely uppercase untouched, treating
            // them as acronyms, so lowering first makes "NUOVA AUTO" become "Nuova Auto".
            return textInfo.ToTitleCase(str.ToLower());
        }

        // Cerca e sostituivsce un sotto alla stringa stringa 
        public static string ReplaceInsensitive(this string str, string from, string to)
        {
            // Regex.Escape makes "from" a literal, case-insensitive match; "to" is still a regex
            // replacement pattern, so sequences such as "$1" in it are treated as substitutions
            // rather than copied as text.
            str = Regex.Replace(str, Regex.Escape(from), to, RegexOptions.IgnoreCase);
            return str;
        }

        // Per trasformare tutte le prime lettere della lista di stringhe in maiuscolo
        public static IEnumerable<string> ToTitleCase(this IEnumerable<string> list)
        {
            // Builds the whole result eagerly rather than yielding lazily.
            var outList = new List<string>();
            foreach (var l in list)
            {
                // Null or blank entries are dropped instead of kept as empty strings, so the
                // result can have fewer items than the input.
                if (!string.IsNullOrWhiteSpace(l))
                    outList.Add(textInfo.ToTitleCase(l.ToLower()));
            }
            return outList;
        }

        // Mette il nome delle Icone delle CarBody, per l'utilizzo in pagina
        public static string ToBodyStyleClass(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return "altro";

            // Matching is case-insensitive through ToLower; "fuoristrada" and "suv" share one
            // class, and any unlisted value maps to "altro". "coupé" must carry its accent to
            // match, so "coupe" falls to "altro".
            switch (str.ToLower())
            {
                case "fuoristrada":
                case "suv":
                    str = "suv";
                    break;
                case "wagon":
                    str = "wagon";
                    break;
                case "pick-up":
                    str = "pickup";
                    break;
                case "furgone":
                    str = "van";
                    break;
                case "city car":
                    str = "berlina2v";
                    break;
                case "berlina":
                    str = "berlina3v";
                    break;
                case "coupé":
                    str = "coupe";
                    break;
                case "cabriolet":
                    str = "cabrio";
                    break;
                case "monovolume":
                    str = "monovolume";
                    break;
                case "altro":
                    str = "altro";
                    break;
                default:
                    str = "altro";
                    break;
            }
            return str;
        }

        // Se la stringa è vuota oppure 0 restituisco la stringa passata come default
        public static string MakeBlankFriendly(this string str, string friendly = "n.d.")
        {
            // Besides null and blank, the value "euro0" in any case (for example "EURO0") is also
            // replaced by the friendly text; any other value, including one with surrounding
            // spaces, is returned as is.
            if (string.IsNullOrWhiteSpace(str) || (string.Compare(str.ToLower(), "euro0") == 0))
                str = friendly;

            return str;
        }

        // Se il numero possiede un valore null allora restitusico la stringa friendly (default: n.d.)
        public static string MakeBlankFriendly(this int? number, string friendly = "n.d.")
        {
            // The value is printed with the current culture and no thousands grouping, unlike the
            // ToCustomNumeric overloads.
            if (!number.HasValue)
                return friendly;
            else
                return number.Value.ToString();
        }

        public static string MakeBlankFriendly(this double? number, string friendly = "n.d.")
        {
            if (!number.HasValue)
                return friendly;
            else
                return number.Value.ToString();
        }

        /// <summary>
        /// Zero and negative values are treated like a missing value, so -5 and 0 both yield the
        /// friendly text.
        /// </summary>
        public static string MakeBlankAndZeroFriendly(this int? number, string friendly = "n.d.")
        {
            if (!number.HasValue || number <= 0)
                return friendly;
            else
                return number.Value.ToString();
        }

        public static string MakeBlankAndZeroFriendly(this double? number, string friendly = "n.d.")
        {
            // Written as !(x > 0) rather than x <= 0 so that NaN, which compares false with
            // everything, also yields the friendly text along with zero and negatives.
            if (!number.HasValue || !(number.Value > 0))
                return friendly;
            else
                return number.Value.ToString();
        }

        #region Url Compatible methods

        /// <summary>
        /// Slug routine behind MakeUrlCompatible, MakeSEOCompatible, MakeSEOCompatibleV2 and
        /// MakeNonAsciiClean: spaces, slashes, "&amp;", "+", brackets and "|" become hyphens,
        /// punctuation such as ".", ",", "'", "%" and "!" is removed, and lowercase accented vowels
        /// become plain letters. Uppercase accented letters are not mapped and are left for the
        /// callers' escaping or filtering.
        /// </summary>
        private static string ReplaceUndesiderableCharacters(string str)
        {
            var sb = new StringBuilder();
            sb.Append(str);
            sb.Replace(" ", "-");
            sb.Replace(".", "");
            sb.Replace("à", "a");
            sb.Replace("è", "e");
            sb.Replace("ì", "i");
            sb.Replace("ò", "o");
            sb.Replace("ù", "u");
            sb.Replace("é", "e");
            sb.Replace("/", "-");
            // "&sup2;" must be replaced before the plain "&" rule below; otherwise its ampersand
            // would already be a hyphen and the entity would survive as "-sup2;".
            sb.Replace("&sup2;", "2");
            sb.Replace("&", "-");
            sb.Replace("+", "-");
            sb.Replace("*", "");
            sb.Replace("\"", "");
            sb.Replace("!", "");
            sb.Replace("€", "euro");
            sb.Replace("ª", "");
            sb.Replace("ä", "a");
            sb.Replace("ë", "e");
            sb.Replace("ï", "i");
            sb.Replace("ö", "o");
            sb.Replace("ü", "u");
            sb.Replace("Ã²", "");
            sb.Replace(",", "");
            sb.Replace("'", "");
            sb.Replace("%", "");
            sb.Replace("(", "-");
            sb.Replace(")", "-");
            sb.Replace("[", "-");
            sb.Replace("]", "-");
            sb.Replace("|", "-");
            sb.Replace("\u00A0", "");

            str = sb.ToString();
            // Example: "Alfa Romeo (Giulia)" becomes "Alfa-Romeo-(Giulia)", then
            // "Alfa-Romeo--Giulia-" after the bracket rules, and the regex collapses the double
            // hyphen, giving "Alfa-Romeo-Giulia-"; leading or trailing hyphens are kept.
            str = aSingleHyphenRegex.Replace(str, "-");
            return str;
        }

        /// <summary>
        /// Variant used only by MakeSEOCompatibleV3: spaces become "+" instead of "-", and "+",
        /// commas, apostrophes, round and square brackets and "%" from the input are left in place,
        /// while ":" and "|" become hyphens.
        /// </summary>
        private static string ReplaceSpecialCharacters(string str)
        {
            var sb = new StringBuilder();
            sb.Append(str);
            // Example: "Auto Usata" becomes "Auto+Usata", which MakeSEOCompatibleV3 then
            // lowercases to "auto+usata".
            sb.Replace(" ", "+");
            sb.Replace(".", "");
            sb.Replace("à", "a");
            sb.Replace("è", "e");
            sb.Replace("ì", "i");
            sb.Replace("ò", "o");
            sb.Replace("ù", "u");
            sb.Replace("é", "e");
            sb.Replace("/", "-");
            sb.Replace("&sup2;", "2");
            sb.Replace("&", "-");
            sb.Replace(".", "");
            sb.Replace("*", "");
            sb.Replace("\"", "");
            sb.Replace("!", "");
            sb.Replace("€", "euro");
            sb.Replace("ª", "");
            sb.Replace("ä", "a");
            sb.Replace("ë", "e");
            sb.Replace("ï", "i");
            sb.Replace("ö", "o");
            sb.Replace("ü", "u");
            sb.Replace("Ã²", "");
            sb.Replace(":", "-");
            sb.Replace("|", "-");
            sb.Replace("\u00A0", "");
            str = sb.ToString();
            str = aSingleHyphenRegex.Replace(str, "-");
            return str;
        }

        /// <summary>
        /// Path-segment variant: blank input gives "", spaces and separators such as "/", "&amp;",
        /// ":" and "|" become hyphens, while brackets, angle brackets, "+", commas and apostrophes
        /// are removed outright instead of hyphenated. The multi-character sequences are listed
        /// before their single-character parts so the longer match is consumed first.
        /// </summary>
        private static string ReplaceUnconventionalCharacters(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return "";
            var sb = new StringBuilder();
            sb.Append(str);
            sb.Replace(" ", "-");
            sb.Replace(".", "");
            sb.Replace("à", "a");
            sb.Replace("á", "a");
            sb.Replace("è", "e");
            sb.Replace("ì", "i");
            sb.Replace("ò", "o");
            sb.Replace("ù", "u");
            sb.Replace("é", "e");
            sb.Replace("/", "-");
            sb.Replace("&sup2;", "2");
            sb.Replace("&", "-");
            sb.Replace("+", "");
            sb.Replace("*", "");
            sb.Replace("\"", "");
            sb.Replace("!", "");
            sb.Replace("€", "euro");
            sb.Replace("ª", "");
            sb.Replace("ä", "a");
            sb.Replace("ë", "e");
            sb.Replace("ï", "i");
            sb.Replace("ö", "o");
            sb.Replace("ü", "u");
            sb.Replace("Ã²", "");
            // "&sup2;" was already turned into "2" above, so only a literal superscript character
            // reaches this removal.
            sb.Replace("²", "");
            sb.Replace("Ã©", "");
            sb.Replace("Ã", "");
            sb.Replace("©", "");
            sb.Replace(",", "");
            sb.Replace("'", "");
            sb.Replace("(", "");
            sb.Replace(")", "");
            sb.Replace("<", "");
            sb.Replace(">", "");
            sb.Replace("[", "");
            sb.Replace("]", "");
            sb.Replace(":", "-");
            sb.Replace("|", "-");
            sb.Replace("\u00A0", "");

            str = sb.ToString();
            str = aSingleHyphenRegex.Replace(str, "-");
            return str;
        }

        /// <summary>
        /// Same removals as ReplaceUnconventionalCharacters, but hyphens and spaces are deleted and
        /// every separator is dropped instead of becoming "-", so no hyphen collapse is needed
        /// afterwards. Example: "Super Sport-900" becomes "SuperSport900".
        /// </summary>
        private static string ReplaceUnconventionalCharactersWithoutHypen(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return "";
            var sb = new StringBuilder();
            sb.Append(str);
            sb.Replace("-", "");
            sb.Replace(" ", "");
            sb.Replace(".", "");
            sb.Replace("à", "a");
            sb.Replace("á", "a");
            sb.Replace("è", "e");
            sb.Replace("ì", "i");
            sb.Replace("ò", "o");
            sb.Replace("ù", "u");
            sb.Replace("é", "e");
            sb.Replace("/", "");
            sb.Replace("&sup2;", "2");
            sb.Replace("&", "");
            sb.Replace("+", "");
            sb.Replace("*", "");
            sb.Replace("\"", "");
            sb.Replace("!", "");
            sb.Replace("€", "euro");
            sb.Replace("ª", "");
            sb.Replace("ä", "a");
            sb.Replace("ë", "e");
            sb.Replace("ï", "i");
            sb.Replace("ö", "o");
            sb.Replace("ü", "u");
            sb.Replace("Ã²", "");
            sb.Replace("²", "");
            sb.Replace("Ã©", "");
            sb.Replace("Ã", "");
            sb.Replace("©", "");
            sb.Replace(",", "");
            sb.Replace("'", "");
            sb.Replace("(", "");
            sb.Replace(")", "");
            sb.Replace("<", "");
            sb.Replace(">", "");
            sb.Replace("[", "");
            sb.Replace("]", "");
            sb.Replace("|", "");
            sb.Replace("\u00A0", "");

            str = sb.ToString();
            return str;
        }


        // Rende le stringhe compatibili con le url: Toglie gli spazi, le doppie parentesi eccetera
        public static string MakeUrlCompatible(this string str)
        {
            str = ReplaceUndesiderableCharacters(str);

            // EscapeUriString percent-encodes characters that are not allowed in a URI, such as an
            // uppercase accented letter left by the routine, but keeps reserved characters like
            // "?" and "#". The following ToLower also lowercases the hex digits, so "È" ends up as
            // "%c3%88".
            str = Uri.EscapeUriString(str);
            return str.ToLower();
        }

        /// <summary>
        /// Trim runs first so surrounding spaces do not turn into leading or trailing hyphens.
        /// </summary>
        public static string MakeSEOCompatible(this string str)
        {
            str = ReplaceUndesiderableCharacters(str.Trim());
            str = str.Replace("?", "");
            // Removing every hyphen after the replacement joins words together, so "Nuova Auto"
            // gives "Nuova-Auto" and then "nuovaauto". Trim on null input throws here, before any
            // replacement.
            str = str.Replace("-", "");
            str = Uri.EscapeUriString(str);
            return str.ToLower();
        }

        public static string MakeSEOCompatibleV2(this string str)
        {
            // Same as MakeUrlCompatible, except that surrounding spaces are trimmed first and so
            // never become edge hyphens.
            str = ReplaceUndesiderableCharacters(str.Trim());
            str = Uri.EscapeUriString(str);
            return str.ToLower();
        }

        public static string MakeSEOCompatibleV3(this string str)
        {
            // No URI escaping is applied, so characters the routine leaves in place, such as "+",
            // "?" or an uppercase accented letter, reach the result unchanged apart from
            // lowercasing.
            str = ReplaceSpecialCharacters(str.Trim());
            return str.ToLower();
        }

        /// <summary>
        /// Rimuove tutti i caratteri non ascii e i caratteri spuri SENZA ECCEZIONI
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string MakeNonAsciiClean(this string str)
        {
            str = ReplaceUndesiderableCharacters(str.Trim());            
            // Every character outside the 7-bit ASCII range left after the replacement is deleted,
            // so uppercase accented letters disappear. Example: "Città Ü" becomes "Citta-Ü" and
            // then "citta-".
            str = Regex.Replace(str, @"[^\u0000-\u007F]+", string.Empty);
            str = Regex.Replace(str, @"[\u0020]+", string.Empty);
            return str.ToLower();
        }

        /// <summary>
        /// Funzione di MakeSEO utilizzata per il routing dei path
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string MakePathSegmentsCompatible(this string str)
        {
            str = ReplaceUnconventionalCharacters(str.Trim());            
            // EscapeDataString also encodes reserved characters such as "?", "#" and "/", so the
            // result can only be one path segment. Example: "Serie 3 (F30)" becomes "Serie-3-F30"
            // and then "serie-3-f30".
            str = Uri.EscapeDataString(str);
            return str.ToLower();
        }

        public static string MakeMotorCyclePathSegmentsCompatible(this string str)
        {
            // Same escaping and lowercasing as MakePathSegmentsCompatible, but built on the
            // hyphen-free routine, so "Super Sport-900" becomes "supersport900".
            str = ReplaceUnconventionalCharactersWithoutHypen(str.Trim());
            str = Uri.EscapeDataString(str);
            return str.ToLower();
        }

        /// <summary>
        /// Per pulire una stringa dai caratteri che causano il crash del sistema apex sulle validation rules (' e ")
        /// </summary>        
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ClearApexString(this string str)
        {
            // Removes every single and double quote; null input throws on the Replace call.
            str = str.Replace("'", "").Replace("\"", "");
            return str;
        }

        #endregion

        #region MakeNumberFriendly methods

        /// <summary>
        /// The custom format "#,##0" rounds to a whole number and groups thousands with the it-IT
        /// separator, so 1234567.6 gives "1.234.568". Every overload here builds a new it-IT
        /// culture object on each call instead of caching one.
        /// </summary>
        public static string ToCustomNumeric(this int number)
        {
            return number.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumeric(this double number)
        {
            return number.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
        }
        public static string ToCustomNumeric(this decimal number)
        {
            return number.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumeric(this float number)
        {
            return number.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumericFriendly(this int number, string friendlyMessage = "n.d.")
        {
            // Only an exact zero gets the friendly text; a value such as 0.4 still formats as "0".
            if (number == 0)
                return friendlyMessage;
            return number.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumericFriendly(this double number, string friendlyMessage = "n.d.")
        {
            if (number == 0)
                return friendlyMessage;
            return number.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumericFriendly(this decimal number, string friendlyMessage = "n.d.")
        {
            if (number == 0)
                return friendlyMessage;
            return number.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumericFriendly(this float number, string friendlyMessage = "n.d.")
        {
            if (number == 0)
                return friendlyMessage;
            return number.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumeric(this string number)
        {
            double numberAsDouble;
            // double.TryParse uses the current culture, so under it-IT "1.234" parses as 1234,
            // while under an invariant culture it parses as 1.234 and formats as "1".
            if (double.TryParse(number, out numberAsDouble))
                return numberAsDouble.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
            else
                return string.Format(CultureInfo.CreateSpecificCulture("it-IT"), "{0:C}", number);
        }

        public static string ToCustomNumeric(this int? number)
        {
            if (number.HasValue)
                return number.Value.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
            else
                return "n.d.";
        }

        public static string ToCustomNumeric(this double? number)
        {
            if (number.HasValue)
                return number.Value.ToString("#,##0", (CultureInfo.CreateSpecificCulture("it-IT")));
            else
                return "n.d.";
        }

        public static string ToCustomNumeric(this decimal? number)
        {
            if (number.HasValue)
                return number.Value.ToString("#,##0", (CultureInfo.CreateSpecificCulture("it-IT")));
            else
                return "n.d.";
        }

        public static string ToCustomNumeric(this float? number)
        {
            if (number.HasValue)
                return number.Value.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
            else
                return "n.d.";
        }

        public static string ToCustomNumeric(this long? number)
        {
            if (number.HasValue)
                return number.Value.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
            else
                return "n.d.";
        }

        /// <summary>
        /// Two fixed decimals with grouping, for example 1234.5 gives "1.234,50"; a missing value
        /// gives "n.d.".
        /// </summary>
        public static string ToCustomNumericTwoDecimal(this double? number)
        {
            if (number.HasValue)
                return number.Value.ToString("#,##0.00", CultureInfo.CreateSpecificCulture("it-IT"));
            else
                return "n.d.";
        }

        public static string ToCustomNumericTwoDecimal(this float? number)
        {
            if (number.HasValue)
                return number.Value.ToString("#,##0.00", CultureInfo.CreateSpecificCulture("it-IT"));
            else
                return "n.d.";
        }

        public static string ToCustomNumericTwoDecimal(this double number)
        {
            return number.ToString("#,##0.00", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumericTwoDecimal(this float number)
        {
            return number.ToString("#,##0.00", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        public static string ToCustomNumericTwoDecimal(this string number)
        {
            double numberAsDouble;
            if (double.TryParse(number, out numberAsDouble))
                return numberAsDouble.ToString("#,##0.00", CultureInfo.CreateSpecificCulture("it-IT"));
            else
                return string.Format(CultureInfo.CreateSpecificCulture("it-IT"), "{0:C}", number);
        }

        /// <summary>
        /// Same output as the int? ToCustomNumeric overload, but the caller chooses the text shown
        /// for a missing value.
        /// </summary>
        public static string ToCustomNumericWithFallbackLabel(this int? number, string fallbackLabel)
        {
            if (number.HasValue)
                return number.Value.ToString("#,##0", CultureInfo.CreateSpecificCulture("it-IT"));
            else
                return fallbackLabel;
        }

        /// <summary>
        /// Valorize un numero intero approssimandolo alla sua cifra decimale più vicina in base a uno step
        /// es. step 1000 23570 -> 23.000, step 50 100300 -> 100.300, etc...
        /// </summary>
        /// <param name="source"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static int RoundToLowerIntegerByStep(this double source, int step)
        {
            // Values below the step are rounded up to the step itself, so 300 with step 1000
            // returns 1000.
            if (source < step)
                return step;

            // Each entry stores a leading digit group and its power-of-ten weight; their products
            // summed give the number with its lower digits cut off.
            List<QuotientLowestDivisor> quotientLowestDivisorList = new List<QuotientLowestDivisor>();
            int rest = (int)Math.Floor(source);
            int lowestDivisor;
            int quotient;
            int i = 0;
            do
            {
                // The exponent is the rounded base-10 logarithm minus one. For 23570, Log10 is
                // about 4.37, which rounds to 4, so i is 3 and the divisor is 1000.
                i = (int)Math.Round(Math.Log10(rest), MidpointRounding.AwayFromZero) - 1;
                lowestDivisor = (int)Math.Pow(10, i);
                // A divisor below 10 ends the split, leaving units in the remainder.
                if (lowestDivisor < 10)
                    break;
                // DivRem returns the quotient and leaves the remainder in rest for the next pass.
                // 23570 / 1000 gives quotient 23 and rest 570; since i is 3 the loop then stops
                // and the base is 23000.
                quotient = Math.DivRem(rest, lowestDivisor, out rest);
                quotientLowestDivisorList.Add(new QuotientLowestDivisor { Quotient = quotient, LowestDivisor = lowestDivisor });
            } while (i > 3);

            int base10DigitBasedResult = 0;
            foreach (var item in quotientLowestDivisorList)
            {
                base10DigitBasedResult += item.Quotient * item.LowestDivisor;
            }
            // The empty loop adds the step for as long as the next multiple still does not exceed
            // the source, ending on the last one that does. With step 1000, 23570 stays at 23000;
            // with step 500 it moves to 23500. For 100300 with step 50 the split gives 10 × 10000
            // and 30 × 10, so the base is already 100300.
            for (; source >= base10DigitBasedResult + step; base10DigitBasedResult += step)
            {
            }
            return base10DigitBasedResult;
        }

        /// <summary>
        /// One digit group from the split in RoundToLowerIntegerByStep: Quotient times
        /// LowestDivisor gives that group's contribution to the base value.
        /// </summary>
        public class QuotientLowestDivisor
        {
            public int Quotient { get; set; }
            public int LowestDivisor { get; set; }
        }
        #endregion


        /// <summary>
        /// The non-greedy pattern removes each "&lt;...&gt;" tag, but "." does not match a line
        /// break, so a tag that spans lines stays. Whitespace is not collapsed, unlike StripHtml,
        /// and a whitespace-only string is returned as is.
        /// </summary>
        public static string ToStripTag(this string str)
        {
            if (!string.IsNullOrEmpty(str))
                return Regex.Replace(str, "<.*?>", string.Empty);
            return "";
        }

        /// <summary>
        /// Converte una stringa in una stringa valida per il marcamento XML
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToXMLEscaped(this string str)
        {
            // SecurityElement.Escape replaces the five XML-significant characters <, >, &, " and '
            // with their entities; null or empty input gives "".
            if (!string.IsNullOrEmpty(str))
                return SecurityElement.Escape(str);
            return "";
        }


        /// <summary>
        /// Converte un bool in una formattazione personalizzata
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToCustomBool(this bool value)
        {
            return value ? "Si" : "No";
        }

        /// <summary>
        /// Converte una data in una formattazione eventualmente con un prefisso della data personalizzata
        /// </summary>
        /// <param name="date"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static string ToCustomDate(this DateTime? date, string prefix)
        {
            if (!date.HasValue) return "";
            // The date is formatted as day-month-year with hyphens after the prefix and one space;
            // a null prefix still leaves the leading space.
            return prefix + " " + date.Value.ToString("dd-MM-yyyy", CultureInfo.CreateSpecificCulture("it-IT"));
        }

        /// <summary>
        /// Trasforma una strina in una data cercando di analizzarla in vari formati
        /// </summary>
        /// <param name="StrDatetime"></param>
        /// <returns></returns>
        public static DateTime StringToDatetime(this string StrDatetime)
        {
            DateTime convertedDatetime;
            // Parsing uses the current culture's formats; null or unparsable input gives
            // DateTime.MinValue instead of throwing, so callers must compare against MinValue to
            // detect failure.
            if (!DateTime.TryParse(StrDatetime, out convertedDatetime))
                convertedDatetime = DateTime.MinValue;
            return convertedDatetime;
        }

        public static String Truncate(this string value, int maxChars)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            // Longer strings are cut to maxChars and then "..." is added, so the result can be up
            // to three characters longer than maxChars; "Automobile" with 4 gives "Auto...".
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }

        public static string TruncateAtWord(this string value, int length)
        {
            // Strings shorter than the limit, or with no space at or after it, come back
            // unchanged, and null stays null.
            if (value == null || value.Length < length || value.IndexOf(" ", length) == -1)
                return value;

            // The cut falls at the first space at or after the limit, so the word crossing the
            // limit is kept whole. For "nuova auto usata" with 7, the next space is at index 10,
            // so the result is "nuova auto", with no ellipsis.
            return value.Substring(0, value.IndexOf(" ", length));
        }

        public static string TruncateAbsolute(this string value, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            // A limit of zero or less means no limit; otherwise the string is cut exactly at
            // maxLength with no ellipsis and no word boundary check.
            return maxLength <= 0 ? value : value.Substring(0, Math.Min(value.Length, maxLength));
        }

        public static string ToOnlyLastCharacters(this string value, int numOfLastChars)
        {
            if (string.IsNullOrWhiteSpace(value)) return value;
            if (value.Length <= numOfLastChars)
                return value;

            // Keeps the tail: "AB123CD" with 3 gives "3CD". Null or blank input is returned as is
            // rather than turned into "".
            return value.Substring(value.Length - numOfLastChars);
        }


        #region Data property formattin

        /// <summary>
        /// Formatta il valore con la virgola per i consumi
        /// </summary>
        /// <param name="fuelEconomy"></param>
        /// <returns></returns>
        public static string FormatFuelEconomy(this string fuelEconomy)
        {
            try
            {

                // The stored value is in tenths, so "65" parses to 6.5 before formatting. Parsing
                // uses the current culture.
                float fuel = Single.Parse(fuelEconomy);
                fuel = fuel / 10;
                // "N" formats with the current culture's grouping and two decimals, for example
                // "6,50" under it-IT. Any failure, including null or non-numeric input, ends in
                // the catch and gives "n.d.".
                return fuel.ToString("N");
            }
            catch
            {
                return "n.d.";
            }
        }

        /// <summary>
        /// Formatta il valore con la virgola per le emissioni del co2
        /// </summary>
        /// <param name="co2emissioncombined"></param>
        /// <returns></returns>
        public static string FormatCO2EmissionCombined(this string co2emissioncombined)
        {
            try
            {
                // Same tenths scaling as fuel economy: "1234" becomes 123.4 and formats as
                // "123,40" under it-IT.
                float co2 = Single.Parse(co2emissioncombined);
                co2 = co2 / 10;
                return co2.ToString("N");
            }
            catch
            {
                return "n.d.";
            }
        }

        /// <summary>
        /// Formatta la parte intera del valore per le emissioni del co2
        /// </summary>
        /// <param name="co2emissioncombined"></param>
        /// <returns></returns>
        public static string FormatCO2EmissionCombinedIntPart(this string co2emissioncombined)
        {
            try
            {
                // Only whole-number input parses; "123.4" throws and yields "n.d.".
                int co2 = Int32.Parse(co2emissioncombined);
                // Integer division drops the last digit instead of rounding, so "1237" gives
                // "123".
                co2 = co2 / 10;
                return co2.ToString();
            }
            catch
            {
                return "n.d.";
            }
        }

        public static string FormatEmissionClass(this string emissionclass, string friendly = "n.d.")
        {
            if (string.IsNullOrWhiteSpace(emissionclass))
                return friendly;

            // The prefix test ignores case using it-IT rules, so "EURO6" qualifies as well as
            // "euro6".
            if (emissionclass.StartsWith("euro", true, CultureInfo.CreateSpecificCulture("it-IT")))
            {
                // The whole value is lowercased and then every "euro" is replaced, so "EURO6D"
                // becomes "euro6d" and then "Euro 6d"; values without the prefix keep their
                // original casing.
                return emissionclass.ToLower().Replace("euro", "Euro ");
            }
            else
            {
                return emissionclass;
            }
        }

        public static bool IsIntegerNumber(this string number)
        {
            int num = 0;
            // TryParse with default integer style accepts a sign and surrounding whitespace, so "
            // 42 " is true, while decimals or values outside the Int32 range such as "3000000000"
            // are false.
            return Int32.TryParse(number, out num);
        }

        #endregion
               

        public static string ToCustomNumericF3(this double? number)
        {
            // "F3" always shows three decimals with no thousands grouping, so 1234.5 gives
            // "1234,500".
            if (number.HasValue)
                return number.Value.ToString("F3", (CultureInfo.CreateSpecificCulture("it-IT")));
            else
                return "n.d.";
        }

        public static string ToCustomNumericC0(this double? number)
        {
            // Currency format with no decimals, using the it-IT euro symbol and "." grouping, so
            // amounts are rounded to whole euros.
            if (number.HasValue)
                return number.Value.ToString("C0", (CultureInfo.CreateSpecificCulture("it-IT")));
            else
                return "n.d.";
        }

        /// <summary>
        /// Result of GetTypeVehicleFromString; "all" is the fallback for any text not recognised.
        /// </summary>
        public enum TypeVehicle
        {
            nuove = 0,
            usate = 1,
            km0 = 2,
            all = 3
        }

        public static TypeVehicle GetTypeVehicleFromString(this string StrTypeVehicle)
        {
            // Matching is case-insensitive and accepts masculine, feminine and plural forms, plus
            // "km0" with or without a space; null input throws on ToLower.
            switch (StrTypeVehicle.ToLower())
            {
                case "nuovo":
                case "nuove":
                case "nuova":
                    return TypeVehicle.nuove;

                case "usato":
                case "usate":
                case "usata":
                    return TypeVehicle.usate;

                case "km0":
                case "km 0":
                    return TypeVehicle.km0;

                default:
                    return TypeVehicle.all;
            }
        }



        /// <summary>
        /// Expand Vehicle model categories
        /// </summary>
        /// <param name="gammaDto"></param>
        /// <returns></returns>
        public static string ExpandModelCategories(this gammaDto gammaDto)
        {
            // Removes a hyphen followed by digits, so "Suv-12" becomes "Suv".
            Regex pattern = new Regex(@"-\d+", RegexOptions.Compiled);
            string[] categories = gammaDto.categoriaModello.Split(';');
            var list = new List<string>();
            foreach (var category in categories)
            {
                // Each ";"-separated category loses its numeric suffix, has "&" turned into "_"
                // and its spaces removed, and the results are joined with spaces. Example: "City
                // Car-3;Suv&Crossover-7" gives "CityCar Suv_Crossover".
                list.Add(pattern.Replace(category, "").Replace("&", "_").StripWhiteSpaces());
            }
            return string.Join(" ", list);
        }

        /// <summary>
        /// Expand Vehicle model categories
        /// </summary>
        /// <param name="gammaDto"></param>
        /// <returns></returns>
        public static string ExpandModelCategoriesOrder(this gammaDto gammaDto)
        {
            // Unlike ExpandModelCategories, the ";" separators and numeric suffixes are kept:
            // "City Car-3;Suv-7" gives "CityCar-3;Suv-7".
            return gammaDto.categoriaModello.Replace("&", "_").StripWhiteSpaces();
        }

        /// <summary>
        /// Join a List of string with custom separator for the last element 
        /// usually instead of a comma ',' a conversational '&' or 'and' or 'ed' is used
        /// </summary>
        /// <param name="values"></param>
        /// <param name="recurrentSeparator"></param>
        /// <param name="lastSeparator"></param>
        /// <returns></returns>
        public static string JoinConversational(this List<string> values,string recurrentSeparator, string lastSeparator)
        {
            if (values.Count > 0)
            {
                if (values.Count == 1)
                {
                    return values[0];
                }
                else
                {
                    var arr = values.ToArray();
                    // All items but the last are joined with the recurring separator, then the
                    // last item is added after lastSeparator. ["a","b","c"] with ", " and " e "
                    // gives "a, b e c", and two items give "a e b". A null list throws on Count.
                    return string.Join(recurrentSeparator, arr, 0, arr.Length - 1) + lastSeparator + arr[(arr.Length - 1)];
                }              
                
            }

            return "";
        }
        
        /// <summary>
        /// See https://schema.org/openingHours
        /// </summary>
        /// <param name="sedeDto"></param>
        /// <returns></returns>
        public static string OpeningHoursSchemaOrg(this sedeDto sedeDto)
        {
            var sb = new StringBuilder();
            // Any missing piece (no location, no departments, no department of type "vendita", or
            // no hours) gives "". These checks run outside the try, so a department whose tipo is
            // null makes the lookup throw.
            if (sedeDto is null) return "";
            if (sedeDto.reparti is null) return "";
            if (sedeDto.reparti.Count <= 0) return "";
            if (!sedeDto.reparti.Any(r => r.tipo.ToLower() == "vendita")) return "";
            // Only the first department whose tipo equals "vendita" ignoring case is used; other
            // departments' hours are ignored.
            var reparto = sedeDto.reparti.FirstOrDefault(r => r.tipo.ToLower() == "vendita");
            if (reparto is null) return "";
            if (reparto.orari is null) return "";
            
            // Reused for each day; every day's non-continuous branch reassigns it with "=" before
            // appending, so nothing carries over from the previous day.
            string intervalli = "";
            try
            {
                // A continuous day is written as one range from the morning opening to the
                // afternoon closing, and the closed flags are not consulted. Monday has no ", " in
                // front because it is the first entry.
                if (reparto.orari.lunedi.continuato)
                    sb.AppendFormat("Mo {0}-{1}",
                           reparto.orari.lunedi.mattino.open,
                           reparto.orari.lunedi.pomeriggio.close
                       );
                else
                {
                    // A non-continuous day lists each half that is not closed as "open-close",
                    // joined by a space, for example "Mo 09:00-12:30 15:00-19:00"; if both halves
                    // are closed the day is left out.
                    intervalli = reparto.orari.lunedi.mattino.closed ? "" : reparto.orari.lunedi.mattino.open + "-" + reparto.orari.lunedi.mattino.close;
                    intervalli += reparto.orari.lunedi.pomeriggio.closed ? "" : " " + reparto.orari.lunedi.pomeriggio.open + "-" + reparto.orari.lunedi.pomeriggio.close;
                    intervalli = intervalli.Trim();
                    if (!string.IsNullOrEmpty(intervalli))
                    {
                        sb.AppendFormat("Mo {0}", intervalli);
                    }
                }

                if (reparto.orari.martedi.continuato)
                {
                    // Each later day is preceded by ", ", which keeps the schema.org list form "Mo
                    // ..., Tu ..." with one entry per day; days with equal hours are not merged.
                    sb.Append(", ");
                    sb.AppendFormat("Tu {0}-{1}",
                           reparto.orari.martedi.mattino.open,
                           reparto.orari.martedi.pomeriggio.close
                       );
                }
                else
                {
                    intervalli = reparto.orari.martedi.mattino.closed ? "" : reparto.orari.martedi.mattino.open + "-" + reparto.orari.martedi.mattino.close;
                    intervalli += reparto.orari.martedi.pomeriggio.closed ? "" : " " + reparto.orari.martedi.pomeriggio.open + "-" + reparto.orari.martedi.pomeriggio.close;
                    intervalli = intervalli.Trim();
                    if (!string.IsNullOrEmpty(intervalli))
                    {
                        sb.Append(", ");
                        sb.AppendFormat("Tu {0}", intervalli);
                    }
                }

                if (reparto.orari.mercoledi.continuato)
                {
                    sb.Append(", ");
                    sb.AppendFormat("We {0}-{1}",
                           reparto.orari.mercoledi.mattino.open,
                           reparto.orari.mercoledi.pomeriggio.close
                       );
                }
                else
                {
                    intervalli = reparto.orari.mercoledi.mattino.closed ? "" : reparto.orari.mercoledi.mattino.open + "-" + reparto.orari.mercoledi.mattino.close;
                    intervalli += reparto.orari.mercoledi.pomeriggio.closed ? "" : " " + reparto.orari.mercoledi.pomeriggio.open + "-" + reparto.orari.mercoledi.pomeriggio.close;
                    intervalli = intervalli.Trim();
                    if (!string.IsNullOrEmpty(intervalli))
                    {
                        sb.Append(", ");
                        sb.AppendFormat("We {0}", intervalli);
                    }
                }

                if (reparto.orari.giovedi.continuato)
                {
                    sb.Append(", ");
                    sb.AppendFormat("Th {0}-{1}",
                           reparto.orari.giovedi.mattino.open,
                           reparto.orari.giovedi.pomeriggio.close
                       );
                }
                else
                {
                    intervalli = reparto.orari.giovedi.mattino.closed ? "" : reparto.orari.giovedi.mattino.open + "-" + reparto.orari.giovedi.mattino.close;
                    intervalli += reparto.orari.giovedi.pomeriggio.closed ? "" : " " + reparto.orari.giovedi.pomeriggio.open + "-" + reparto.orari.giovedi.pomeriggio.close;
                    intervalli = intervalli.Trim();
                    if (!string.IsNullOrEmpty(intervalli))
                    {
                        sb.Append(", ");
                        sb.AppendFormat("Th {0}", intervalli);
                    }
                }

                if (reparto.orari.venerdi.continuato)
                {
                    sb.Append(", ");
                    sb.AppendFormat("Fr {0}-{1}",
                           reparto.orari.venerdi.mattino.open,
                           reparto.orari.venerdi.pomeriggio.close
                       );
                }
                else
                {
                    intervalli = reparto.orari.venerdi.mattino.closed ? "" : reparto.orari.venerdi.mattino.open + "-" + reparto.orari.venerdi.mattino.close;
                    intervalli += reparto.orari.venerdi.pomeriggio.closed ? "" : " " + reparto.orari.venerdi.pomeriggio.open + "-" + reparto.orari.venerdi.pomeriggio.close;
                    intervalli = intervalli.Trim();
                    if (!string.IsNullOrEmpty(intervalli))
                    {
                        sb.Append(", ");
                        sb.AppendFormat("Fr {0}", intervalli);
                    }
                }


                if (reparto.orari.sabato.continuato)
                {                    
                    sb.Append(", ");
                    sb.AppendFormat("Sa {0}-{1}",
                           reparto.orari.sabato.mattino.open,
                           reparto.orari.sabato.pomeriggio.close
                       );
                }
                else
                {
                    intervalli = reparto.orari.sabato.mattino.closed ? "" : reparto.orari.sabato.mattino.open + "-" + reparto.orari.sabato.mattino.close;
                    intervalli += reparto.orari.sabato.pomeriggio.closed ? "" : " " + reparto.orari.sabato.pomeriggio.open + "-" + reparto.orari.sabato.pomeriggio.close;
                    intervalli = intervalli.Trim();
                    if (!string.IsNullOrEmpty(intervalli))
                    {
                        sb.Append(", ");
                        sb.AppendFormat("Sa {0}", intervalli);
                    }
                }

                if (reparto.orari.domenica.continuato)
                {
                    sb.Append(", ");
                    sb.AppendFormat("Su {0}-{1}",
                           reparto.orari.domenica.mattino.open,
                           reparto.orari.domenica.pomeriggio.close
                       );
                }
                else
                {
                    intervalli = reparto.orari.domenica.mattino.closed ? "" : reparto.orari.domenica.mattino.open + "-" + reparto.orari.domenica.mattino.close;
                    intervalli += reparto.orari.domenica.pomeriggio.closed ? "" : " " + reparto.orari.domenica.pomeriggio.open + "-" + reparto.orari.domenica.pomeriggio.close;
                    intervalli = intervalli.Trim();
                    if (!string.IsNullOrEmpty(intervalli))
                    {
                        sb.Append(", ");
                        sb.AppendFormat("Su {0}", intervalli);
                    }
                }
            }
            catch
            {
            }

            // If Monday was left out, the string would start with ", "; TrimStart removes it, so a
            // closed Monday and a continuous Tuesday from 09:00 to 19:00 give "Tu 09:00-19:00". If
            // a day or a half is null, the empty catch above ends the loop early and whatever was
            // built before that day is returned.
            return sb.ToString().TrimStart(',', ' ');
        }


        public static IEnumerable<T> OrEmptyIfNull<T>(this IEnumerable<T> source)
        {
            // Lets callers enumerate a possibly null sequence without a null check.
            return source ?? Enumerable.Empty<T>();
        }

        public static String OrEmptyIfNull(this String source)
        {
            return source ?? string.Empty;
        }

        public static string AsNullIfEmpty(this String str)
        {
            // Whitespace-only strings count as empty and become null; any other string is returned
            // untrimmed.
            if (string.IsNullOrWhiteSpace(str))
                return null;
            else
                return str;
        }


        public static VehicleTypeEnum ToVehicleTypeEnum(this string str)
        {           
            if (string.IsNullOrWhiteSpace(str))
                return VehicleTypeEnum.Automobile;

            // The letter codes are matched without regard to case; null, blank, unlisted or
            // multi-letter input all fall back to Automobile.
            switch (str.ToUpper())
            {
                case "A":
                    return VehicleTypeEnum.Automobile;
                case "C":
                    return VehicleTypeEnum.Commercial;
                case "F":
                    return VehicleTypeEnum.Truck;
                case "R":
                    return VehicleTypeEnum.Trailer;
                case "M":
                    return VehicleTypeEnum.Motorcycle;
                case "B":
                    return VehicleTypeEnum.EBike;
                default:
                    return VehicleTypeEnum.Automobile;
            }        
        }

        /// <summary>
        /// Shuffles the element order of the specified list.
        /// </summary>
        public static List<T> Shuffle<T>(this List<T> list, int seed = -1)
        {
            // A seed of 0 or more creates a dedicated Random, so the same seed and list give the
            // same order on every call; the default -1 uses the shared unseeded source and gives a
            // different order each time.
            Random random = seed > -1 ? new Random(seed) : rng;
            // The list is copied first, so the caller's list keeps its order and a new list is
            // always returned; a null list throws here.
            List<T> shuffled = list.ToList();
            var i = shuffled.Count;
            // Fisher-Yates shuffle: walking i down from the last index to 1, each position is
            // swapped with a random index from 0 to i, giving every permutation equal probability.
            // Lists with zero or one item skip the loop and come back as plain copies.
            while (i > 1)
            {
                i--;
                // Next(i + 1) returns a value from 0 to i inclusive, so an element may be swapped
                // with itself; that keeps the shuffle uniform.
                int j = random.Next(i + 1);
                T temp = shuffled[j];
                shuffled[j] = shuffled[i];
                shuffled[i] = temp;
            }
            return shuffled;
        }

    }
}
