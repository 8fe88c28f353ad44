// Stand-in for the Cardmarket API and Scryfall's bulk data, which can't be reached here; not the real services.
// It listens on 127.0.0.1 at the port given and serves what lies in the data folder given:
//   GET <base>/stock/file   the seller's stock file, from stock.csv, signed with the secrets of the beacon.cfg given
//   GET <base>/bulk-data    Scryfall's list of bulk files, one for each *.json file; a GET of a listed download_uri sends the file
// Anything else: 404.
// Usage: dotnet run --project stubs/ApiStub -- <port> <beacon.cfg> <data folder>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;

namespace ApiStub
{
    class Program
    {
        static Dictionary<string, string> settings;
        static string dataFolder;

        static void Main(string[] args)
        {
            settings = File.ReadAllLines(args[1]).Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
            dataFolder = args[2];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url + " " + context.Response.StatusCode);
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string bulkFile = Path.Combine(dataFolder, Path.GetFileName(path));
            if (request.HttpMethod != "GET")
            {
                response.StatusCode = 404;
            }
            else if (path.EndsWith("/stock/file"))
            {
                if (!SignatureVerifies(request))
                {
                    response.StatusCode = 401;
                    return;
                }
                string stock = Convert.ToBase64String(Gzip(StockFile(request.QueryString["idGame"] ?? "1", request.QueryString["isSealed"] ?? "false", request.QueryString["idLanguage"])));
                Send(response, "application/xml", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><response><stock>" + stock + "</stock></response>"));
            }
            else if (path.EndsWith("/bulk-data"))
            {
                string downloadBase = request.Url.GetLeftPart(UriPartial.Path);
                downloadBase = downloadBase.Substring(0, downloadBase.Length - "bulk-data".Length);
                var data = Directory.GetFiles(dataFolder, "*.json").Select(Path.GetFileName).Select(file =>
                {
                    string type = Regex.Replace(Path.GetFileNameWithoutExtension(file), "-[0-9]+$", "");
                    // Each entry has only object, type, name and download_uri, and the list has
                    // only object and data, whereas Scryfall's bulk-data entries also carry fields
                    // such as id, updated_at, size and description, and its lists carry has_more.
                    return new
                    {
                        @object = "bulk_data",
                        type = type.Replace('-', '_'),
                        name = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(type.Replace('-', ' ')),
                        download_uri = downloadBase + file
                    };
                });
                Send(response, "application/json", JsonSerializer.SerializeToUtf8Bytes(new { @object = "list", data }));
            }
            else if (bulkFile.EndsWith(".json") && File.Exists(bulkFile))
            {
                Send(response, "application/json", File.ReadAllBytes(bulkFile));
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        // OAuth 1.0 HMAC-SHA1: the signature over the method, the URL without its query and all parameters sorted.
        static bool SignatureVerifies(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("OAuth "))
            {
                return false;
            }
            Dictionary<string, string> oAuth = Regex.Matches(header, "(oauth_[a-z_]+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
            if (!oAuth.Remove("oauth_signature", out string signature))
            {
                return false;
            }
            // The secrets come from the config whatever oauth_consumer_key and oauth_token say,
            // whereas an OAuth 1.0 provider picks the secrets by those tokens.
            List<(string Name, string Value)> parameters = oAuth.Select(p => (Encode(p.Key), Encode(p.Value))).ToList();
            foreach (string name in request.QueryString.AllKeys)
            {
                parameters.Add((Encode(name), Encode(request.QueryString[name])));
            }
            string normalized = string.Join("&", parameters.OrderBy(p => p.Name, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal).Select(p => p.Name + "=" + p.Value));
            string baseString = "GET&" + Encode(request.Url.GetLeftPart(UriPartial.Path)) + "&" + Encode(normalized);
            using HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Encode(settings["appSecret"]) + "&" + Encode(settings["accessSecret"])));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString))) == signature;
        }

        // The rows of stock.csv for the game, sealed state and language asked for, without the idGame and isSealed columns.
        static byte[] StockFile(string idGame, string isSealed, string idLanguage)
        {
            CsvConfiguration config = new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = ";" };
            StringWriter stockFile = new StringWriter();
            using (CsvReader reader = new CsvReader(new StreamReader(Path.Combine(dataFolder, "stock.csv")), config))
            using (CsvWriter writer = new CsvWriter(stockFile, config))
            {
                reader.Read();
                reader.ReadHeader();
                string[] header = reader.HeaderRecord;
                int game = Array.IndexOf(header, "idGame");
                int sealedColumn = Array.IndexOf(header, "isSealed");
                int language = Array.IndexOf(header, "Language");
                int[] kept = Enumerable.Range(0, header.Length).Where(i => i != game && i != sealedColumn).ToArray();
                foreach (int i in kept)
                {
                    writer.WriteField(header[i]);
                }
                writer.NextRecord();
                while (reader.Read())
                {
                    string[] row = reader.Parser.Record;
                    if (row[game] == idGame && string.Equals(row[sealedColumn], isSealed, StringComparison.OrdinalIgnoreCase) && (idLanguage == null || row[language] == idLanguage))
                    {
                        foreach (int i in kept)
                        {
                            writer.WriteField(row[i]);
                        }
                        writer.NextRecord();
                    }
                }
            }
            return Encoding.UTF8.GetBytes(stockFile.ToString());
        }

        static byte[] Gzip(byte[] content)
        {
            MemoryStream compressed = new MemoryStream();
            using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                gzip.Write(content);
            }
            return compressed.ToArray();
        }

        static string Encode(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        static void Send(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body);
        }
    }
}
