/*
 * Downloads daily price history for a symbol as comma-separated text over HTTP and parses it into
 * parallel arrays. It also reads the text of an AutoCompleteBox that raised a routed event.
 * YahooDailyMarketData builds a query from the date range and downloads the whole response as one
 * string. It then reads the response line by line, filling one list per column, and copies each
 * list into its out array. All seven arrays share indexes, so element i of each describes the same
 * day. The two methods share no state.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using StockChartAutoCompleate.CSharp.Script.Schema;

namespace StockChartAutoCompleate.CSharp.Script
{
    public static class MainWindow
    {
        /// <summary>
        /// Dig up some daily market data at Yahoo.
        /// SYM:  Translation is:  G=period  F=end year  E=end day  C=start year  B=start day  A=start month  D=end month  S=Symbol
        /// </summary>
        /// <param name="symbol">3 or 4 letter symbol</param>
        public static void YahooDailyMarketData(string symbol, DateTime startTime, DateTime endTime, out double[] open, out double[] high, out double[] low, out double[] last, out double[] adjClose, out double[] volume, out DateTime[] date)
        {
            // Months are sent one lower than DateTime.Month, so a start in March (3) goes out as
            // 2, while days and years are sent unchanged.
            String filePath = String.Format("http://ichart.finance.yahoo.com/table.csv?g=d&f={0}&e={1}&c={2}&b={3}&a={4}&d={5}&s={6}", endTime.Year, endTime.Day, startTime.Year, startTime.Day, ((int)startTime.Month) - 1, ((int)endTime.Month) - 1, symbol);

            String stockSymbolsText;
            using (WebClient wc = new WebClient())
                stockSymbolsText = wc.DownloadString(new Uri(filePath));
            List<Double> open_List = new List<Double>(), high_List = new List<Double>(), low_List = new List<Double>(), last_List = new List<Double>(), adjClose_List = new List<Double>(), volume_List = new List<Double>();
            List<DateTime> dates_List = new List<DateTime>();

            StringReader dataReader = new StringReader(stockSymbolsText);
            // The first line is read and discarded so the loop never parses it; a response with no
            // second line yields seven empty arrays.
            String textLine = dataReader.ReadLine();

            while (true)
            {
                textLine = dataReader.ReadLine();
                if (textLine == null)
                    break;
                // Expects at least seven comma-separated fields in the order date, open, high,
                // low, close, volume, adjusted close; a short row throws.
                String[] words = textLine.Split(new Char[] { ',' });
                // Inserting at index 0 reverses row order, so rows read as day 3, day 2, day 1 end
                // up as day 1, day 2, day 3 in every array.
                dates_List.Insert(0, DateTime.Parse(words[0], CultureInfo.InvariantCulture));
                open_List.Insert(0, Convert.ToDouble(words[1], CultureInfo.InvariantCulture));
                high_List.Insert(0, Convert.ToDouble(words[2], CultureInfo.InvariantCulture));
                low_List.Insert(0, Convert.ToDouble(words[3], CultureInfo.InvariantCulture));
                last_List.Insert(0, Convert.ToDouble(words[4], CultureInfo.InvariantCulture));
                adjClose_List.Insert(0, Convert.ToDouble(words[6], CultureInfo.InvariantCulture));
                volume_List.Insert(0, Convert.ToDouble(words[5], CultureInfo.InvariantCulture));

            }

            open = open_List.ToArray();
            high = high_List.ToArray();
            low = low_List.ToArray();
            last = last_List.ToArray();
            adjClose = adjClose_List.ToArray();
            volume = volume_List.ToArray();
            date = dates_List.ToArray();

        }

        /// <summary>
        /// The argument must be a RoutedEventArgs whose OriginalSource is an AutoCompleteBox; if
        /// either cast fails, "as" yields null and reading Text throws NullReferenceException.
        /// </summary>
        public static string GetKeyInText(object parameters)
        {
            RoutedEventArgs originalSource = parameters as System.Windows.RoutedEventArgs;
            AutoCompleteBox returnValue = originalSource.OriginalSource as AutoCompleteBox;
            return returnValue.Text;
        }

    }
}
