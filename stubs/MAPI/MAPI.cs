// Stand-in for the system mail client that Simple MAPI hands a new mail to, which this machine lacks:
// the mail, with its attachments, is written as a draft message file (.eml) to the outbox folder, where any
// mail client opens it. The file is then opened as the system opens such files (in the mail client, where
// there is one).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace BoardClientLibrary.Utilities
{
    public class MAPI
    {
        public static readonly string OutboxFolder = Path.Combine(Path.GetTempPath(), "TelriVio", "Outbox");

        private readonly List<string> _attachments = new List<string>();

        public void AddAttachment(string path)
        {
            _attachments.Add(path);
        }

        /// <summary>Hands the mail to the mail client for the user to address and send; gives the message file.</summary>
        public string SendMailPopup(string subject, string body)
        {
            string boundary = "----=_" + Guid.NewGuid().ToString("N");
            var mail = new StringBuilder();
            mail.Append("X-Unsent: 1\r\nSubject: ").Append(subject).Append("\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            mail.Append("--").Append(boundary).Append("\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n").Append(body).Append("\r\n");
            foreach (var attachment in _attachments)
            {
                string name = Path.GetFileName(attachment);
                mail.Append("--").Append(boundary).Append("\r\nContent-Type: application/octet-stream; name=\"").Append(name)
                    .Append("\"\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=\"").Append(name).Append("\"\r\n\r\n")
                    .Append(Convert.ToBase64String(File.ReadAllBytes(attachment), Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            }
            mail.Append("--").Append(boundary).Append("--\r\n");
            Directory.CreateDirectory(OutboxFolder);
            string path = Path.Combine(OutboxFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".eml");
            File.WriteAllText(path, mail.ToString(), new UTF8Encoding(false));
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Win32Exception)
            {
                // No program opens message files here: the mail stays in the outbox.
            }
            return path;
        }
    }
}
