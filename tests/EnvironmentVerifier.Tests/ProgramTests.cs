/*
 * Tests how the program picks checks for each execution context, handles a bad command line and
 * turns a thrown exception into a failed result. It also tests how a fixer info object hands its
 * named arguments to a fixer it builds from a type.
 */
using System;
using System.Collections.Generic;
using Sage.Environment.Verification.Internal;
using Sage.Environment.Verification.ObjectModel;
using Xunit;

namespace Sage.Environment.Verification.Tests
{
    public class ProgramTests
    {
        public ProgramTests()
        {
            TestEnvironment.Reset();
        }

        [Fact]
        public void FindChecks_TakesEveryCheckWhoseConditionIncludesTheContext()
        {
            // Names sorts ordinally, so these lists don't depend on the order in which FindChecks
            // finds the checks.
            Assert.Equal(new[] { "EventLogSourceCheck", "PervasiveSettingsCheck" }, Names(ExecutionContext.Admin));
            Assert.Equal(new[] { "DesktopUpgradeCheck", "MsxmlCheck", "OdbcCheck", "SolvinorRegistryCheck" }, Names(ExecutionContext.Desktop));
            Assert.Equal(new[] { "PervasiveVersionCheck" }, Names(ExecutionContext.Remote));
        }

        [Fact]
        public void Main_WithoutAContextName_PrintsTheUsage()
        {
            // No argument, an unknown name and a bare number are each refused with exit code 2 and
            // the usage text, which lists the context names.
            foreach (string[] args in new[] { new string[0], new[] { "Bogus" }, new[] { "4" } })
            {
                string output;
                Assert.Equal(2, TestEnvironment.RunProgram(out output, args));
                Assert.Contains("Usage: EnvironmentVerifier.exe <ExecutionContext> [/fix]", output);
                Assert.Contains("MomentumInstallationConfigurationWizard, Local, Remote", output);
            }
        }

        [Fact]
        public void Execute_CheckThatThrows_GivesItsUnhandledExceptionResult()
        {
            // Mono has no COM activation: Type.GetTypeFromProgID throws.
            MsxmlCheck check = new MsxmlCheck();

            // The exception thrown inside the check is caught by Execute; the check then fails
            // with its own message and puts the exception text in its details.
            ISystemCheckResult result = check.Execute();

            Assert.Equal(SystemCheckResultCode.Fail, result.ResultCode);
            Assert.Equal(Strings.MsxmlCheckFailed, result.Message);
            Assert.Contains("Unmanaged activation is not supported", check.Details);
        }

        [Fact]
        public void ProblemFixerInfo_Execute_HandsTheCheckArgumentsToTheFixer()
        {
            // The argument added under "Setting" reaches the fixer, which echoes it back as its
            // message.
            ProblemFixerInfo info = new ProblemFixerInfo(typeof(EchoFixer));
            info.AddArgument("Setting", "On");
            IProblemFixerResult result = info.Execute();
            Assert.Equal(ProblemFixerStatus.Succeeded, result.Status);
            Assert.Equal("On", result.Message);

            // With no argument, GetStringArgument makes the fix fail, and the message starts with
            // the text the fixer gave for that case.
            IProblemFixerResult missing = new ProblemFixerInfo(typeof(EchoFixer)).Execute();
            Assert.Equal(ProblemFixerStatus.Failed, missing.Status);
            Assert.StartsWith("No setting was handed on.", missing.Message);
        }

        private static string[] Names(ExecutionContext context)
        {
            List<string> names = Program.FindChecks(context).ConvertAll(check => check.GetType().Name);
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }

        /// <summary>
        /// Returns the "Setting" argument as its message, so a test can see what reached the fixer.
        /// </summary>
        private sealed class EchoFixer : ProblemFixer
        {
            protected override IProblemFixerResult DoExecute()
            {
                return new ProblemFixerResult(ProblemFixerStatus.Succeeded, GetStringArgument("Setting", "No setting was handed on."));
            }
        }
    }
}
