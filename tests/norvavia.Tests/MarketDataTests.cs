using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MarketData;
using StockChartAutoCompleate.CSharp.Script;
using StockChartAutoCompleate.CSharp.Script.Schema;
using Xunit;

namespace norvavia.Tests
{
    /// <summary>
    /// Needs the stand-in quote server as the HTTP proxy (http_proxy), as .ci/run starts it.
    /// </summary>
    public class MarketDataTests
    {
        /// <summary>
        /// This signature matches both download methods, so one loop checks both.
        /// </summary>
        private delegate void Download(string symbol, DateTime start, DateTime end, out double[] open, out double[] high, out double[] low, out double[] last, out double[] adjClose, out double[] volume, out DateTime[] date);

        [Fact]
        public void BothDownloadsGiveTheQuotesOfEachSymbolOldestFirst()
        {
            // A comma-decimal culture does not change how the service's rows are read.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Each download must fill all seven arrays aligned by index with date, oldest
                // first, with both ends of the range included.
                foreach (Download download in new Download[] { YahooMarketData.YahooDailyMarketData, MainWindow.YahooDailyMarketData })
                {
                    double[] open, high, low, last, adjClose, volume;
                    DateTime[] date;
                    // 5 to 7 January gives three rows.
                    download("MSFT", new DateTime(2015, 1, 5), new DateTime(2015, 1, 7), out open, out high, out low, out last, out adjClose, out volume, out date);
                    Assert.Equal(new[] { new DateTime(2015, 1, 5), new DateTime(2015, 1, 6), new DateTime(2015, 1, 7) }, date);
                    Assert.Equal(new[] { 46.47, 46.54, 45.68 }, open);
                    Assert.Equal(new[] { 46.71, 46.74, 46.06 }, high);
                    Assert.Equal(new[] { 46.44, 45.65, 45.48 }, low);
                    Assert.Equal(new[] { 46.54, 45.68, 45.54 }, last);
                    Assert.Equal(new[] { 52225127.0, 25577814.0, 34661259.0 }, volume);
                    Assert.Equal(new[] { 45.14, 44.31, 44.17 }, adjClose);

                    // A lowercase symbol is accepted, and a start equal to the end gives exactly
                    // one row.
                    download("ibm", new DateTime(2015, 2, 27), new DateTime(2015, 2, 27), out open, out high, out low, out last, out adjClose, out volume, out date);
                    Assert.Equal(new[] { new DateTime(2015, 2, 27) }, date);
                    Assert.Equal(150.77, last.Single());
                }
            }
            finally
            {
                // The thread's culture is restored so later tests on this thread parse as before.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnUnknownSymbolFailsTheDownload()
        {
            double[] open, high, low, last, adjClose, volume;
            DateTime[] date;
            // An unknown symbol surfaces as a WebException rather than as empty arrays.
            Assert.Throws<WebException>(() => YahooMarketData.YahooDailyMarketData("NOSUCH", new DateTime(2015, 1, 5), new DateTime(2015, 1, 7), out open, out high, out low, out last, out adjClose, out volume, out date));
        }

        [Fact]
        public void GetSymbolServerGivesTheSymbolsStartingWithTheKey()
        {
            string current = Environment.CurrentDirectory;
            // Projector finds its symbol list through the current directory, so the test moves it
            // to that project's build output.
            Environment.CurrentDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "012_StockChartAutoCompleateCSharpScr", "bin", "Debug", "net48");
            try
            {
                // The lowercase key matches uppercase symbols. A key that matches nothing gives an
                // empty result.
                Assert.Equal(new[] { "MCD", "MSFT" }, GetSymbolServer.Projector("m"));
                Assert.Empty(GetSymbolServer.Projector("ZZ"));
                // An empty key returns every line of StockSymbols.txt, in file order.
                Assert.Equal(File.ReadAllLines(Path.Combine("..", "..", "..", "StockSymbols.txt")), GetSymbolServer.Projector(""));
            }
            finally
            {
                // The process-wide current directory is restored even if an assertion fails.
                Environment.CurrentDirectory = current;
            }
        }
    }
}
