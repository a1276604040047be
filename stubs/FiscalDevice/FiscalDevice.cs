// Stand-in for the Kenyan virtual sales control unit (a device the plug-in talks to over HTTP):
// a small HTTP server answering the two routes the plug-in's Worker calls, its answers computed
// from each request. See the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FiscalDevice
{
    public sealed class FiscalDeviceServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _serialNumber;
        private readonly Dictionary<string, JObject> _receiptsByInvoice = new Dictionary<string, JObject>();
        private readonly Dictionary<string, int> _receiptNumbers = new Dictionary<string, int>();
        /// <summary>
        /// Receipt counters and stored receipts live only in memory, so each start of this stub
        /// reports zero receipts and forgets earlier invoices, whereas a real control unit keeps
        /// its counters.
        /// </summary>
        private int _totalReceipts;

        /// <param name="prefix">Where it listens, e.g. http://localhost:9090/ (the plug-in's Endpoint setting).</param>
        public FiscalDeviceServer(string prefix, string serialNumber = "TX1C0374")
        {
            _serialNumber = serialNumber;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Every sale request it was sent, as received.</summary>
        public List<JObject> SalesReceived { get; } = new List<JObject>();

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:9090/";
            using (new FiscalDeviceServer(prefix, args.Length > 1 ? args[1] : "TX1C0374"))
            {
                Console.WriteLine("Fiscal device stand-in listening on " + prefix + " (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                JObject answer;
                lock (_receiptsByInvoice)
                    answer = Answer(context.Request.Url.AbsolutePath, context.Request.Headers, body);
                Console.WriteLine($"{context.Request.Url.AbsolutePath} -> {answer["resultCd"]} {answer["resultMsg"]}");
                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JObject Answer(string path, System.Collections.Specialized.NameValueCollection headers, string body)
        {
            JObject request;
            try
            {
                request = JObject.Parse(body);
            }
            catch (Exception)
            {
                return Result("910", "Request is not valid JSON");
            }

            if ((string)request["tin"] != headers["tin"] || (string)request["bhfId"] != headers["bhfId"])
                return Result("910", "The tin and bhfId headers do not match the request");

            switch (path)
            {
                case "/initializer/selectInitInfo":
                    return SelectInitInfo(request);
                case "/trnsSales/saveSales":
                    SalesReceived.Add(request);
                    return SaveSales(request);
                default:
                    return Result("404", "Unknown route " + path);
            }
        }

        private JObject SelectInitInfo(JObject request)
        {
            if ((string)request["dvcSrlNo"] != _serialNumber)
                return Result("901", "Device serial number " + request["dvcSrlNo"] + " is not this device");
            var info = new JObject
            {
                ["tin"] = request["tin"],
                ["bhfId"] = request["bhfId"],
                ["dvcId"] = _serialNumber,
                ["sdcId"] = "KRACU" + _serialNumber,
                ["mrcNo"] = "WIS" + _serialNumber,
                ["lastSaleRcptNo"] = _totalReceipts,
                ["lastPchsInvcNo"] = 0
            };
            return Result("000", "It is succeeded", new JObject { ["info"] = info });
        }

        private JObject SaveSales(JObject request)
        {
            var items = request["itemList"] as JArray;
            if (items == null || items.Count == 0)
                return Result("910", "The sale has no items");
            var receiptType = (string)request["rcptTyCd"];
            if (receiptType != "S" && receiptType != "R")
                return Result("910", "Unknown receipt type " + receiptType);

            var invoiceKey = $"{request["tin"]}/{request["bhfId"]}/{request["invcNo"]}";
            if (_receiptsByInvoice.TryGetValue(invoiceKey, out var stored))
                return Result("924", "Invoice number already exists", stored);

            _receiptNumbers.TryGetValue(receiptType, out var receiptNumber);
            _receiptNumbers[receiptType] = ++receiptNumber;
            _totalReceipts++;
            var receipt = new JObject
            {
                ["rcptNo"] = receiptNumber,
                ["totRcptNo"] = _totalReceipts,
                ["intrlData"] = Digest("intrl", request.ToString(), 26),
                ["rcptSign"] = Digest("sign", $"{invoiceKey}/{receiptType}/{request["totAmt"]}/{request["totTaxAmt"]}/{receiptNumber}", 16),
                ["vsdcRcptPbctDate"] = DateTime.Now.ToString("yyyyMMddHHmmss"),
                ["sdcId"] = "KRACU" + _serialNumber,
                ["mrcNo"] = "WIS" + _serialNumber
            };
            _receiptsByInvoice[invoiceKey] = receipt;
            return Result("000", "It is succeeded", receipt);
        }

        /// <summary>
        /// Internal data and signatures here are the leading hex digits of a SHA-256 over a purpose
        /// tag and the text, so an identical request always gets identical values; a real control
        /// unit computes them with its own keys.
        /// </summary>
        private static string Digest(string purpose, string text, int length)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(purpose + "|" + text));
                return string.Concat(hash.Select(b => b.ToString("X2"))).Substring(0, length);
            }
        }

        private static JObject Result(string code, string message, JObject data = null) => new JObject
        {
            ["resultCd"] = code,
            ["resultMsg"] = message,
            ["resultDt"] = DateTime.Now.ToString("yyyyMMddHHmmss"),
            ["data"] = data
        };
    }
}
