/*
 * Runs the hardware diagnostics sub agent both as separate processes and as an in-process object.
 * The process test starts two copies, expects only the first to reach its wait, then sends the
 * first an event name on standard input and expects a zero exit code. The in-process tests run
 * StartAgent on a task and wait until the agent reports started. They then close it and expect
 * StartAgent to return with the agent no longer started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Torritix.SupportAssist.Client.Agent.HardwareDiags;
using Xunit;

namespace Torritix.SupportAssist.Client.Agent.HardwareDiags.Tests
{
    [SupportedOSPlatform("windows")]
    public class HardwareDiagnosticsSubAgentTests
    {
        /// <summary>
        /// Bounds every wait, so a hung agent fails the test instead of blocking it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private static Process StartProgram()
        {
            var startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "HardwareDiagnosticsSubAgent.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Returns the first line containing text, or null if output ends first; the task lets the
        /// timeout end a wait on a blocked ReadLine.
        /// </summary>
        private static string ReadUntil(Process process, string text)
        {
            var read = Task.Run(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains(text))
                {
                }
                return line;
            });
            Assert.True(read.Wait(Timeout), $"no line with '{text}'");
            return read.Result;
        }

        [Fact]
        public void Program_RunsOneInstanceUntilTheFrameworkDisposesIt()
        {
            using var first = StartProgram();
            Assert.NotNull(ReadUntil(first, "waiting for signal to exit"));

            using var second = StartProgram();
            Assert.True(second.WaitForExit(Timeout));
            Assert.DoesNotContain("waiting for signal to exit", second.StandardOutput.ReadToEnd());

            first.StandardInput.WriteLine("DisposeHardwareAgent");
            first.StandardInput.Flush();
            Assert.NotNull(ReadUntil(first, "signal status:True"));
            Assert.True(first.WaitForExit(Timeout));
            Assert.Equal(0, first.ExitCode);
        }

        private static void AssertCloseEndsStartAgent(Action<IHardwareDiagnosticsSubAgent> close)
        {
            IHardwareDiagnosticsSubAgent agent = new HardwareDiagnosticsSubAgent();
            var run = Task.Run(agent.StartAgent);
            // Waits for the started flag first, because closing before startup would not test that
            // close ends a running StartAgent.
            Assert.True(SpinWait.SpinUntil(() => agent.IsAgentStarted, Timeout));

            close(agent);

            Assert.True(run.Wait(Timeout));
            Assert.False(agent.IsAgentStarted);
        }

        [Fact]
        public void SignalAgentToCloseAsync_EndsRunningStartAgent()
        {
            AssertCloseEndsStartAgent(agent => agent.SignalAgentToCloseAsync());
        }

        [Fact]
        public void DisposeAgent_EndsRunningStartAgent()
        {
            AssertCloseEndsStartAgent(agent => agent.DisposeAgent());
        }
    }
}
