using System;
using System.IO;
using System.IO.Compression;

namespace navigator
{
    // The <stock> element of Cardmarket's stock-file response holds the stock CSV gzipped, then base64-encoded.
    class StockFileExtractor
    {
        public static void ExtractAndSaveCSV(string stock, string csvSavePath)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(stock)), CompressionMode.Decompress))
            using (FileStream csvFile = File.Create(csvSavePath))
            {
                gzip.CopyTo(csvFile);
            }
        }
    }
}
