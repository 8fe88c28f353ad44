/*
 * Runs the built Beacon program against a local API stub and checks what it writes to SQLite and
 * prints. The class fixture starts the stub once, with a stock CSV and a bulk card file, and each
 * test gets a fresh working folder whose config points both APIs at the stub's port. Tests run
 * Beacon with "stock", "beacon" or "scryfall", or with no argument for all three jobs, then read
 * the resulting tables through Rows. The stock table name depends on today's date, which is fixed
 * once per test run.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Beacon.Tests
{
    // The API stand-in, started once on a free port of 127.0.0.1 with a seller's stock table and a Scryfall bulk file.
    public class ApiStubFixture : IDisposable
    {
        /// <summary>
        /// Chosen by the constructor before the stub starts; Config embeds it in both API URLs.
        /// </summary>
        public readonly int Port;
        readonly Process stub;

        public ApiStubFixture()
        {
            // Binding to port 0 makes the OS pick a free loopback port; the listener is stopped
            // right away so the stub can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string data = Programs.NewFolder();
            File.WriteAllText(Path.Combine(data, "stub.cfg"), Config("app secret+1"));
            // Six rows covering a quoted name holding the ';' separator, a sealed row with onSale
            // 0, a row with empty expansion fields and a row of another game.
            File.WriteAllText(Path.Combine(data, "stock.csv"), string.Join("\n",
                "idArticle;idProduct;English Name;Local Name;Exp.;Exp. Name;Price;Language;Comments;Amount;onSale;idCurrency;Currency Code;idGame;isSealed",
                "101;2001;Lightning Bolt;Lightning Bolt;M10;Magic 2010;1.25;1;;4;1;1;EUR;1;false",
                "102;2002;\"Bolt; Foil\";Blitzschlag;M10;Magic 2010;0.29;3;mint;2;1;1;EUR;1;false",
                "103;3001;Magic 2010 Booster;Magic 2010 Booster;M10;Magic 2010;4.50;1;;10;0;1;EUR;1;true",
                "104;3002;Magic 2010 Booster;Magic 2010 Booster;M10;Magic 2010;4.00;3;;5;1;1;EUR;1;true",
                "105;4001;Deck Box;Deck Box;;;2.00;1;;3;1;1;EUR;99;true",
                "106;5001;Other Game Card;Other Game Card;XYZ;Other Set;9.99;1;;1;1;1;EUR;3;false", ""));
            // Besides the two cards, the third object has no id, which is what the scryfall test
            // expects to see skipped.
            File.WriteAllText(Path.Combine(data, "default-cards-20261218100000.json"), @"[
  {""object"":""card"",""id"":""0000579f-7b35-4ed3-b44c-db2a538066fe"",""name"":""Fury Sliver"",""cardmarket_id"":13850,""mtgo_id"":25527,""cmc"":6.0,""colors"":[""R""],""set"":""tsp"",""set_name"":""Time Spiral"",
   ""image_uris"":{""small"":""https://img.test/s/fury.jpg"",""normal"":""https://img.test/n/fury.jpg""},""legalities"":{""standard"":""not_legal"",""vintage"":""legal""},""prices"":{""usd"":""0.30"",""eur"":""0.25""}},
  {""object"":""card"",""id"":""00006596-1166-4a79-8443-ca9f82e6db4e"",""name"":""Kor Outfitter"",""cmc"":1.0,""set"":""zen"",""set_name"":""Zendikar"",
   ""image_uris"":{""small"":""https://img.test/s/kor.jpg""},""legalities"":{""standard"":""legal""},""prices"":{""usd"":null,""eur"":""0.10""}},
  {""object"":""card"",""name"":""Card Without Id""}
]");

            // The stub gets its port, its config file and its data folder, and runs inside that
            // data folder.
            stub = Programs.Start(Programs.ApiStub, data, Port.ToString(), Path.Combine(data, "stub.cfg"), data);
            // Blocks until the stub writes its first line, so no test reaches the port before
            // that.
            stub.StandardOutput.ReadLine();
            // Keeps reading the stub's remaining output so the redirected pipe never fills and
            // stalls it.
            stub.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public string Config(string appSecret)
        {
            // Both API URLs point at the stub. Only appSecret varies, and the wrong-secret test
            // passes a different one to provoke Unauthorized.
            return $"appToken=app\nappSecret={appSecret}\naccessToken=access\naccessSecret=access&secret\nsignatureMethod=HMAC-SHA1\nversion=1.0\n"
                + $"cardmarketApi=http://127.0.0.1:{Port}/ws/v2.0\nscryfallApi=http://127.0.0.1:{Port}\n";
        }

        // A working directory with its data folder "C:\beacon\" and the beacon.cfg in it.
        public string WorkingDirectory(string appSecret = "app secret+1")
        {
            // On Linux a backslash is an ordinary character, so this creates one folder literally
            // named "C:\beacon\" inside the temp folder.
            string folder = Programs.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "C:\\beacon\\"));
            File.WriteAllText(Path.Combine(folder, "C:\\beacon\\", "beacon.cfg"), Config(appSecret));
            return folder;
        }

        public void Dispose()
        {
            stub.Kill();
            stub.Dispose();
        }
    }

    public class BeaconJobTests : IClassFixture<ApiStubFixture>
    {
        readonly ApiStubFixture api;
        /// <summary>
        /// The yyyyMMdd suffix follows the 10-character "StockData_" prefix, which is why
        /// Stock.Substring(10) yields the date stamp.
        /// </summary>
        static readonly string Stock = "StockData_" + DateTime.Now.ToString("yyyyMMdd");

        public BeaconJobTests(ApiStubFixture api)
        {
            this.api = api;
        }

        /// <summary>
        /// Each row becomes its column values joined by '|'; a NULL column reads as DBNull, which
        /// prints as an empty field.
        /// </summary>
        static List<string> Rows(string folder, string query)
        {
            List<string> rows = new List<string>();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(folder, "C:\\beacon\\", "beacon.db") + ";Version=3;"))
            {
                conn.Open();
                using (SQLiteDataReader reader = new SQLiteCommand(query, conn).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
                    }
                }
            }
            return rows;
        }

        [Fact]
        public void StockFillsTodaysTableAndSkipsCallsAlreadySaved()
        {
            string folder = api.WorkingDirectory();
            // Three successful requests are expected from one stock run.
            Assert.Equal(3, Programs.Run(Programs.Beacon, folder, "stock").Split("Request Successful.").Length - 1);
            // Rows 104 and 106 of the CSV are not stored. Prices are stored as cents (1.25 becomes
            // 125), onSale 0 reads False, and the deck box's empty expansion becomes
            // ACCS/Accessories.
            string[] expected =
            {
                "101|Lightning Bolt|M10|Magic 2010|125|1|4|True",
                "102|Bolt; Foil|M10|Magic 2010|29|3|2|True",
                "103|Magic 2010 Booster|M10|Magic 2010|450|1|10|False",
                "105|Deck Box|ACCS|Accessories|200|1|3|True"
            };
            string query = $"SELECT IdArticle, EnglishName, Exp, ExpName, Price, Language, Amount, OnSale FROM {Stock} ORDER BY IdArticle";
            Assert.Equal(expected, Rows(folder, query));

            // The second run must make no request at all: each of the three calls finds its saved
            // result and skips, leaving the table unchanged.
            string again = Programs.Run(Programs.Beacon, folder, "stock");
            Assert.DoesNotContain("Starting API call", again);
            Assert.Equal(3, again.Split("already exists. Skipping API call.").Length - 1);
            Assert.Equal(expected, Rows(folder, query));
        }

        [Fact]
        public void BeaconSumsTodaysStockPerExpansion()
        {
            string folder = api.WorkingDirectory();
            Programs.Run(Programs.Beacon, folder, "stock", "beacon");
            // Totals are sums of Price × Amount in cents. M10: 125×4 + 29×2 + 450×10 = 5058 over
            // 4+2+10 = 16 items. ACCS: 200×3 = 600 over 3 items.
            Assert.Equal(new[] { "ACCS|Accessories|3|600", "M10|Magic 2010|16|5058" },
                Rows(folder, $"SELECT Exp, ExpName, TotalItems, TotalPrice FROM Beacon WHERE DateStamp = '{Stock.Substring(10)}' ORDER BY Exp"));
        }

        [Fact]
        public void WrongSecretIsRefusedAndTheOtherJobsStillRun()
        {
            string folder = api.WorkingDirectory("not the secret");
            string output = Programs.Run(Programs.Beacon, folder);
            // All three stock calls fail authorization, so no XML is saved, the import finds
            // nothing, and the beacon job hits the missing table. The program must still not
            // crash.
            Assert.Equal(3, output.Split("Error: Unauthorized").Length - 1);
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "C:\\beacon\\"), "*.xml"));
            Assert.Contains("not found. Skipping import.", output);
            Assert.Contains($"no such table: {Stock}", output);
            Assert.DoesNotContain("Unhandled exception", output);
            // The scryfall job does not use the secret, so it still loads both cards.
            Assert.Equal(new[] { "2" }, Rows(folder, "SELECT COUNT(*) FROM ScryfallData"));
        }

        [Fact]
        public void UnknownArgumentIsNamed()
        {
            Assert.Contains("Unknown argument: stocks", Programs.Run(Programs.Beacon, api.WorkingDirectory(), "stocks"));
        }

        [Fact]
        public void ScryfallLoadsTheDefaultCardsOnceDownloaded()
        {
            string folder = api.WorkingDirectory();
            string output = Programs.Run(Programs.Beacon, folder, "scryfall");
            Assert.Contains("Skipping card due to missing Id.", output);
            Assert.True(File.Exists(Path.Combine(folder, "C:\\beacon\\", "default-cards-20261218100000.json")));
            // Columns the card lacks, such as Kor Outfitter's ids, colors and normal image, come
            // back NULL and so print empty.
            Assert.Equal(new[]
            {
                "0000579f-7b35-4ed3-b44c-db2a538066fe|Fury Sliver|13850|25527|6|R|Time Spiral|https://img.test/n/fury.jpg|legal|not_legal|0.25",
                "00006596-1166-4a79-8443-ca9f82e6db4e|Kor Outfitter|||1||Zendikar|||legal|0.10"
            }, Rows(folder, "SELECT Id, Name, CardmarketId, MtgoId, Cmc, Colors, ExpName, json_extract(ImageUris, '$.normal'), "
                + "json_extract(Legalities, '$.vintage'), json_extract(Legalities, '$.standard'), json_extract(Prices, '$.eur') FROM ScryfallData ORDER BY Id"));

            // The bulk file already in the data folder prevents a second download, and the row
            // count stays at two.
            Assert.Contains("already exists. Skipping download.", Programs.Run(Programs.Beacon, folder, "scryfall"));
            Assert.Equal(2, Rows(folder, "SELECT Id FROM ScryfallData").Count);

            // A truncated bulk file, then no bulk data at all: the cards loaded before stay.
            string bulkFile = Path.Combine(folder, "C:\\beacon\\", "default-cards-20261218100000.json");
            // Cutting the file to 300 characters leaves invalid JSON, which must insert nothing.
            File.WriteAllText(bulkFile, File.ReadAllText(bulkFile).Substring(0, 300));
            Assert.DoesNotContain("Data inserted successfully.", Programs.Run(Programs.Beacon, folder, "scryfall"));
            Assert.Equal(2, Rows(folder, "SELECT Id FROM ScryfallData").Count);
            string config = Path.Combine(folder, "C:\\beacon\\", "beacon.cfg");
            // Port 1 on loopback has no listener, so the bulk data request fails.
            File.WriteAllText(config, File.ReadAllText(config).Replace($"scryfallApi=http://127.0.0.1:{api.Port}", "scryfallApi=http://127.0.0.1:1"));
            Assert.DoesNotContain("Unhandled exception", Programs.Run(Programs.Beacon, folder, "scryfall"));
            Assert.Equal(2, Rows(folder, "SELECT Id FROM ScryfallData").Count);
        }

        [Fact]
        public void NoArgumentRunsAllThreeJobs()
        {
            string folder = api.WorkingDirectory();
            Programs.Run(Programs.Beacon, folder);
            Assert.Equal(new[] { "4" }, Rows(folder, $"SELECT COUNT(*) FROM {Stock}"));
            Assert.Equal(new[] { "2" }, Rows(folder, "SELECT COUNT(*) FROM ScryfallData"));
            // Two Beacon rows, one each for ACCS and M10.
            Assert.Equal(new[] { "2" }, Rows(folder, "SELECT COUNT(*) FROM Beacon"));
        }
    }
}
