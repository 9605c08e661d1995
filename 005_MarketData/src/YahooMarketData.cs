/*
 * Downloads one symbol's daily price history as CSV text from a Yahoo Finance URL and turns it
 * into parallel arrays of open, high, low, close, adjusted close, volume and date. The method
 * builds the query from the two dates, reads the whole reply into memory, skips the header line
 * and parses each later row into seven lists.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace MarketData
{
    public class YahooMarketData
    {
        private static Dictionary<WebClient, object[]> replyDictionary = new Dictionary<WebClient, object[]>();

        public static void YahooDailyMarketData(string symbol, DateTime startTime, DateTime endTime, out double[] open, out double[] high, out double[] low, out double[] last, out double[] adjClose, out double[] volume, out DateTime[] date)
        {
            // Months in the query are zero-based, so a March start gives a=2; b and e carry days,
            // and c and f carry years.
            string url =
            "http://ichart.finance.yahoo.com/table.csv?g=d&f=" +
            endTime.Year + "&e=" + endTime.Day + "&c=" + startTime.Year + "&b=" +
            startTime.Day + "&a=" + (startTime.Month - 1) + "&d=" + (endTime.Month - 1) + "&s=" + symbol;
            String result;
            // A failed download throws out of the method, and no out array is assigned.
            using (WebClient webClient = new WebClient())
                result = webClient.DownloadString(new Uri(url));
            String line;

            List<Double> dotOpen = new List<Double>();
            List<Double> dotHigh = new List<Double>();
            List<Double> dotLow = new List<Double>();
            List<Double> dotLast = new List<Double>();
            List<Double> dotAdjClose = new List<Double>();
            List<Double> dotVolume = new List<Double>();
            List<DateTime> dotDate = new List<DateTime>();

            StringReader sr = new StringReader(result);
            line = sr.ReadLine(); // The header line holds the field names, not data.
            while (true)
            {
                line = sr.ReadLine();
                if (line == null)
                    break;
                // Fields are read by position, with volume at index 5 and adjusted close at index
                // 6. A row with fewer than seven fields, or a field that does not parse, throws.
                string[] theData = line.Split(',');
                // Inserting at index 0 reverses the reply's row order.
                dotDate.Insert(0, DateTime.Parse(theData[0], CultureInfo.InvariantCulture));
                // Parsing uses the invariant culture, as the service writes dots for decimals.
                dotOpen.Insert(0, Convert.ToDouble(theData[1], CultureInfo.InvariantCulture));
                dotHigh.Insert(0, Convert.ToDouble(theData[2], CultureInfo.InvariantCulture));
                dotLow.Insert(0, Convert.ToDouble(theData[3], CultureInfo.InvariantCulture));
                dotLast.Insert(0, Convert.ToDouble(theData[4], CultureInfo.InvariantCulture));
                dotVolume.Insert(0, Convert.ToDouble(theData[5], CultureInfo.InvariantCulture));
                dotAdjClose.Insert(0, Convert.ToDouble(theData[6], CultureInfo.InvariantCulture));
            }
            // Every array has one entry per data row, and index i is the same row in each.
            open = dotOpen.ToArray();
            high = dotHigh.ToArray();
            low = dotLow.ToArray();
            last = dotLast.ToArray();
            adjClose = dotAdjClose.ToArray();
            volume = dotVolume.ToArray();
            date = dotDate.ToArray();
        }
    }
}
