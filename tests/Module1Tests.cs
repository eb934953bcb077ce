/*
 * Tests the command-line program end to end by launching its built assembly through the dotnet
 * host and checking exit code, standard output and standard error together. Run gathers both
 * streams after the process finishes and normalizes output line endings, so expected text can use
 * "\n". SampleFile writes the fixed byte table to a new temporary file on each call, so tests
 * never share an input file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace StringsFinder2.Tests
{
    public class Module1Tests
    {
        // Plain runs "ab" (too short for all), "Hello world", wide "Wide", then "Grab" at end of file.
        private static readonly byte[] sample = { 97, 98, 1, 72, 101, 108, 108, 111, 32, 119, 111, 114, 108, 100, 2,
            87, 0, 105, 0, 100, 0, 101, 0, 3, 71, 114, 97, 98 };

        /// <summary>
        /// Runs the built program as a process and returns its exit code, standard output and standard error.
        /// </summary>
        private static (int, string, string) Run(params string[] args)
        {
            // Both streams are redirected so the test can read what the program prints instead of
            // it going to the test runner's console.
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "StringsFinder2.dll"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }

            using Process process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            // Waiting for exit comes before reading ExitCode, which would throw if the process
            // were still running.
            process.WaitForExit();
            // Only standard output is normalized; error text is checked with Equal against an
            // empty string, Contains or StartsWith.
            return (process.ExitCode, output.Replace("\r\n", "\n"), error);
        }

        private static string SampleFile()
        {
            // A GUID in "N" format has no dashes, giving a distinct file name per call.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, sample);
            return path;
        }

        [Fact]
        public void HelpPrintsUsage()
        {
            (int code, string output, string error) = Run("/?");
            Assert.Equal(0, code);
            Assert.Contains("StringsFinder2 filename all", output);
            Assert.Equal("", error);
        }

        [Fact]
        public void AllPrintsPlainAndWideRunsOfFourOrMore()
        {
            // Comparing the whole tuple makes a wrong exit code, output or error text fail the
            // same assertion.
            Assert.Equal((0, "Hello world\nWide\nGrab\n", ""), Run(SampleFile(), "all"));
        }

        [Fact]
        public void SearchPrintsRunsHoldingTextInAnyCase()
        {
            string path = SampleFile();
            // Unlike "all", a search also lists the short run "ab", since it holds the text.
            Assert.Equal((0, "ab\nGrab\n", ""), Run(path, "AB"));
            (int code, string output, string error) = Run(path, "zzz");
            Assert.Equal((1, ""), (code, output));
            Assert.Contains("Error: No results.", error);
        }

        /// <summary>
        /// The first value is the expected message fragment and the rest bind to args, so the first
        /// case runs the program with no arguments at all.
        /// </summary>
        [Theory]
        [InlineData("Expected filename")]
        [InlineData("Expected filename", "file.bin")]
        [InlineData("missing-file.bin", "missing-file.bin", "all")]
        public void UsageErrorsExitWithOne(string message, params string[] args)
        {
            (int code, string output, string error) = Run(args);
            // A failing run must print nothing to standard output.
            Assert.Equal((1, ""), (code, output));
            Assert.StartsWith("Error: ", error);
            Assert.Contains(message, error);
        }
    }
}
