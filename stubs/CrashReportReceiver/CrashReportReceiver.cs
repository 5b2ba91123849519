// Stand-in for the crash report server that the client's crash report dialog (CrashReportDialog) posts to:
// a small program that listens on a local HTTP address and keeps each report it is sent (the form fields
// "subject" and "body") as a text file. Start it, then point the client setting CrashReportUri at its address.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace CrashReportReceiver
{
    public static class Program
    {
        /// <summary>Arguments: the address to listen on (default http://localhost:5088/crashreports/) and the folder for the reports (default CrashReports).</summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:5088/crashreports/";
            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : "CrashReports");
            Directory.CreateDirectory(folder);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Receiving crash reports at {0}, kept in {1}. Ctrl+C ends.", prefix, folder);
            while (true)
            {
                var context = listener.GetContext();
                int status = 405;
                if (context.Request.HttpMethod == "POST")
                {
                    string form;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        form = reader.ReadToEnd();
                    var fields = HttpUtility.ParseQueryString(form, Encoding.UTF8);
                    string path = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
                    File.WriteAllText(path, "Subject: " + fields["subject"] + Environment.NewLine + Environment.NewLine + fields["body"], Encoding.UTF8);
                    Console.WriteLine("Report kept: {0} ({1})", path, fields["subject"]);
                    status = 200;
                }
                context.Response.StatusCode = status;
                context.Response.Close();
            }
        }
    }
}
