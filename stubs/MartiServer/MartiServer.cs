// Stand-in for the server that the "new server recording" job downloads from: it answers
// GET /Marti/api/cot/sa?start=…&end=…[&left=…&bottom=…&right=…&top=…] with <events> holding the
// events of a CoT file whose time lies in [start, end] and, when the four bounds are given, whose
// point lies in that box. Any other path gets 404.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace MartiServer
{
    public class HistoryServer : IDisposable
    {
        private readonly XmlDocument _events = new XmlDocument();
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Serves the &lt;event&gt; elements of the file (under any root) at the prefix, e.g. http://127.0.0.1:8080/.</summary>
        public HistoryServer(string cotFile, string prefix)
        {
            _events.Load(cotFile);
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (var response = context.Response)
                {
                    var request = context.Request;
                    if (request.HttpMethod != "GET" || request.Url.AbsolutePath != "/Marti/api/cot/sa")
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    try
                    {
                        var body = Encoding.UTF8.GetBytes(Answer(request.QueryString));
                        response.ContentType = "application/xml";
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                    catch (Exception)
                    {
                        response.StatusCode = 400;
                    }
                }
            }
        }

        private string Answer(System.Collections.Specialized.NameValueCollection query)
        {
            DateTime start = Time(query["start"]), end = Time(query["end"]);
            var bounds = new[] { "left", "bottom", "right", "top" }.Select(k => query[k]).ToArray();
            bool boxed = bounds.All(b => b != null);
            double[] box = boxed ? bounds.Select(b => double.Parse(b, CultureInfo.InvariantCulture)).ToArray() : null;
            var answer = new StringBuilder("<events>");
            foreach (XmlElement ev in _events.SelectNodes("//event"))
            {
                var time = Time(ev.GetAttribute("time"));
                if (time < start || time > end)
                    continue;
                if (boxed)
                {
                    var point = (XmlElement)ev.SelectSingleNode("point");
                    double lat = double.Parse(point.GetAttribute("lat"), CultureInfo.InvariantCulture);
                    double lon = double.Parse(point.GetAttribute("lon"), CultureInfo.InvariantCulture);
                    if (lon < box[0] || lat < box[1] || lon > box[2] || lat > box[3])
                        continue;
                }
                answer.Append(ev.OuterXml);
            }
            return answer.Append("</events>").ToString();
        }

        private static DateTime Time(string value) =>
            DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }

    public static class Program
    {
        /// <summary>Arguments: the CoT file, then optionally the listening prefix (default http://127.0.0.1:8080/).</summary>
        public static void Main(string[] args)
        {
            using (new HistoryServer(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8080/"))
            {
                Console.WriteLine("Serving " + args[0] + "; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
