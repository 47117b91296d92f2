/*
 * Exercises spell checking and usage statistics against shared singletons and folders. Each spell
 * test writes a three-word Hunspell dictionary into the shipped language folder beside the library
 * and deletes any per-user copy of it. It then checks words through a new SpellCheck or the
 * SpellCheckManager singleton. The metrics tests note how many events the statistics recorder
 * already holds, act on the WRITEitMetricsManager singleton, and inspect only the events added
 * since then. The last test calls the on-screen keyboard code in this process and also runs it as
 * a separate dotnet program.
 */
using System;
using System.IO;
using System.Linq;
using com.evritra.utilities;
using com.evritra.utilities.Hunspell;
using com.evritra.utilities.WindowsServiceManagement;
using com.evritra.utilities.writeit.metrics;
using Evritra.QualityStats;
using Xunit;
using Metrics = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics;

namespace WRITEit.Tests
{
    /// <summary>
    /// Usage statistics through WRITEitMetricsManager (the stand-in client records what it is
    /// given), spell check through SpellCheck/SpellCheckManager over a tiny dictionary the tests
    /// write where the program looks for its dictionaries, and the on-screen keyboard service.
    /// They run alone: SpellCheck keeps its dictionaries under the user's AppData folder, which
    /// the settings tests move and clear.
    /// </summary>
    [Collection("MetricsSpell")]
    public class MetricsSpellTests
    {
        // The folder the dictionaries ship in, beside com.evritra.dll.
        static readonly string ShippedDir = Path.Combine(Path.GetDirectoryName(typeof(SpellCheck).Assembly.Location), @"Hunspell\Languages\");

        /// <summary>Writes a tiny dictionary for the language and removes any earlier per-user copy of it.</summary>
        static void MakeDictionary(string language)
        {
            // The folder is named after the language, so a GUID-suffixed name gives each test its
            // own dictionary, while en_US reuses one folder and is overwritten each time.
            string dir = Path.Combine(ShippedDir, language);
            Directory.CreateDirectory(dir);
            // Affix file: UTF-8 text, the letters Hunspell tries when building suggestions, and
            // one suffix rule S that adds "s" without stripping anything, so a stem flagged /S
            // also accepts its plural.
            File.WriteAllText(Path.Combine(dir, language + ".aff"), "SET UTF-8\nTRY eoldrwhs\nSFX S Y 1\nSFX S 0 s .\n");
            // Dictionary file: a count of 3, then the stems. world and word carry the S flag and
            // hello does not, so worlds is accepted but hellos is not.
            File.WriteAllText(Path.Combine(dir, language + ".dic"), "3\nhello\nworld/S\nword/S\n");
            // Per-user copies sit under ApplicationData, Evritra, the application name,
            // Hunspell\Languages and the language. Only the .aff and .dic files there are deleted;
            // the folder and any other files stay.
            string copies = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Evritra", com.evritra.writeanywhere.Constants.Application.Name, @"Hunspell\Languages\", language);
            foreach (string ext in new[] { ".aff", ".dic" })
            {
                if (File.Exists(Path.Combine(copies, language + ext)))
                    File.Delete(Path.Combine(copies, language + ext));
            }
        }

        /// <summary>
        /// The recorded-events list only grows across tests, so callers take its count before
        /// acting and skip that many to see just their own events.
        /// </summary>
        static RecordedEvent[] EventsSince(int count) => EvritraQualityStats.RecordedEvents.Skip(count).ToArray();

        /// <summary>
        /// True when any of the event's variables has this id and exactly this value.
        /// </summary>
        static bool Carries(RecordedEvent e, int id, string value) => e.Variables.Any(v => v.Id == id && v.Value == value);

        [Fact]
        public void SpellCheckAcceptsKnownWordsAndSuggestsForMisspeltOnes()
        {
            string language = "Testish_" + Guid.NewGuid().ToString("N");
            MakeDictionary(language);

            var spellCheck = new SpellCheck(language);

            Assert.True(spellCheck.IsAWorkingSpellChecker);
            Assert.True(spellCheck.IsAWord("hello"));
            Assert.True(spellCheck.IsAWord("worlds"));
            Assert.False(spellCheck.IsAWord("wrold"));
            // wrold swaps two letters of world, and the suggestions must include the real stem.
            Assert.Contains("world", spellCheck.GetSuggestionsFromWord("wrold"));
            // No folder exists for this name, so the checker reports itself as not working rather
            // than throwing.
            Assert.False(new SpellCheck("Missing_" + Guid.NewGuid().ToString("N")).IsAWorkingSpellChecker);
        }

        [Fact]
        public void WordsTheUserAddsAreLoadedOnTheFirstCall()
        {
            string language = "Testish_" + Guid.NewGuid().ToString("N");
            MakeDictionary(language);

            var first = new SpellCheck(language);
            Assert.False(first.IsAWord("zorp"));
            first.AddWordToDictionary("zorp");
            Assert.True(first.IsAWord("zorp"));

            // A second instance over the same language does not know the added word; it knows it
            // only after the custom dictionary is loaded into it.
            var next = new SpellCheck(language);
            Assert.False(next.IsAWord("zorp"));
            Assert.True(next.AddCustomDictionaryToCurrentSpellcheckerExecutable());
            Assert.True(next.IsAWord("zorp"));
            // Loading the custom dictionary also makes the application's custom-dictionary name
            // resource a known word.
            Assert.True(next.IsAWord(com.evritra.utilities.Resources.Strings.Resource.ApplicationName_CustomDictionary));
        }

        [Fact]
        public void ManagerFallsBackToEnglishWhenTheLanguageHasNoDictionary()
        {
            MakeDictionary("en_US");

            // Only en_US was written here. The manager is asked for fr_FR and still answers from
            // the English dictionary.
            SpellCheckManager manager = SpellCheckManager.Instance("fr_FR");
            manager.SetLanguage("fr_FR");

            Assert.True(manager.IsAWord("hello"));
            Assert.False(manager.IsAWord("helo"));
        }

        [Fact]
        public void WordsTheUserAddedStayKnownAfterTheLanguageIsSetAgain()
        {
            MakeDictionary("en_US");
            // Maps each hex digit of a GUID to a letter by its character code mod 26. For example,
            // '0' (48) gives 'w' and 'a' (97) gives 't'. The zq prefix and the random tail keep
            // the word out of the test dictionary.
            string word = "zq" + new string(Guid.NewGuid().ToString("N").Select(c => (char)('a' + c % 26)).ToArray());
            // The word is added through a separate SpellCheck, so the manager can know it only
            // through what AddWordToDictionary kept.
            new SpellCheck("en_US").AddWordToDictionary(word);

            SpellCheckManager manager = SpellCheckManager.Instance("en_US");
            manager.SetLanguage("en_US");
            // Setting the same language a second time must not drop the user's words.
            manager.SetLanguage("en_US");

            Assert.True(manager.IsAWord(word));
        }

        [Fact]
        public void FlushBeforeInitializeReturns()
        {
            DesktopLogger.WriteLine("queued before any Initialize", new InvalidOperationException("queued"));
            // Flush runs on a worker task with a ten-second limit, so a Flush that never returns
            // fails the test instead of hanging the run.
            Assert.True(System.Threading.Tasks.Task.Run(DesktopLogger.Flush).Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void MetricsAreRecordedOnlyWhileTheUserHasOptedIn()
        {
            WRITEitMetricsManager metrics = WRITEitMetricsManager.Instance;
            // A new object name per run means events recorded by other tests or earlier calls
            // cannot match.
            string objectName = "Object_" + Guid.NewGuid().ToString("N");
            metrics.IsEnabled = false;

            int before = EvritraQualityStats.RecordedEvents.Count;
            metrics.LogObjectClick(objectName, Metrics.DeviceMode.Tablet);
            Assert.DoesNotContain(EventsSince(before), e => Carries(e, (int)Metrics.EventVariable.ObjectName, objectName));

            // EnableMetrics and DisableMetrics each record one status-change event whose single
            // variable is Enable or Disable.
            metrics.EnableMetrics();
            metrics.LogObjectClick(objectName, Metrics.DeviceMode.Laptop);

            metrics.DisableMetrics();
            metrics.LogObjectClick(objectName + "_late", Metrics.DeviceMode.Tablet);

            RecordedEvent[] events = EventsSince(before);
            var statusChanges = events.Where(e => e.EventId == (int)Metrics.EventID.MetricsStatusChange)
                .Select(e => e.Variables.Single().Value).ToArray();
            Assert.Equal(new[] { "Enable", "Disable" }, statusChanges);

            // Only the Laptop click, made while opted in, was recorded. The Tablet clicks before
            // enabling and after disabling were dropped.
            RecordedEvent click = Assert.Single(events, e => Carries(e, (int)Metrics.EventVariable.ObjectName, objectName));
            Assert.Equal((int)Metrics.EventID.ObjectClick, click.EventId);
            Assert.True(Carries(click, (int)Metrics.EventVariable.DeviceMode, "Laptop"));
            Assert.DoesNotContain(events, e => Carries(e, (int)Metrics.EventVariable.ObjectName, objectName + "_late"));
        }

        [Fact]
        public void EventsCarryTheValuesTheyWereGiven()
        {
            WRITEitMetricsManager metrics = WRITEitMetricsManager.Instance;
            string host = "host_" + Guid.NewGuid().ToString("N");
            // The manager is a process-wide singleton, so the finally block switches it off again
            // and later tests start opted out.
            metrics.IsEnabled = true;
            try
            {
                int before = EvritraQualityStats.RecordedEvents.Count;
                metrics.LogInsertText(host, Metrics.InsertType.Text.ToString(), Metrics.DeviceMode.Tent, 3, Metrics.BubbleStatus.Active);
                // Logging an exception while opted in records an Exception event whose single
                // variable holds the message.
                DesktopLogger.WriteLine("failed", new InvalidOperationException("it's com.evritra.writeanywhere.Core " + host));

                RecordedEvent[] events = EventsSince(before);
                RecordedEvent insert = Assert.Single(events, e => e.EventId == (int)Metrics.EventID.InsertText && Carries(e, (int)Metrics.EventVariable.HostAppName, host));
                // The insert event's variables come in this order with these literal ids. The
                // insert type and device mode are recorded by name, and the count as decimal text.
                Assert.Equal(new[] { (29, host), (31, "Text"), (33, "Tent"), (34, "3"), (36, "Active") },
                    insert.Variables.Select(v => (v.Id, v.Value)).ToArray());

                RecordedEvent exception = Assert.Single(events, e => e.EventId == (int)Metrics.EventID.Exception
                    && e.Variables.Single().Value.Contains(host));
                // The recorded text has the apostrophe doubled and com.evritra.writeanywhere.Core
                // shortened to WI.Core.
                Assert.Contains("it''s WI.Core " + host, exception.Variables.Single().Value);
            }
            finally
            {
                metrics.IsEnabled = false;
            }
        }

        [Fact]
        public void EnableOSKCommandEndsQuietlyWithoutWindowsServiceManager()
        {
            // Here the service calls throw; the program's catch ends it with exit code 0.
            Assert.ThrowsAny<Exception>(() => OnScreenKeyboardManagement.EnableOSK());

            // Builds the sibling program's path from the last two folder names of this test's
            // output folder. A base folder ending in bin/<configuration>/<framework>/ goes up five
            // levels to the folder holding tests, then into
            // EnableOSKCommand/bin/<configuration>/<framework>.
            string program = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../EnableOSKCommand/bin",
                Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/', '\\'))),
                Path.GetFileName(AppContext.BaseDirectory.TrimEnd('/', '\\')), "EnableOSKCommand.dll"));
            var psi = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(program);
            using var process = System.Diagnostics.Process.Start(psi);
            // The program must print nothing. Standard output is read to the end before waiting
            // for exit, so a full pipe cannot block the child.
            Assert.Equal("", process.StandardOutput.ReadToEnd());
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }

    /// <summary>
    /// The collection name matches the attribute on MetricsSpellTests, and parallelization is
    /// turned off for it.
    /// </summary>
    [CollectionDefinition("MetricsSpell", DisableParallelization = true)]
    public class MetricsSpellCollection
    {
    }
}
