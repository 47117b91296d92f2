using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>CreateEventSource under Mono, with the event log kept in a temporary folder.</summary>
    public class CreateEventSourceTests
    {
        static string Exe => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../CreateEventSource/bin", BuildConfiguration, "net48/CreateEventSource.exe"));

#if DEBUG
        const string BuildConfiguration = "Debug";
#else
        const string BuildConfiguration = "Release";
#endif

        static int Run(string logDir, params string[] args)
        {
            var psi = new ProcessStartInfo("mono") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(Exe);
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.Environment["MONO_EVENTLOG_TYPE"] = "local:" + logDir;
            using var p = Process.Start(psi);
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode;
        }

        [Fact]
        public void CreatesRefusesTwiceAndDeletesTheSource_ArgumentsNameAnother()
        {
            string dir = Directory.CreateTempSubdirectory("eventlog").FullName;
            string source = Path.Combine(dir, "Evritra-OSK_Management", "WRITEit");

            Assert.Equal(0, Run(dir));
            Assert.True(Directory.Exists(source));
            Assert.Equal(1, Run(dir));
            Assert.Equal(0, Run(dir, "/delete"));
            Assert.False(Directory.Exists(source));

            // The second and third arguments name another source and log.
            Assert.Equal(0, Run(dir, "", "Other", "OtherLog"));
            Assert.True(Directory.Exists(Path.Combine(dir, "OtherLog", "Other")));
        }
    }
}
