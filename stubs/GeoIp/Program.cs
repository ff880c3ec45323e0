// Replacement of the geo-IP web service that the header asks for the visitor's country (a host on
// the internet, not reachable from here): answers GET /<ip> with the two-letter country code that
// Debian's geoiplookup gives, or XX when it knows none. Listens on the prefix given, or on
// http://127.0.0.1:8081/.
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace GeoIp {
    public static class Program {
        public static void Main(string[] args) {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8081/");
            listener.Start();
            while (true) {
                var context = listener.GetContext();
                var answer = Encoding.ASCII.GetBytes(Lookup(context.Request.Url.AbsolutePath.Trim('/')));
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static string Lookup(string ip) {
            IPAddress address;
            if (!IPAddress.TryParse(ip, out address)) return "XX";
            var start = new ProcessStartInfo("geoiplookup", address.ToString()) { RedirectStandardOutput = true, UseShellExecute = false };
            using (var process = Process.Start(start)) {
                var match = Regex.Match(process.StandardOutput.ReadToEnd(), @": ([A-Z]{2}),");
                return match.Success ? match.Groups[1].Value : "XX";
            }
        }
    }
}
