// Stand-in for the WellaVio financing API of creditpower.it: the SOAP calls wellaviostock (the financing of
// a car) and wellaviostockdurate (the durations available), answered from the amounts in each request.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    /// <summary>
    /// Finances price less advance plus a fixed fee at a fixed TAN, in 12 to 84 monthly instalments;
    /// an amount below the minimum, or another duration, is refused with an error code.
    /// </summary>
    public sealed class WellaVioServer : IDisposable
    {
        public const string FinanziamentoPath = "/CreditPower/soap/wellaviostock.wsdl";
        public const string RatePath = "/CreditPower/soap/wellaviostockdurate.wsdl";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace WellaVio = "http://creditpower.it/wellavio";
        private static readonly int[] Durations = { 12, 24, 36, 48, 60, 72, 84 };

        private readonly StubServer _server;

        public double TAN { get; }
        public double Spese { get; }
        public double ImportoMinimo { get; }
        public string UrlFinanziamento => _server.BaseUrl + FinanziamentoPath;
        public string UrlRate => _server.BaseUrl + RatePath;

        public WellaVioServer(double tan = 6.9, double spese = 300, double importoMinimo = 2000)
        {
            TAN = tan;
            Spese = spese;
            ImportoMinimo = importoMinimo;
            _server = new StubServer(app =>
            {
                app.MapPost(FinanziamentoPath, (HttpRequest request) => Answer(request, Financing));
                app.MapPost(RatePath, (HttpRequest request) => Answer(request, Durate));
            });
        }

        private static IResult Answer(HttpRequest request, Func<XElement, XElement> reply)
        {
            string body = new StreamReader(request.Body).ReadToEndAsync().GetAwaiter().GetResult();
            XElement payload;
            try
            {
                payload = XDocument.Parse(body).Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
            }
            catch (Exception)
            {
                return Results.BadRequest();
            }
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", Soap.NamespaceName),
                new XElement(Soap + "Body", reply(payload)));
            return Results.Text(envelope.ToString(SaveOptions.DisableFormatting), "text/xml");
        }

        private XElement Financing(XElement request)
        {
            double amount = Value(request, "prezzoVeicolo") - Value(request, "importoAnticipo");
            int n = (int)Value(request, "numeroRate");
            var response = new XElement(WellaVio + "wellaVioStockResponse");
            if (amount < ImportoMinimo || !Durations.Contains(n))
            {
                return Error(response, amount < ImportoMinimo ? 2 : 3,
                    amount < ImportoMinimo ? "Importo da finanziare inferiore al minimo" : "Durata non disponibile");
            }
            double financed = amount + Spese;
            double rata = Rata(financed, n);
            response.Add(Element("CodiceErrore", 0), Element("DescrizioneErrore", ""), Element("ImportoFinanziato", financed),
                Element("NumeroRate", n), Element("ImportoRata", rata), Element("TAN", TAN), Element("TAEG", Taeg(amount, rata, n)));
            return response;
        }

        private XElement Durate(XElement request)
        {
            double amount = Value(request, "prezzoVeicolo") - Value(request, "importoAnticipo");
            var response = new XElement(WellaVio + "wellaVioStockDurateResponse");
            if (amount < ImportoMinimo)
            {
                return Error(response, 2, "Importo da finanziare inferiore al minimo");
            }
            response.Add(Element("CodiceErrore", 0), Element("DescrizioneErrore", ""));
            foreach (int n in Durations)
            {
                response.Add(new XElement(WellaVio + "InfoRate", Element("NumeroRate", n), Element("ImportoRata", Rata(amount + Spese, n))));
            }
            return response;
        }

        private double Rata(double financed, int n)
        {
            double r = TAN / 1200;
            return Math.Round(r == 0 ? financed / n : financed * r / (1 - Math.Pow(1 + r, -n)), 2);
        }

        /// <summary>The yearly rate at which the amount paid out equals the instalments.</summary>
        private static double Taeg(double amount, double rata, int n)
        {
            double low = 0, high = 1;
            for (int i = 0; i < 100; i++)
            {
                double x = (low + high) / 2;
                double present = Enumerable.Range(1, n).Sum(k => rata / Math.Pow(1 + x, k / 12.0));
                if (present > amount)
                {
                    low = x;
                }
                else
                {
                    high = x;
                }
            }
            return Math.Round((low + high) * 50, 2);
        }

        private static XElement Error(XElement response, int code, string description)
        {
            response.Add(Element("CodiceErrore", code), Element("DescrizioneErrore", description));
            return response;
        }

        private static XElement Element(string name, object value)
        {
            return new XElement(WellaVio + name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static double Value(XElement request, string name)
        {
            var element = request.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return element == null ? 0 : double.Parse(element.Value, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
