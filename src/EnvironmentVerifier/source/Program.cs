/*
 * Reads an execution context name from the command line, creates every check in this assembly
 * whose condition shares a flag with that context, and runs them one after another. For each it
 * prints the title, result, message, details, resolution text and offered fixer. With /fix, each
 * fixer offered by a failed check is also run and its outcome printed. The exit code is 0 when all
 * checks passed, 1 when any failed and 2 for a bad command line.
 */
using System;
using System.Collections.Generic;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification
{
    /// <summary>
    /// The start: runs every check of an execution context, prints its result and, with
    /// /fix, runs the fixer that each failed check offers.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// EnvironmentVerifier.exe &lt;ExecutionContext&gt; [/fix]
        /// </summary>
        /// <returns>0 when every check passed, 1 when a check failed, 2 for a bad command line.</returns>
        internal static int Main(string[] args)
        {
            // Enum.IsDefined matches a single member name exactly and is case-sensitive, so a
            // combined value such as "Install, Upgrade" is rejected: each run has one context.
            if (args.Length == 0 || !Enum.IsDefined(typeof(ExecutionContext), args[0]))
            {
                Console.WriteLine("Usage: EnvironmentVerifier.exe <ExecutionContext> [/fix]");
                Console.WriteLine("ExecutionContext: " + string.Join(", ", Enum.GetNames(typeof(ExecutionContext))));
                return 2;
            }

            ExecutionContext context = (ExecutionContext)Enum.Parse(typeof(ExecutionContext), args[0]);
            // Only the second argument is examined, ignoring case; any further arguments are
            // ignored.
            bool fix = args.Length > 1 && string.Equals(args[1], "/fix", StringComparison.OrdinalIgnoreCase);
            bool passed = true;

            foreach (SystemCheck check in FindChecks(context))
            {
                ISystemCheckResult result = check.Execute();
                Console.WriteLine("{0}: {1} - {2}", result.Check.Title, result.ResultCode, result.Message);
                foreach (string item in check.Details)
                {
                    Console.WriteLine("    " + item);
                }

                if (result.ResultCode == SystemCheckResultCode.Pass)
                {
                    continue;
                }

                // The exit code stays 1 once any check fails, even when its fixer later succeeds.
                passed = false;
                SystemCheckFailureInfo failureInfo = result.FailureInfo;
                if (failureInfo != null && failureInfo.Resolution != null)
                {
                    Console.WriteLine("  Resolution: " + failureInfo.Resolution);
                }

                if (failureInfo != null && failureInfo.ProblemFixerInfo != null)
                {
                    ProblemFixerInfo fixerInfo = failureInfo.ProblemFixerInfo;
                    Console.WriteLine("  Fixer: {0} ({1}, {2})", fixerInfo.FixerType.Name, fixerInfo.ElevationRequirement, fixerInfo.AutoFixBehavior);
                    if (fix)
                    {
                        IProblemFixerResult fixResult = fixerInfo.Execute();
                        Console.WriteLine("  Fix: {0} {1}", fixResult.Status, fixResult.Message);
                    }
                }
            }

            return passed ? 0 : 1;
        }

        /// <summary>
        /// Creates every check of the program whose ExecutionContextCondition includes the context.
        /// </summary>
        internal static List<SystemCheck> FindChecks(ExecutionContext context)
        {
            List<SystemCheck> checks = new List<SystemCheck>();
            foreach (Type type in typeof(Program).Assembly.GetTypes())
            {
                ExecutionContextConditionAttribute condition = (ExecutionContextConditionAttribute)Attribute.GetCustomAttribute(
                    type, typeof(ExecutionContextConditionAttribute));
                // A context matches when it shares a flag with the attribute's value; for example,
                // a check marked Install | Upgrade (0x3) is found for Upgrade (0x2) because 0x3 &
                // 0x2 = 0x2.
                if (condition != null && (condition.Context & context) != 0)
                {
                    // The true argument lets a non-public parameterless constructor be used. Any
                    // type carrying the attribute must derive from SystemCheck, or this cast
                    // throws.
                    checks.Add((SystemCheck)Activator.CreateInstance(type, true));
                }
            }

            return checks;
        }
    }
}
