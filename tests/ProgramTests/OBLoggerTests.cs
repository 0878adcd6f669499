/*
 * Checks that the static OBLogger writes to its file and raises Logged only for severities at or
 * above LogSeverityLevel, and pins the layout of the logged line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MELTAZA.ELNOREN.Tools;
using Xunit;

namespace ProgramTests
{
    public class OBLoggerTests
    {
        [Fact]
        public void WriteOBLog_AppendsAndRaisesOnlyFromTheSeverityLevel()
        {
            // A fresh temp name means the file exists only if the logger creates it.
            string logPath = TextDatabase.TempPath(".log");
            List<LoggedEventArgs> logged = new List<LoggedEventArgs>();
            EventHandler<LoggedEventArgs> handler = (sender, e) => logged.Add(e);
            OBLogger.OBLogPath = logPath;
            OBLogger.LogSeverityLevel = 1;
            OBLogger.Logged += handler;
            try
            {
                // Severity 0 is below level 1, so nothing reaches either the file or the event.
                OBLogger.WriteOBLog("Heading", "ignored", 0);
                Assert.False(File.Exists(logPath));
                Assert.Empty(logged);

                OBLogger.WriteOBLog("Heading", "first", 1);
                OBLogger.WriteOBLog("Heading", "second", 2);

                // xunit runs the tests in an AppDomain of its own, which the logger names
                string message = "second - \t{AppDomain:" + AppDomain.CurrentDomain.FriendlyName + "}";
                Assert.Equal(2, logged.Count);
                LoggedEventArgs e = logged[1];
                Assert.Equal("Heading", e.Heading);
                Assert.Equal(message, e.Message);
                Assert.Equal(2, e.Severity);
                // FullMessage joins severity, user name, short date with long time, heading and
                // message, each separated by " -\t"; for severity 2 it starts "2 -\t".
                string expected = "2 -\t" + Environment.UserName + " -\t" + e.Timestamp.ToShortDateString() + " " +
                    e.Timestamp.ToLongTimeString() + " -\tHeading -\t" + message;
                Assert.Equal(expected, e.FullMessage);
                // The file gains one line per written call, in call order, each equal to that
                // call's FullMessage.
                Assert.Equal(new[] { logged[0].FullMessage, expected }, File.ReadAllLines(logPath));
            }
            finally
            {
                // The logger is static, so its handler and path are reset here for the tests that
                // follow.
                OBLogger.Logged -= handler;
                OBLogger.OBLogPath = null;
                File.Delete(logPath);
            }
        }
    }
}
