/*
 * Runs a command-line job that loads Cardmarket stock files and the Scryfall bulk card file into
 * one SQLite database under a fixed folder, then totals the day's stock per expansion. Main reads
 * the credentials and API base addresses from beacon.cfg into static properties, which
 * MakeApiRequest and DownloadScryfallData read, so Main must set them before any update runs. The
 * stock step saves an XML and a CSV file per request and imports the CSVs into a table named after
 * the date stamp. The beacon step sums that same table, so it finds data only after a stock import
 * with the same date stamp. The Scryfall step rebuilds the ScryfallData table from the downloaded
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using System.Data.SQLite;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using CsvHelper.TypeConversion;
using System.Linq;
using ConfigNamespace;
using Newtonsoft.Json;

namespace navigator
{
    class Program
    {
        // These settings can be hard coded as they are specific to this use case and unlikely to change.
        public static string DateStamp = GetDateStamp();
        /// <summary>
        /// Base folder that holds beacon.cfg, every downloaded XML, CSV and JSON file, and the
        /// database. Names are joined onto it with Path.Combine.
        /// </summary>
        public static string FilePath = @"C:\beacon\";
        public static string DBName = "beacon";
        /// <summary>
        /// Set in Main to the folder plus beacon.db, which gives C:\beacon\beacon.db.
        /// </summary>
        public static string DBPath { get; set; }

        // The API addresses are read from the config file.
        public static string CardmarketApi { get; set; }
        /// <summary>
        /// Base address for Scryfall; DownloadScryfallData appends "/bulk-data" to it.
        /// </summary>
        public static string ScryfallApi { get; set; }

        // Retrieve the credentials stored in the config file.
        public static OAuthCreds oAuthCreds { get; set; }

        /// <summary>
        /// With no arguments, all three steps run in a fixed order. Otherwise each argument picks
        /// one step, so a run can refresh a single source.
        /// </summary>
        static async Task Main(string[] args)
        {
            // Assign a value to the DBPath property
            DBPath = Path.Combine(FilePath, DBName + ".db");
            
            // Load client credentials from the config file. 
            ConfigReader configReader = new ConfigReader(Path.Combine(FilePath, "beacon.cfg"));

            // Each property is read from the setting with the matching camel-case name.
            // MakeApiRequest builds a new OAuthHeader from these values for every request.
            oAuthCreds = new OAuthCreds
            {
                AppToken = configReader.ReadSetting("appToken"),
                AppSecret = configReader.ReadSetting("appSecret"),
                AccessToken = configReader.ReadSetting("accessToken"),
                AccessSecret = configReader.ReadSetting("accessSecret"),
                SignatureMethod = configReader.ReadSetting("signatureMethod"),
                Version = configReader.ReadSetting("version")
            };
            // Request URLs are built by plain concatenation with paths that begin with '/', for
            // example the Cardmarket base + "/stock/file".
            CardmarketApi = configReader.ReadSetting("cardmarketApi");
            ScryfallApi = configReader.ReadSetting("scryfallApi");

            // Update the data if no command line argument is supplied.
            if (args.Length == 0)
            {
                // Stock must come before beacon, because the beacon step aggregates the StockData
                // table that carries today's date stamp.
                await UpdateStockData(FilePath, DBPath, DateStamp);
                await UpdateScryfallDataAsync(FilePath, DBPath);
                UpdateBeaconData(DBPath, DateStamp);
                return;
            }
            
            
            // Else if a command line argument is supplied, update the database.
            foreach (string arg in args)
            {
                // Matching ignores case, so "Stock" and "STOCK" both work. Arguments run in the
                // order given, and a repeated argument runs its step again. "beacon stock"
                // therefore totals before importing, and reads whatever today's table held at that
                // moment.
                switch (arg.ToLower())
                {
                    case "stock":
                        await UpdateStockData(FilePath, DBPath,DateStamp);
                        break;

                    case "scryfall":
                        await UpdateScryfallDataAsync(FilePath, DBPath);
                        break;

                    case "beacon":
                        UpdateBeaconData(DBPath, DateStamp);
                        break;

                    default:
                        // An unknown argument is reported and the remaining arguments still run.
                        Console.WriteLine("Unknown argument: " + arg);
                        break;
                }
            }
        }
        /// <summary>
        /// Asks for three stock files. The first two add query filters and the third has no query.
        /// Each file gets date-stamped XML and CSV paths, so a second run on the same day finds and
        /// reuses the files already saved.
        /// </summary>
        static async Task UpdateStockData(string filePath, string dbPath, string dateStamp)
        {
            List<ApiRequestConfig> requestConfigs = new List<ApiRequestConfig>
                {
                    new ApiRequestConfig
                    {
                        Url = CardmarketApi + "/stock/file?idGame=99&isSealed=true",
                        XmlSavePath = Path.Combine(filePath, dateStamp + "_nongame_response.xml"),
                        CsvSavePath = Path.Combine(filePath, dateStamp + "_nongame_response.csv")
                    },
                    new ApiRequestConfig
                    {
                        Url = CardmarketApi + "/stock/file?idGame=1&isSealed=true&idLanguage=1",
                        XmlSavePath = Path.Combine(filePath, dateStamp + "_sealed_response.xml"),
                        CsvSavePath = Path.Combine(filePath, dateStamp + "_sealed_response.csv")
                    },
                    new ApiRequestConfig
                    {
                        Url = CardmarketApi + "/stock/file",
                        XmlSavePath = Path.Combine(filePath, dateStamp + "_unsealed_response.xml"),
                        CsvSavePath = Path.Combine(filePath, dateStamp + "_unsealed_response.csv")
                    }
                };
            
            // The returned list is not used here. Success is judged later by which CSV files
            // exist.
            await StockAPICallAsync(requestConfigs, filePath, dateStamp);
            
            // Blocks the thread for five seconds before the files are checked.
            System.Threading.Thread.Sleep(5000);

            // Import only when every request has saved its CSV.
            ApiRequestConfig missing = requestConfigs.Find(cfg => !File.Exists(cfg.CsvSavePath));
            // If any one of the three CSV files is absent, nothing is imported. The day's table
            // then keeps whatever an earlier import put there.
            if (missing != null)
            {
                Console.WriteLine("Error: File " + missing.CsvSavePath + " not found. Skipping import.");
                return;
            }

            // All three CSV files go into the same date-stamped table.
            StockDBImport(requestConfigs, dbPath, dateStamp);
        }

        /// <summary>
        /// Downloads each configured file in turn unless its XML is already on disk. An existing
        /// XML counts as done even when its CSV is absent; in that case UpdateStockData's check
        /// then skips the import.
        /// </summary>
        static async Task<List<string>> StockAPICallAsync(List<ApiRequestConfig> requestConfigs, string filePath, string dateStamp)
        {
            List<string> downloadedFilePaths = new List<string>();

            foreach (ApiRequestConfig cfg in requestConfigs)
            {
                // Check if the XML file already exists
                if (!File.Exists(cfg.XmlSavePath))
                {
                    Console.WriteLine("Starting API call...");
                    // MakeApiRequest handles its own errors, so a failed request does not stop the
                    // loop and the later requests still run.
                    await MakeApiRequest(cfg);
                    Console.WriteLine("Finished API call.");
                }
                else
                {
                    Console.WriteLine("File " + cfg.XmlSavePath + " already exists. Skipping API call.");
                    // The list ends up holding only XML paths that were already on disk before
                    // this call.
                    downloadedFilePaths.Add(cfg.XmlSavePath);
                }
            }
            return downloadedFilePaths;
        }

        /// <summary>
        /// Makes sure the database file exists, then drops and recreates the day's table so a
        /// second import on the same day replaces its rows instead of adding to them. After that,
        /// each CSV is appended in list order.
        /// </summary>
        static void StockDBImport(List<ApiRequestConfig> requestConfigs, string dbPath, string dateStamp)
        {
            InitializeDatabase(dbPath);
            CreateStockDataTable(dbPath, "StockData_" + dateStamp);

            foreach (ApiRequestConfig cfg in requestConfigs)
            {
                InsertDataFromCsvToDb(cfg.CsvSavePath, dbPath, "StockData_" + dateStamp);
            }
        }

        /// <summary>
        /// Ties one API URL to the paths where its XML response and the CSV taken from it are
        /// written.
        /// </summary>
        public class ApiRequestConfig
        {
            public string Url { get; set; }
            public string XmlSavePath { get; set; }
            public string CsvSavePath { get; set; }
        }

        /// <summary>
        /// Holds the values read from beacon.cfg that OAuthHeader needs to sign a request.
        /// </summary>
        public class OAuthCreds
        {
            public string AppToken { get; set; }
            public string AppSecret { get; set; }
            public string AccessToken { get; set; }
            public string AccessSecret { get; set; }
            public string SignatureMethod { get; set; }
            public string Version { get; set; }
        }

        /// <summary>
        /// Sends one signed GET with a fresh HttpClient and a 30-minute timeout. It saves the XML
        /// body and then the CSV built from its stock element. Errors are printed, not thrown.
        /// </summary>
        static async Task MakeApiRequest(ApiRequestConfig config)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromMinutes(30);
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, config.Url);

                    // Generate and add OAuth authorization header
                    OAuthHeader oAuthHeader = new OAuthHeader(oAuthCreds.AppToken, oAuthCreds.AppSecret, oAuthCreds.AccessToken, oAuthCreds.AccessSecret, oAuthCreds.SignatureMethod, oAuthCreds.Version);
                    // The same URL string goes to the request and the signer, so the signature
                    // covers the exact query that is sent.
                    request.Headers.Add("Authorization", oAuthHeader.getAuthorizationHeader("GET", config.Url));

                    // Prints the method, URL and every request header, Authorization included.
                    PrintRequestDetails(request);

                    // Send the request
                    HttpResponseMessage response = await client.SendAsync(request);

                    // A failed status prints a message and returns without writing any file. The
                    // catch below does not run, and the missing CSV later stops the import.
                    if (!response.IsSuccessStatusCode)
                    {
                        switch (response.StatusCode)
                        {
                            case System.Net.HttpStatusCode.BadRequest:
                                Console.WriteLine("Error: Bad Request (400).");
                                break;
                            case System.Net.HttpStatusCode.Forbidden:
                                Console.WriteLine("Error: Forbidden (403).");
                                break;
                            case System.Net.HttpStatusCode.MethodNotAllowed:
                                Console.WriteLine("Error: Not Allowed (405).");
                                break;
                            case System.Net.HttpStatusCode.PreconditionFailed:
                                Console.WriteLine("Error: Precondition Failed (412).");
                                break;
                            case System.Net.HttpStatusCode.ExpectationFailed:
                                Console.WriteLine("Error: Expectation Failed (417).");
                                break;
                            case System.Net.HttpStatusCode.TooManyRequests:
                                Console.WriteLine("Error: Too Many Requests (429).");
                                break;
                            default:
                                Console.WriteLine($"Error: {response.StatusCode} - {response.ReasonPhrase}.");
                                break;
                        }
                        return;
                    }

                    Console.WriteLine("Request Successful.");

                    // Read XML response
                    string responseBody = await response.Content.ReadAsStringAsync();
                    XmlDocument xmlDoc = new XmlDocument();
                    // LoadXml throws on a body that is not well-formed XML, which leads into the
                    // catch below.
                    xmlDoc.LoadXml(responseBody);

                    // Save XML response to file
                    xmlDoc.Save(config.XmlSavePath);
                    Console.WriteLine("XML saved to " + config.XmlSavePath + ".");

                    // Extract and save CSV
                    XmlNode stockNode = xmlDoc.SelectSingleNode("//stock");
                    if (stockNode != null)
                    {
                        StockFileExtractor.ExtractAndSaveCSV(stockNode.InnerText, config.CsvSavePath);
                        Console.WriteLine("CSV saved to " + config.CsvSavePath + ".");
                    }
                    else
                    {
                        // Thrown inside the try, so the catch reports it and deletes the XML just
                        // saved.
                        throw new Exception("The 'stock' element was not found in the XML.");
                    }
                    
                }
                
            } catch (Exception e)
            {
                // Any exception in this method ends up here, including a timeout or a failed
                // write.
                Console.WriteLine("Error: " + e.Message);
                // Remove what was saved, so that the next run asks again.
                File.Delete(config.XmlSavePath);
                File.Delete(config.CsvSavePath);
            }
        }

        /// <summary>
        /// Reads Scryfall's bulk-data listing, picks the entry named "Default Cards", and downloads
        /// its download_uri into the folder. It returns only the file name, or an empty string when
        /// the listing has no such entry. HTTP and JSON errors are thrown to the caller.
        /// </summary>
        private static async Task<string> DownloadScryfallData(string filePath)
        {
            // Define the URL to the Scryfall data
            string currentJsonUrl = ScryfallApi + "/bulk-data";

            // Initialize HttpClient
            using (var client = new HttpClient())
            {
                // Create the directory if it doesn't exist
                if (!Directory.Exists(filePath))
                {
                    // The folder must exist before File.Open creates the download in it.
                    Directory.CreateDirectory(filePath);
                }

                // Headers set on DefaultRequestHeaders go out with both requests this client
                // makes.
                client.DefaultRequestHeaders.UserAgent.ParseAdd("CalnovexBeacon/1.0 (admin@calnovex.example)");
                client.DefaultRequestHeaders.Accept.ParseAdd("application/json");  // Request JSON format

                // Making API request to get download URL
                var response = await client.GetAsync(currentJsonUrl);

                // Read response
                string responseBody = await response.Content.ReadAsStringAsync();

                // Check if the response was successful
                if (!response.IsSuccessStatusCode)
                {
                    Console.WriteLine($"Error: {response.StatusCode} - {responseBody}");
                    // The exception leaves the method, and UpdateScryfallDataAsync catches and
                    // prints it.
                    response.EnsureSuccessStatusCode();  // This will throw an HttpRequestException
                }

                // Find the download URL within JSON response
                var json = System.Text.Json.JsonDocument.Parse(responseBody).RootElement;
                var downloadUrl = string.Empty;

                foreach (var data in json.GetProperty("data").EnumerateArray())
                {
                    // The name match is exact and case-sensitive, and the first match wins.
                    if (data.TryGetProperty("name", out var name) && name.GetString() == "Default Cards")
                    {
                        downloadUrl = data.GetProperty("download_uri").GetString();
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(downloadUrl))
                {
                    Console.WriteLine($"Found download URL: {downloadUrl}");

                    // Extract the filename from the URL
                    var fileName = Path.GetFileName(new Uri(downloadUrl).LocalPath);
                    var savePath = Path.Combine(filePath, fileName);

                    // Check if file already exists
                    if (File.Exists(savePath))
                    {
                        Console.WriteLine($"File {fileName} already exists. Skipping download.");
                        return fileName;
                    }
                    else
                    {
                        // Download the file
                        var fileResponse = await client.GetAsync(downloadUrl);

                        // Read response
                        string fileResponseText = await fileResponse.Content.ReadAsStringAsync();

                        // Check if the download was successful
                        if (!fileResponse.IsSuccessStatusCode)
                        {
                            Console.WriteLine($"Error: {fileResponse.StatusCode} - {fileResponseText}");
                            fileResponse.EnsureSuccessStatusCode();  // This will throw an HttpRequestException
                        }

                        // FileMode.Create overwrites a file left by an earlier failed attempt.
                        using (var fileStream = await fileResponse.Content.ReadAsStreamAsync())
                        using (var outputFileStream = File.Open(savePath, FileMode.Create))
                        {
                            await fileStream.CopyToAsync(outputFileStream);
                        }

                        Console.WriteLine($"File downloaded successfully.");

                        return fileName;
                    }
                }
                else
                {
                    Console.WriteLine("Could not find 'Default Cards' in the response.");
                }
            }

            // An empty name tells the caller there is nothing to import.
            return "";
        }

        /// <summary>
        /// Writes the method, URL and each header with its values joined by ", ".
        /// </summary>
        static void PrintRequestDetails(HttpRequestMessage request)
        {
            Console.WriteLine($"Request Method: {request.Method}");
            Console.WriteLine($"Request URL: {request.RequestUri}");

            Console.WriteLine("Headers:");
            foreach (var header in request.Headers)
            {
                Console.WriteLine($"{header.Key}: {string.Join(", ", header.Value)}");
            }
        }


        /// <summary>
        /// Uses local time as eight digits, year, month, day. It is computed once when the class
        /// loads, so a run that passes midnight keeps the start date in every file and table name.
        /// </summary>
        private static string GetDateStamp()
        {
            return DateTime.Now.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Creates an empty SQLite file only when none exists. Existing data is left as it is.
        /// </summary>
        private static void InitializeDatabase(string dbPath)
        {
            if (!File.Exists(dbPath))
            {
                SQLiteConnection.CreateFile(dbPath);
                Console.WriteLine("Database Created: " + dbPath);
            }
            else
            {
                Console.WriteLine("Database already exists at: " + dbPath);
            }
        }

        /// <summary>
        /// Drops any table of this name, then creates it fresh. The name is spliced into the SQL
        /// text because SQLite cannot take a table name as a parameter. Callers pass "StockData_"
        /// followed by the date stamp.
        /// </summary>
        private static void CreateStockDataTable(string dbpath, string tableName)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbpath + ";Version=3;"))
            {
                conn.Open();

                // Check if table already exists and drop it
                using (SQLiteCommand checkCmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=@name;", conn))
                {
                    checkCmd.Parameters.AddWithValue("@name", tableName);
                    var result = checkCmd.ExecuteScalar();
                    // ExecuteScalar returns null when no table of that name exists, so the drop
                    // runs only for an existing table.
                    if (result != null && result.ToString() == tableName)
                    {
                        using (SQLiteCommand dropCmd = new SQLiteCommand("DROP TABLE " + tableName + ";", conn))
                        {
                            dropCmd.ExecuteNonQuery();
                        }
                    }
                }

                // Create the table
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // ID is filled by AUTOINCREMENT. Price holds whole pence, and the remaining
                    // columns follow the StockData properties.
                    cmd.CommandText = $@"
                    CREATE TABLE IF NOT EXISTS {tableName} (
                        ID INTEGER PRIMARY KEY AUTOINCREMENT,
                        IdArticle INTEGER,
                        IdProduct INTEGER,
                        EnglishName TEXT,
                        LocalName TEXT,
                        Exp TEXT,
                        ExpName TEXT,
                        Price INTEGER,  -- Price stored in pence
                        Language TEXT,
                        Comments TEXT,
                        Amount INTEGER,
                        OnSale BOOLEAN,
                        IdCurrency INTEGER,
                        CurrencyCode INTEGER
                    )";
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }
        }

        /// <summary>
        /// One row of a semicolon-separated stock CSV. Each Name attribute gives the CSV header
        /// that fills the property. Id is read but never written to the database, where ID is
        /// assigned on insert.
        /// </summary>
        public class StockData
        {
            [Name("ID")]
            public long Id { get; set; }

            [Name("idArticle")]
            public long IdArticle { get; set; }

            [Name("idProduct")]
            public long IdProduct { get; set; }

            [Name("English Name")]
            public string EnglishName { get; set; }

            [Name("Local Name")]
            public string LocalName { get; set; }

            [Name("Exp.")]
            public string Exp { get; set; }

            [Name("Exp. Name")]
            public string ExpName { get; set; }

            [Name("Price")]
            public double Price { get; set; }   // Prices are stored in floating point values in the CSV file. They will be stored as pence in the DB.

            [Name("Comments")]
            public string Comments { get; set; }

            [Name("Amount")]
            public int Amount { get; set; }

            /// <summary>
            /// The custom converter handles this column's 0/1 text.
            /// </summary>
            [Name("onSale")]
            [TypeConverter(typeof(OnSaleConverter))]
            public bool OnSale { get; set; }

            [Name("idCurrency")]
            public int IdCurrency { get; set; }

            [Name("Currency Code")]
            public string CurrencyCode { get; set; }

            /// <summary>
            /// The property starts as "en" when a record is created; a Language column in the CSV
            /// sets it.
            /// </summary>
            [Name("Language")]
            public string Language { get; set; } = "en";
        }

        /// <summary>
        /// Turns an empty cell or "0" into false and "1" into true. Any other text, such as "yes",
        /// throws InvalidCastException, which fails the read of the whole file.
        /// </summary>
        public class OnSaleConverter : DefaultTypeConverter
        {
            public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
            {
                if (string.IsNullOrEmpty(text) || text == "0")
                {
                    return false;
                }
                return text == "1" ? true : throw new InvalidCastException($"Cannot convert {text} to bool.");
            }
        }

        /// <summary>
        /// Reads every record of one CSV into memory, then inserts them all into the named table
        /// inside one transaction.
        /// </summary>
        private static void InsertDataFromCsvToDb(string csvFilePath, string dbpath, string tableName)
        {
            // Setting these callbacks to null stops CsvHelper from throwing when a header or field
            // is missing or a field is malformed.
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = ";",
                MissingFieldFound = null,
                HeaderValidated = null,
                BadDataFound = null
            };
            List<StockData> records;

            using (var reader = new StreamReader(csvFilePath))
            using (var csv = new CsvReader(reader, config))
            {
                // ToList forces the full read before the reader is disposed. GetRecords is lazy,
                // so the records must be read here.
                records = csv.GetRecords<StockData>().ToList();
            }

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbpath + ";Version=3;"))
            {
                conn.Open();
                // If any insert throws, the transaction is disposed without Commit and is rolled
                // back, so no rows from this file are kept.
                using (var transaction = conn.BeginTransaction())
                {
                    foreach (var record in records)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            // Passing NULL for Id lets SQLite assign the next AUTOINCREMENT value.
                            cmd.CommandText = $@"
                            INSERT INTO {tableName} (Id, IdArticle, IdProduct, EnglishName, LocalName, Exp, ExpName, Price, Language, Comments, Amount, OnSale, IdCurrency, CurrencyCode)
                            VALUES (NULL, @IdArticle, @IdProduct, @EnglishName, @LocalName, @Exp, @ExpName, @Price, @Language, @Comments, @Amount, @OnSale, @IdCurrency, @CurrencyCode)";
                            cmd.Parameters.AddWithValue("@IdArticle", record.IdArticle);
                            cmd.Parameters.AddWithValue("@IdProduct", record.IdProduct);
                            cmd.Parameters.AddWithValue("@EnglishName", record.EnglishName ?? string.Empty);
                            cmd.Parameters.AddWithValue("@LocalName", record.LocalName ?? string.Empty);
                            // A row with no expansion code is filed under "ACCS", so it still
                            // forms a group in the Beacon totals.
                            cmd.Parameters.AddWithValue("@Exp", string.IsNullOrEmpty(record.Exp) ? "ACCS" : record.Exp);
                            // Paired with the "ACCS" code above, a row with no expansion name gets
                            // "Accessories".
                            cmd.Parameters.AddWithValue("@ExpName", string.IsNullOrEmpty(record.ExpName) ? "Accessories" : record.ExpName);
                            // Converts the price to pence. Convert.ToInt32 rounds to nearest, so
                            // 3.5 becomes 350, and 0.29 * 100, which is 28.999999999999996,
                            // becomes 29 rather than 28.
                            cmd.Parameters.AddWithValue("@Price", Convert.ToInt32(record.Price * 100));
                            cmd.Parameters.AddWithValue("@Language", record.Language ?? string.Empty);
                            cmd.Parameters.AddWithValue("@Comments", record.Comments ?? string.Empty);
                            cmd.Parameters.AddWithValue("@Amount", record.Amount);
                            cmd.Parameters.AddWithValue("@OnSale", record.OnSale);
                            cmd.Parameters.AddWithValue("@IdCurrency", record.IdCurrency);
                            cmd.Parameters.AddWithValue("@CurrencyCode", record.CurrencyCode);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Committing once makes the rows of this file appear together.
                    transaction.Commit();
                }
                conn.Close();
            }
        }

        // To check the schema has been created correctly.
        private static void PrintTableSchema(string dbpath, string tableName)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbpath + ";Version=3;"))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand($"PRAGMA table_info({tableName});", conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Console.WriteLine($"Name: {reader["name"]}, Type: {reader["type"]}");
                        }
                    }
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Creates the Beacon table if it does not exist and keeps existing rows, so totals from
        /// earlier dates remain.
        /// </summary>
        private static void CreateBeaconTable(string dbpath)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbpath + ";Version=3;"))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // The UNIQUE pair allows one row per expansion per date stamp. Its REPLACE
                    // clause applies to inserts that name no conflict rule of their own.
                    cmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS Beacon (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Exp TEXT,
                ExpName TEXT,
                TotalItems INTEGER,
                TotalPrice INTEGER,
                DateStamp TEXT,
                UNIQUE(Exp, DateStamp) ON CONFLICT REPLACE
            )";
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Groups the day's stock table by Exp and ExpName and writes one Beacon row per group with
        /// the date stamp. TotalItems is the sum of Amount. TotalPrice is the sum of Price times
        /// Amount, in pence. For example, rows of 350 x 2 and 100 x 1 give 3 items and 800.
        /// </summary>
        private static void InsertAggregatedDataIntoBeacon(string dbpath, string stockDataTableName, string dateStamp)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbpath + ";Version=3;"))
            {
                conn.Open();
                // OR IGNORE overrides the table's REPLACE rule. A rerun on the same date therefore
                // keeps the rows already stored for each Exp. An Exp that appears with two names
                // keeps only the first group inserted.
                using (SQLiteCommand cmd = new SQLiteCommand($@"
        INSERT OR IGNORE INTO Beacon (Exp, ExpName, TotalItems, TotalPrice, DateStamp)
        SELECT Exp, ExpName, SUM(Amount) as TotalItems, SUM(Price * Amount) as TotalPrice, @DateStamp 
        FROM {stockDataTableName} 
        GROUP BY Exp, ExpName;", conn))
                {
                    cmd.Parameters.AddWithValue("@DateStamp", dateStamp);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Makes sure Beacon exists, then adds the day's totals. It catches SQLite errors such as a
        /// missing StockData table for this date, so a beacon run before any stock import only
        /// prints the error.
        /// </summary>
        static void UpdateBeaconData(string dbPath, string dateStamp)
        {
            CreateBeaconTable(dbPath);
            try
            {
                InsertAggregatedDataIntoBeacon(dbPath, "StockData_" + dateStamp, dateStamp);
            }
            catch (SQLiteException e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }

        // Create Scryfall API Table
        // Functions to get the JSON from the API and add the data to the database.
        public static void CreateScryfallTable(string dbpath)
        {
            // Drops and recreates ScryfallData inside one transaction, since SQLite schema changes
            // are transactional. If the create fails, the drop is rolled back with it.
            using (var conn = new SQLiteConnection($"Data Source={dbpath};Version=3;"))
            {
                conn.Open();

                using (var transaction = conn.BeginTransaction())
                {
                    // Check if table already exists and drop it
                    using (var checkCmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name='ScryfallData';", conn))
                    {
                        var result = checkCmd.ExecuteScalar();
                        if (result != null && result.ToString() == "ScryfallData")
                        {
                            using (var dropCmd = new SQLiteCommand("DROP TABLE ScryfallData;", conn))
                            {
                                dropCmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // Create table
                    using (var cmd = new SQLiteCommand(@"
                    CREATE TABLE ScryfallData (
                        object TEXT,
                        Id TEXT PRIMARY KEY NOT NULL,
                        OracleId TEXT,
                        MultiverseIds TEXT,
                        MtgoId INTEGER,
                        MtgoFoilId INTEGER,
                        TcgplayerId INTEGER,
                        CardmarketId TEXT,
                        Name TEXT,
                        Lang TEXT,
                        ReleasedAt TEXT,
                        Uri TEXT,
                        ScryfallUri TEXT,
                        Layout TEXT,
                        HighResImage BOOLEAN,
                        ImageStatus TEXT,
                        ImageUris TEXT,
                        ManaCost TEXT,
                        Cmc REAL,
                        TypeLine TEXT,
                        OracleText TEXT,
                        Power TEXT,
                        Toughness TEXT,
                        Colors TEXT,
                        ColorIdentity TEXT,
                        Keywords TEXT,
                        Legalities TEXT,
                        Games TEXT,
                        Reserved TEXT,
                        Foil TEXT,
                        NonFoil TEXT,
                        Finishes TEXT,
                        Oversized TEXT,
                        Promo TEXT,
                        Reprint TEXT,
                        Variation TEXT,
                        ExpId TEXT,
                        ExpName TEXT,
                        ExpType TEXT,
                        ExpUri TEXT,
                        ExpSearchUri TEXT,
                        ScryfallExpUri TEXT,
                        RulingsUri TEXT,
                        CollectorNumber TEXT,
                        Digital BOOLEAN,
                        Rarity TEXT,
                        FlavorText TEXT,
                        CardBackId TEXT,
                        Artist TEXT,
                        ArtistIds TEXT,
                        IllustrationID TEXT,
                        BorderColor TEXT,
                        Frame TEXT,
                        FullArt TEXT,
                        Textless TEXT,
                        Booster BOOLEAN,
                        StorySpotlight TEXT,
                        EdhrecRank INTEGER,
                        PennyRank INTEGER,
                        Prices TEXT,
                        RelatedUri TEXT,
                        PurchaseUri TEXT
                    );", conn))
                    {
                        // Id is a NOT NULL primary key, so two cards with the same Id cannot both
                        // be stored.
                        cmd.ExecuteNonQuery();
                    }

                    // Commit changes
                    transaction.Commit();
                }
            }

        }

        /// <summary>
        /// Maps one card object of the Scryfall JSON by the JsonProperty names. Value types are
        /// nullable, so a field missing from the JSON comes through as null rather than as 0 or
        /// false.
        /// </summary>
        public class ScryfallCard
        {
            [JsonProperty("object")]
            public string ObjectType { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("oracle_id")]
            public string OracleId { get; set; }

            /// <summary>
            /// List fields are stored as comma-joined text, so [1, 2] becomes "1,2".
            /// </summary>
            [JsonProperty("multiverse_ids")]
            public List<int> MultiverseIds { get; set; }

            [JsonProperty("mtgo_id")]
            public int? MtgoId { get; set; }

            [JsonProperty("mtgo_foil_id")]
            public int? MtgoFoilId { get; set; }

            [JsonProperty("tcgplayer_id")]
            public int? TcgplayerId { get; set; }

            /// <summary>
            /// Kept as text, and bound to the CardmarketId column as it is.
            /// </summary>
            [JsonProperty("cardmarket_id")]
            public string CardmarketId { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("lang")]
            public string Lang { get; set; }

            [JsonProperty("released_at")]
            public string ReleasedAt { get; set; }

            [JsonProperty("uri")]
            public string Uri { get; set; }

            [JsonProperty("scryfall_uri")]
            public string ScryfallUri { get; set; }

            [JsonProperty("layout")]
            public string Layout { get; set; }

            [JsonProperty("highres_image")]
            public bool? HighResImage { get; set; }

            [JsonProperty("image_status")]
            public string ImageStatus { get; set; }

            /// <summary>
            /// Nested objects such as this one are stored as JSON text in a single column.
            /// </summary>
            [JsonProperty("image_uris")]
            public ImageUris ImageUris { get; set; }

            [JsonProperty("mana_cost")]
            public string ManaCost { get; set; }

            [JsonProperty("cmc")]
            public double? Cmc { get; set; }

            [JsonProperty("type_line")]
            public string TypeLine { get; set; }

            [JsonProperty("oracle_text")]
            public string OracleText { get; set; }

            [JsonProperty("power")]
            public string Power { get; set; }

            [JsonProperty("toughness")]
            public string Toughness { get; set; }

            [JsonProperty("colors")]
            public List<string> Colors { get; set; }

            [JsonProperty("color_identity")]
            public List<string> ColorIdentity { get; set; }

            [JsonProperty("keywords")]
            public List<string> Keywords { get; set; }

            [JsonProperty("legalities")]
            public Legalities Legalities { get; set; }

            [JsonProperty("games")]
            public List<string> Games { get; set; }

            [JsonProperty("reserved")]
            public bool? Reserved { get; set; }

            [JsonProperty("foil")]
            public bool? Foil { get; set; }

            [JsonProperty("nonfoil")]
            public bool? NonFoil { get; set; }

            [JsonProperty("finishes")]
            public List<string> Finishes { get; set; }

            [JsonProperty("oversized")]
            public bool? Oversized { get; set; }

            [JsonProperty("promo")]
            public bool? Promo { get; set; }

            [JsonProperty("reprint")]
            public bool? Reprint { get; set; }

            [JsonProperty("variation")]
            public bool? Variation { get; set; }

            /// <summary>
            /// set_id is stored in the ExpId column.
            /// </summary>
            [JsonProperty("set_id")]
            public string SetId { get; set; }

            /// <summary>
            /// Set code and name use Exp and ExpName, the naming used for Cardmarket expansions in
            /// the stock tables.
            /// </summary>
            [JsonProperty("set")]
            public string Exp { get; set; }

            [JsonProperty("set_name")]
            public string ExpName { get; set; }

            [JsonProperty("set_uri")]
            public string ExpUri { get; set; }

            [JsonProperty("set_type")]
            public string ExpType { get; set; }

            [JsonProperty("set_search_uri")]
            public string ExpSearchUri { get; set; }

            [JsonProperty("scryfall_set_uri")]
            public string ScryfallExpUri { get; set; }

            [JsonProperty("rulings_uri")]
            public string RulingsUri { get; set; }

            [JsonProperty("prints_search_uri")]
            public string PrintsSearchUri { get; set; }

            [JsonProperty("collector_number")]
            public string CollectorNumber { get; set; }

            [JsonProperty("digital")]
            public bool? Digital { get; set; }

            [JsonProperty("rarity")]
            public string Rarity { get; set; }

            [JsonProperty("flavor_text")]
            public string FlavorText { get; set; }

            [JsonProperty("card_back_id")]
            public string CardBackId { get; set; }

            [JsonProperty("artist")]
            public string Artist { get; set; }

            [JsonProperty("artist_ids")]
            public List<string> ArtistIds { get; set; }

            [JsonProperty("illustration_id")]
            public string IllustrationID { get; set; }

            [JsonProperty("border_color")]
            public string BorderColor { get; set; }

            [JsonProperty("frame")]
            public string Frame { get; set; }

            [JsonProperty("full_art")]
            public bool? FullArt { get; set; }

            [JsonProperty("textless")]
            public bool? Textless { get; set; }

            [JsonProperty("booster")]
            public bool? Booster { get; set; }

            [JsonProperty("story_spotlight")]
            public bool? StorySpotlight { get; set; }

            [JsonProperty("edhrec_rank")]
            public int? EdhrecRank { get; set; }

            [JsonProperty("penny_rank")]
            public int? PennyRank { get; set; }

            [JsonProperty("prices")]
            public Prices Prices { get; set; }

            [JsonProperty("related_uris")]
            public RelatedUris RelatedUris { get; set; }

            [JsonProperty("purchase_uris")]
            public PurchaseUris PurchaseUris { get; set; }
        }

        /// <summary>
        /// Image links by size. The object is stored whole as JSON text in the ImageUris column.
        /// </summary>
        public class ImageUris
        {
            [JsonProperty("small")]
            public string Small { get; set; }

            [JsonProperty("normal")]
            public string Normal { get; set; }

            [JsonProperty("large")]
            public string Large { get; set; }

            [JsonProperty("png")]
            public string Png { get; set; }

            [JsonProperty("art_crop")]
            public string ArtCrop { get; set; }

            [JsonProperty("border_crop")]
            public string BorderCrop { get; set; }
        }

        /// <summary>
        /// One legality value per format, kept as strings and stored together as JSON text in the
        /// Legalities column.
        /// </summary>
        public class Legalities
        {
            [JsonProperty("standard")]
            public string Standard { get; set; }

            [JsonProperty("future")]
            public string Future { get; set; }

            [JsonProperty("historic")]
            public string Historic { get; set; }

            [JsonProperty("gladiator")]
            public string Gladiator { get; set; }

            [JsonProperty("pioneer")]
            public string Pioneer { get; set; }

            [JsonProperty("explorer")]
            public string Explorer { get; set; }

            [JsonProperty("modern")]
            public string Modern { get; set; }

            [JsonProperty("legacy")]
            public string Legacy { get; set; }

            [JsonProperty("pauper")]
            public string Pauper { get; set; }

            [JsonProperty("vintage")]
            public string Vintage { get; set; }

            [JsonProperty("penny")]
            public string Penny { get; set; }

            [JsonProperty("commander")]
            public string Commander { get; set; }

            [JsonProperty("oathbreaker")]
            public string Oathbreaker { get; set; }

            [JsonProperty("brawl")]
            public string Brawl { get; set; }

            [JsonProperty("historicbrawl")]
            public string Historicbrawl { get; set; }

            [JsonProperty("alchemy")]
            public string Alchemy { get; set; }

            [JsonProperty("paupercommander")]
            public string PauperCommander { get; set; }

            [JsonProperty("duel")]
            public string Duel { get; set; }

            [JsonProperty("oldschool")]
            public string OldSchool { get; set; }

            [JsonProperty("premodern")]
            public string PreModern { get; set; }

            [JsonProperty("predh")]
            public string PreEDH { get; set; }

        }

        /// <summary>
        /// Prices arrive as strings or null in the JSON. They are kept as strings, so the JSON text
        /// stored for them holds them as strings.
        /// </summary>
        public class Prices
        {
            [JsonProperty("usd")]
            public string Usd { get; set; }

            [JsonProperty("usd_foil")]
            public string UsdFoil { get; set; }

            [JsonProperty("usd_etched")]
            public string UsdFoilEtched { get; set; }

            [JsonProperty("eur")]
            public string Eur { get; set; }

            [JsonProperty("eur_foil")]
            public string EurFoil { get; set; }

            [JsonProperty("tix")]
            public string Tix { get; set; }
        }

        /// <summary>
        /// Links to other sites, stored as JSON text in the RelatedUri column.
        /// </summary>
        public class RelatedUris
        {
            [JsonProperty("gatherer")]
            public string Gatherer { get; set; }

            [JsonProperty("tcgplayer_infinite_articles")]
            public string TcgplayerInfiniteArticles { get; set; }

            [JsonProperty("tcgplayer_infinite_decks")]
            public string TcgplayerInfiniteDecks { get; set; }

            [JsonProperty("edhrec")]
            public string Edhrec { get; set; }
        }

        /// <summary>
        /// Purchase links, stored as JSON text in the PurchaseUri column.
        /// </summary>
        public class PurchaseUris
        {
            [JsonProperty("tcgplayer")]
            public string Tcgplayer { get; set; }

            [JsonProperty("cardmarket")]
            public string Cardmarket { get; set; }

            [JsonProperty("cardhoarder")]
            public string Cardhoarder { get; set; }
        }

        // Call the functions above to add the data to the database
        public static void AddScryfallDataToDb(string jsonFilePath, string dbpath)
        {
            // Read JSON data
            string jsonData = File.ReadAllText(jsonFilePath);

            // Deserialize JSON data into a list of Card objects
            List<ScryfallCard> cards;

            // The whole file is read and parsed into one list before the database is touched. A
            // parse failure returns early and leaves the stored cards as they were.
            try
            {
                // A file whose content parses to null is turned into an exception so the catch
                // below handles it like bad JSON.
                cards = JsonConvert.DeserializeObject<List<ScryfallCard>>(jsonData) ?? throw new JsonSerializationException("The file holds no cards.");
            }
            catch (JsonException e)
            {
                Console.WriteLine("Error deserializing JSON: " + e.Message);
                return;
            }

            // Replace the stored cards only once the file has been read.
            CreateScryfallTable(dbpath);

            // Add data to SQLite database
            using (var conn = new SQLiteConnection($"Data Source={dbpath};Version=3;"))
            {
                conn.Open();

                // All cards go in under one transaction, which makes the bulk insert one commit
                // instead of one per row.
                using (var transaction = conn.BeginTransaction())
                {
                    foreach (var card in cards)
                    {
                        // Id is the NOT NULL primary key, so a card without one could never be
                        // inserted.
                        if (string.IsNullOrWhiteSpace(card.Id))
                        {
                            Console.WriteLine("Skipping card due to missing Id.");
                            continue;
                        }

                        // A failed insert, such as a duplicate Id, is printed and skipped. Under
                        // SQLite's default conflict rule only that statement is undone, so the
                        // other cards in the transaction are still committed.
                        try
                        {
                            // Prints one line per card before its insert.
                            Console.WriteLine($"Processing card: {card.CardmarketId} ___ {card.Id}, {card.Name}");
                            using (var cmd = new SQLiteCommand(@"
                            INSERT INTO ScryfallData 
                                (object, Id, OracleId, MultiverseIds, MtgoId, MtgoFoilId, TcgplayerId, CardmarketId, Name, Lang, ReleasedAt, Uri, ScryfallUri, Layout, 
                                HighResImage, ImageStatus, ImageUris, ManaCost, Cmc, TypeLine, OracleText, Power, Toughness, Colors, ColorIdentity, Keywords, Legalities, 
                                Games, Reserved, Foil, NonFoil, Finishes, Oversized, Promo, Reprint, Variation, ExpId, ExpName, ExpType, ExpUri, ExpSearchUri, ScryfallExpUri, 
                                RulingsUri, CollectorNumber, Digital, Rarity, FlavorText, CardBackId, Artist, ArtistIds, IllustrationID, BorderColor, Frame, FullArt, Textless, 
                                Booster, StorySpotlight, EdhrecRank, PennyRank, Prices, RelatedUri, PurchaseUri) 
                            VALUES 
                                (@object, @Id, @OracleId, @MultiverseIds, @MtgoId, @MtgoFoilId, @TcgplayerId, @CardmarketId, @Name, @Lang, @ReleasedAt, @Uri, @ScryfallUri, 
                                @Layout, @HighResImage, @ImageStatus, @ImageUris, @ManaCost, @Cmc, @TypeLine, @OracleText, @Power, @Toughness, @Colors, @ColorIdentity, @Keywords, 
                                @Legalities, @Games, @Reserved, @Foil, @NonFoil, @Finishes, @Oversized, @Promo, @Reprint, @Variation, @ExpId, @ExpName, @ExpType, @ExpUri, 
                                @ExpSearchUri, @ScryfallExpUri, @RulingsUri, @CollectorNumber, @Digital, @Rarity, @FlavorText, @CardBackId, @Artist, @ArtistIds, @IllustrationID, 
                                @BorderColor, @Frame, @FullArt, @Textless, @Booster, @StorySpotlight, @EdhrecRank, @PennyRank, @Prices, @RelatedUri, @PurchaseUri);
                            ", conn))
                            {
                                cmd.Parameters.AddWithValue("@object", card.ObjectType ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Id", card.Id);
                                cmd.Parameters.AddWithValue("@OracleId", card.OracleId ?? string.Empty);
                                // A null list becomes an empty string and any other list becomes
                                // comma-joined text.
                                cmd.Parameters.AddWithValue("@MultiverseIds", card.MultiverseIds != null ? string.Join(",", card.MultiverseIds) : string.Empty);
                                // Nullable numbers and booleans are passed as they are, without
                                // the empty-string default used for text.
                                cmd.Parameters.AddWithValue("@MtgoId", card.MtgoId);
                                cmd.Parameters.AddWithValue("@MtgoFoilId", card.MtgoFoilId);
                                cmd.Parameters.AddWithValue("@TcgplayerId", card.TcgplayerId);
                                cmd.Parameters.AddWithValue("@CardmarketId", card.CardmarketId);
                                cmd.Parameters.AddWithValue("@Name", card.Name ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Lang", card.Lang ?? string.Empty);
                                cmd.Parameters.AddWithValue("@ReleasedAt", card.ReleasedAt ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Uri", card.Uri ?? string.Empty);
                                cmd.Parameters.AddWithValue("@ScryfallUri", card.ScryfallUri ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Layout", card.Layout ?? string.Empty);
                                cmd.Parameters.AddWithValue("@HighResImage", card.HighResImage);
                                cmd.Parameters.AddWithValue("@ImageStatus", card.ImageStatus ?? string.Empty);
                                // Newtonsoft turns a null object into the text "null", so this
                                // column is never left empty.
                                cmd.Parameters.AddWithValue("@ImageUris", JsonConvert.SerializeObject(card.ImageUris));
                                cmd.Parameters.AddWithValue("@ManaCost", card.ManaCost ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Cmc", card.Cmc);
                                cmd.Parameters.AddWithValue("@TypeLine", card.TypeLine ?? string.Empty);
                                cmd.Parameters.AddWithValue("@OracleText", card.OracleText ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Power", card.Power ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Toughness", card.Toughness ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Colors", card.Colors != null ? string.Join(",", card.Colors) : string.Empty);
                                cmd.Parameters.AddWithValue("@ColorIdentity", card.ColorIdentity != null ? string.Join(",", card.ColorIdentity) : string.Empty);
                                cmd.Parameters.AddWithValue("@Keywords", card.Keywords != null ? string.Join(",", card.Keywords) : string.Empty);
                                cmd.Parameters.AddWithValue("@Legalities", JsonConvert.SerializeObject(card.Legalities));
                                cmd.Parameters.AddWithValue("@Games", card.Games != null ? string.Join(",", card.Games) : string.Empty);
                                cmd.Parameters.AddWithValue("@Reserved", card.Reserved);
                                cmd.Parameters.AddWithValue("@Foil", card.Foil);
                                cmd.Parameters.AddWithValue("@NonFoil", card.NonFoil);
                                cmd.Parameters.AddWithValue("@Finishes", card.Finishes != null ? string.Join(",", card.Finishes) : string.Empty);
                                cmd.Parameters.AddWithValue("@Oversized", card.Oversized);
                                cmd.Parameters.AddWithValue("@Promo", card.Promo);
                                cmd.Parameters.AddWithValue("@Reprint", card.Reprint);
                                cmd.Parameters.AddWithValue("@Variation", card.Variation);
                                cmd.Parameters.AddWithValue("@ExpId", card.SetId ?? string.Empty);
                                cmd.Parameters.AddWithValue("@ExpName", card.ExpName ?? string.Empty);
                                cmd.Parameters.AddWithValue("@ExpType", card.ExpType ?? string.Empty);
                                cmd.Parameters.AddWithValue("@ExpUri", card.ExpUri ?? string.Empty);
                                cmd.Parameters.AddWithValue("@ExpSearchUri", card.ExpSearchUri ?? string.Empty);
                                cmd.Parameters.AddWithValue("@ScryfallExpUri", card.ScryfallExpUri ?? string.Empty);
                                cmd.Parameters.AddWithValue("@RulingsUri", card.RulingsUri ?? string.Empty);
                                cmd.Parameters.AddWithValue("@CollectorNumber", card.CollectorNumber ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Digital", card.Digital);
                                cmd.Parameters.AddWithValue("@Rarity", card.Rarity ?? string.Empty);
                                cmd.Parameters.AddWithValue("@FlavorText", card.FlavorText ?? string.Empty);
                                cmd.Parameters.AddWithValue("@CardBackId", card.CardBackId ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Artist", card.Artist ?? string.Empty);
                                cmd.Parameters.AddWithValue("@ArtistIds", card.ArtistIds != null ? string.Join(",", card.ArtistIds) : string.Empty);
                                cmd.Parameters.AddWithValue("@IllustrationID", card.IllustrationID ?? string.Empty);
                                cmd.Parameters.AddWithValue("@BorderColor", card.BorderColor ?? string.Empty);
                                cmd.Parameters.AddWithValue("@Frame", card.Frame ?? string.Empty);
                                cmd.Parameters.AddWithValue("@FullArt", card.FullArt);
                                cmd.Parameters.AddWithValue("@Textless", card.Textless);
                                cmd.Parameters.AddWithValue("@Booster", card.Booster);
                                cmd.Parameters.AddWithValue("@StorySpotlight", card.StorySpotlight);
                                cmd.Parameters.AddWithValue("@EdhrecRank", card.EdhrecRank);
                                cmd.Parameters.AddWithValue("@PennyRank", card.PennyRank);
                                cmd.Parameters.AddWithValue("@Prices", JsonConvert.SerializeObject(card.Prices));
                                cmd.Parameters.AddWithValue("@RelatedUri", JsonConvert.SerializeObject(card.RelatedUris));
                                cmd.Parameters.AddWithValue("@PurchaseUri", JsonConvert.SerializeObject(card.PurchaseUris));
                                cmd.ExecuteNonQuery();
                            }


                        }
                        catch (Exception ex)
                        {
                            // Handle or log exceptions
                            Console.WriteLine("Error processing card: " + card.Id + ", " + card.Name);
                            Console.WriteLine(ex.Message);
                            Console.WriteLine(ex.StackTrace);
                        }
                    }
                    // Commits all cards that inserted without error.
                    transaction.Commit();
                }
                Console.WriteLine("Data inserted successfully.");

            }
        }
        
        /// <summary>
        /// Downloads the bulk file if needed, then imports it. Download errors are printed and not
        /// rethrown, and an empty file name ends the step without changing the ScryfallData table.
        /// </summary>
        static async Task UpdateScryfallDataAsync(string filePath, string dbPath)
        {
            string scryfallJSONFileName = "";
            try
            {
                scryfallJSONFileName = await DownloadScryfallData(filePath);

            } catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            if (string.IsNullOrEmpty(scryfallJSONFileName))
            {
                return;
            }
            // DownloadScryfallData returns only the file name, so it is joined onto the folder
            // here.
            AddScryfallDataToDb(Path.Combine(filePath, scryfallJSONFileName), dbPath);
        }
    }
}
