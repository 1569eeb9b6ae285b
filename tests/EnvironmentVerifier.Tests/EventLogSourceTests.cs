/*
 * Tests the event log source check through a full admin run with the fix switch, then a round trip
 * of the source list through an XML file. The first test depends on order. It registers a source
 * under the wrong log before the run, and the check is run again after the fix to show the fix
 * lasted.
 */
using System;
using System.Diagnostics;
using System.IO;
using Sage.Environment.Verification.Internal;
using Sage.Environment.Verification.ObjectModel;
using Xunit;

namespace Sage.Environment.Verification.Tests
{
    public class EventLogSourceTests
    {
        public EventLogSourceTests()
        {
            TestEnvironment.Reset();
        }

        [Fact]
        public void AdminRun_FailsThenFixesSoTheNextRunPasses()
        {
            // Puts the source in the Application log so the check finds it attached to the wrong
            // log.
            EventLog.CreateEventSource("Sage.Diagnostics", "Application");

            string output;
            // Exit code 1 with "Fix: Succeeded" in the output shows that the run reports the
            // failed check even though its fixer ran and succeeded in the same run.
            Assert.Equal(1, TestEnvironment.RunProgram(out output, "Admin", "/fix"));
            Assert.Contains("The overflow policy of the \"Application\" Event Log is not set.", output);
            Assert.Contains("Event Log Source \"Sage.Diagnostics\" is not part of \"Sage\" Event Log.", output);
            Assert.Contains("Event Log Source \"Sage.Environment.Verification\" does not exist.", output);
            Assert.Contains("  Fixer: EventLogSourceFixer (ElevationRequired, Activated)", output);
            Assert.Contains("  Fix: Succeeded", output);

            Assert.Equal(SystemCheckResultCode.Pass, new EventLogSourceCheck().Execute().ResultCode);
            // "." is the local machine; the source now belongs to the "Sage" log.
            Assert.Equal("Sage", EventLog.LogNameFromSourceName("Sage.Diagnostics", "."));
        }

        [Fact]
        public void EventLogSources_RoundTripThroughAFile()
        {
            EventLogSources sources = new EventLogSources();
            foreach (string name in new[] { "Sage.First", "Sage.Second" })
            {
                EventLogSource source = new EventLogSource();
                source.Name = name;
                sources.EventLogSourceList.Add(source);
            }

            // The file goes under Root, which is unique for each test process.
            string file = Path.Combine(TestEnvironment.Root, "EventLogSources.xml");
            sources.Serialize(file);
            EventLogSources read = EventLogSources.DeSerialize(file);

            // The count and the positions show that both entries come back in the order they were
            // added; the list's items must be cast to EventLogSource.
            Assert.Equal(2, read.EventLogSourceList.Count);
            Assert.Equal("Sage.First", ((EventLogSource)read.EventLogSourceList[0]).Name);
            Assert.Equal("Sage.Second", ((EventLogSource)read.EventLogSourceList[1]).Name);
        }
    }
}
