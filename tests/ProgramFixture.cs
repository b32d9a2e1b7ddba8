/*
 * Runs the built program under mono as a child process, with one instance shared by every test
 * class in the "program" collection. The constructor makes a fresh temp folder, passes the card
 * file paths through environment variables, merges standard output and error into one buffer, and
 * waits for the ready line. Call then sends SOAP requests to localhost, and Dispose stops the
 * process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace PetStore_PDSS.Tests
{
    //starts PetStore_PDSS.exe under mono with card files in a folder of its own, and stops it at the end
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// The GUID gives each fixture its own folder, so parallel runs don't share card files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "PetStore_PDSS_tests_" + Guid.NewGuid().ToString("N"));
        public string IdCardFile { get { return Path.Combine(Dir, "idcard.txt"); } }
        public string ECardFile { get { return Path.Combine(Dir, "ecard.bin"); } }
        private readonly StringBuilder m_Output = new StringBuilder();
        private readonly Process m_Program;

        public ProgramFixture()
        {
            Directory.CreateDirectory(Dir);
            // Single throws unless exactly one ProgramDir metadata attribute is present.
            string programDir = typeof(ProgramFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ProgramDir").Value;
            var start = new ProcessStartInfo("mono", "PetStore_PDSS.exe")
            {
                WorkingDirectory = programDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["IDCARD_FILE"] = IdCardFile;
            start.EnvironmentVariables["ECARD_FILE"] = ECardFile;
            m_Program = Process.Start(start);
            // The handlers run on other threads, so appends and Output lock the same builder; a
            // null Data at stream end adds an empty line.
            m_Program.OutputDataReceived += (s, e) => { lock (m_Output) m_Output.AppendLine(e.Data); };
            m_Program.ErrorDataReceived += (s, e) => { lock (m_Output) m_Output.AppendLine(e.Data); };
            // Reading starts only after both handlers are attached, so no early line is missed.
            m_Program.BeginOutputReadLine();
            m_Program.BeginErrorReadLine();
            // The exception carries the output captured so far, which shows why startup failed.
            if (!WaitForOutput("is ready"))
                throw new Exception("PetStore_PDSS did not start: " + Output);
        }

        public string Output { get { lock (m_Output) return m_Output.ToString(); } }

        public bool WaitForOutput(string sText)
        {
            // Waits up to 30 seconds and stops early if the process exits; the second check makes
            // an exit without the text return false.
            return SpinWait.SpinUntil(() => Output.Contains(sText) || m_Program.HasExited, 30000) && Output.Contains(sText);
        }

        //posts a SOAP 1.1 request to a service's endpoint; args alternate parameter names and values
        public XElement Call(string sService, string sOperation, params object[] args)
        {
            string ns = "http://pdss.dalbero.com/" + sService;
            var body = new XElement(XName.Get(sOperation, ns));
            // args must come in name/value pairs: ("SectorNo", 1) adds a SectorNo element holding
            // 1, and an odd count throws.
            for (int i = 0; i < args.Length; i += 2)
                body.Add(new XElement(XName.Get((string)args[i], ns), args[i + 1]));
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            // With Proxy set to null, localhost requests go straight to the program.
            using (var web = new WebClient { Proxy = null, Encoding = Encoding.UTF8 })
            {
                web.Headers["Content-Type"] = "text/xml; charset=utf-8";
                // The action is the namespace, then the service name with "Service" appended, then
                // the operation, all in quotes.
                web.Headers["SOAPAction"] = "\"" + ns + "/" + sService + "Service/" + sOperation + "\"";
                string reply = web.UploadString("http://localhost:8731/" + sService, new XElement(soap + "Envelope", new XElement(soap + "Body", body)).ToString());
                // Single throws unless the reply has exactly one element named after the operation
                // with "Result" appended.
                return XDocument.Parse(reply).Descendants(XName.Get(sOperation + "Result", ns)).Single();
            }
        }

        public void Dispose()
        {
            // The program never exits on its own, so it is killed before the folder is removed.
            m_Program.Kill();
            m_Program.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
