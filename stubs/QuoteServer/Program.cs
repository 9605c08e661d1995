// Stand-in for the historical-quotes service at http://ichart.finance.yahoo.com/table.csv, which is
// gone. It answers that request on 127.0.0.1 from the daily data in quotes.csv: parameters s (symbol),
// a/b/c (start month zero-based, day, year) and d/e/f (end), rows between the two dates newest first
// under the header "Date,Open,High,Low,Close,Volume,Adj Close", and 404 for an unknown symbol.
// Programs reach it as their HTTP proxy: http_proxy=http://127.0.0.1:PORT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QuoteServer
{
    public static class Program
    {
        /// <summary>
        /// Rows of quotes.csv by upper-case symbol: the date, then the row from Date on.
        /// </summary>
        private static Dictionary<string, List<KeyValuePair<DateTime, string>>> quotes;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            quotes = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quotes.csv")).Skip(1)
                .Where(line => line != "")
                .Select(line => line.Split(new[] { ',' }, 2))
                .GroupBy(row => row[0].ToUpperInvariant())
                .ToDictionary(g => g.Key, g => g.Select(row => new KeyValuePair<DateTime, string>(
                    DateTime.ParseExact(row[1].Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture), row[1])).ToList());

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Quote server listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(state => Answer(client));
            }
        }

        private static void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }

                int status;
                string body = requestLine.Length > 1 ? Table(requestLine[1], out status) : Fail(400, out status);
                byte[] content = Encoding.ASCII.GetBytes(body);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Error") +
                    "\r\nContent-Type: text/csv\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// The CSV answer to a request target, absolute as a proxy gets it or a plain path.
        /// </summary>
        private static string Table(string target, out int status)
        {
            Uri uri = new Uri(new Uri("http://ichart.finance.yahoo.com"), target);
            if (!uri.AbsolutePath.EndsWith("/table.csv"))
                return Fail(404, out status);
            Dictionary<string, string> query = uri.Query.TrimStart('?').Split('&')
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair[1]));

            List<KeyValuePair<DateTime, string>> rows;
            string symbol;
            if (!query.TryGetValue("s", out symbol) || !quotes.TryGetValue(symbol.ToUpperInvariant(), out rows))
                return Fail(404, out status);
            DateTime start, end;
            try
            {
                start = new DateTime(int.Parse(query["c"]), int.Parse(query["a"]) + 1, int.Parse(query["b"]));
                end = new DateTime(int.Parse(query["f"]), int.Parse(query["d"]) + 1, int.Parse(query["e"]));
            }
            catch (Exception)
            {
                return Fail(400, out status);
            }

            StringBuilder table = new StringBuilder("Date,Open,High,Low,Close,Volume,Adj Close\n");
            foreach (var row in rows.Where(r => r.Key >= start && r.Key <= end).OrderByDescending(r => r.Key))
                table.Append(row.Value).Append('\n');
            status = 200;
            return table.ToString();
        }

        private static string Fail(int code, out int status)
        {
            status = code;
            return "";
        }
    }
}
