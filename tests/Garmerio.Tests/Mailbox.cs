using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Garmerio.Tests
{
    /// <summary>
    /// The API stand-in writes the mail it would send to the console; this reads the codes back.
    /// One writer for the whole run, since tests run in parallel.
    /// </summary>
    public static class Mailbox
    {
        private static readonly StringBuilder Text = new StringBuilder();

        static Mailbox() => Console.SetOut(TextWriter.Synchronized(new StringWriter(Text)));

        public static void Open() { }

        public static string LastCode(string email, string subject)
        {
            lock (Text)
            {
                var match = Regex.Matches(Text.ToString(), Regex.Escape(email) + ": " + Regex.Escape(subject) + @"\s+Your code: (\d{6})").LastOrDefault();
                return match?.Groups[1].Value;
            }
        }
    }
}
