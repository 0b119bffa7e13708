using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using Common.Core.Helpers;
using Common.Core.Logging;
using Common.WinInterop.Helpers;
using Stubs;
using Support;
using Xunit;

namespace App.Tests
{
    [Collection("stub server")]
    public class CrashReporterTests
    {
        [Fact]
        public void ReporterReadsTheReportFileTheCrashHandlerWrote()
        {
            string dir = Path.Combine(Path.GetTempPath(), "crash reports " + Guid.NewGuid().ToString("N"));
            try
            {
                // MainProgram.OnUnhandledException writes the report, then starts the reporter with --path "<file>"
                string crashFile = CrashReportWriter.WriteReport(dir, "Object reference not set");
                bool silent;
                string path = Launcher.ReadArguments(new[] { "--path", crashFile }, out silent);

                Assert.Equal(crashFile, path);
                Assert.False(silent);
                Assert.Equal("Object reference not set", Utilities.LoadTextFromFile(path));
                // a folder that cannot be made gives no report
                Assert.Null(CrashReportWriter.WriteReport(Path.Combine(crashFile, "sub"), "x"));

                // a --path with nothing after it names no file
                Assert.Null(Launcher.ReadArguments(new[] { "--silent", "--path" }, out silent));
                Assert.True(silent);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LogsOfTheLogFolderAreCollectedSizedAndCleaned()
        {
            // the reporter reads and cleans the folder the main program's Logger writes into
            Assert.Equal(Logger.LogDirectory, PathBuilder.GetPath("MainApp"));

            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "log.txt"), "started");
            File.WriteAllText(Path.Combine(dir, "old.log"), "crashed");

            string logs = Utilities.GetAllLogs(dir);
            Assert.Contains("==log.txt==\r\nstarted", logs);
            Assert.Contains("==old.log==\r\ncrashed", logs);
            // a few bytes of logs are something to send: a silent start goes on
            Assert.True(Utilities.GetFileSizeInMBytesApprox(dir) > 0);

            Utilities.CleanLog(dir);
            Assert.Empty(Directory.GetFiles(dir));
            Assert.True(Utilities.GetFileSizeInMBytesApprox(dir) <= 0);

            // no log folder at all: nothing to send, and nothing throws
            Directory.Delete(dir);
            Assert.Equal(0, Utilities.GetFileSizeInMBytesApprox(dir));
            Assert.Equal(string.Empty, Utilities.GetAllLogs(dir));
            Assert.Equal(string.Empty, Utilities.ReadLogFile(Path.Combine(dir, "log.txt")));
        }

        [Fact]
        public void ReportFormPostedReachesTheServerWithItsFields()
        {
            // the form as BraveLia.MainWindow.HandleSendBtnClick builds it from its text boxes: each value
            // url-encoded, the whole sent as UTF-8
            string comment = "==Comment Start==\r\nJosé\r\nEmail:\r\nj@example.org\r\nit closed & said a=b?\r\n==Comment End==";
            string[] values = { "MainApp", "MainApp", SystemInfoData.Current.OsVersion, "j@example.org", "Crash", "1.0", comment, "", "Crash", "", "" };
            string form = string.Format(@"param1={0}&param2={1}&type=osVersion&subject={3}&serial={2}&name={4}&version={5}&comment={6}&additional={7}&additional1={8}&additional2={9}&additional3={10}",
                                        values.Select(HttpUtility.UrlEncode).ToArray());

            RequestCompletedEventArgs completed = null;
            var done = new ManualResetEventSlim();
            var helper = new InternetHelper();
            helper.RequestCompleted += (sender, e) => { completed = e; done.Set(); };
            helper.SendPOSTRequestWithResponseAsync("http://hook.reporter.example/of.php", Encoding.UTF8.GetBytes(form), true);

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(completed.Successful);
            var fields = HttpUtility.ParseQueryString(StubServer.CrashReports.Single(r => r.Contains("j%40example.org")));
            Assert.Equal(comment, fields["comment"]);
            Assert.Equal("j@example.org", fields["subject"]);
            Assert.Equal(SystemInfoData.Current.OsVersion, fields["serial"]);
            Assert.Equal("osVersion", fields["type"]);
            Assert.Equal("Crash", fields["additional1"]);
        }
    }
}
