using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Core.WCFHelpers;
using Common.WinInterop.SingleInstance;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The main program's start: first start runs, a later one hands its arguments over.
    /// </summary>
    public class SingleInstanceTests
    {
        private static readonly string LockName = "i8-start-" + Guid.NewGuid().ToString("N");

        public SingleInstanceTests()
        {
            // A channel of its own for each test, so that no listener of an earlier test answers.
            SingleInstanceUri.UserNameHash = Guid.NewGuid().ToString("N");
        }

        /// <summary>MainProgram's single-instance settings, with both starts in this test process.</summary>
        private sealed class Program : SingleInstanceProgramBase
        {
            public readonly TaskCompletionSource<bool> Started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly TaskCompletionSource<string[]> Arrived = new TaskCompletionSource<string[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly ManualResetEventSlim Quit = new ManualResetEventSlim();
            public bool RanSecond;

            public Program()
            {
                ImplementationUsed = SingleInstanceImplementation.WCFUseExistingProcessIfFound;
                OtherProcessesExecutionLockingSemaphoreName = LockName;
            }

            public override string ForceFirstInstanceCommandLineArgument
            {
                get { return "/restart"; }
            }

            public override int RunFirstInstance(List<string> argsList)
            {
                Started.SetResult(true);
                Quit.Wait(TimeSpan.FromSeconds(30));
                return 0;
            }

            public override void OnExternalArgumentsArrived(string[] args)
            {
                Arrived.TrySetResult(args);
            }

            public override int RunSecondInstance(List<string> argsList)
            {
                RanSecond = true;
                return base.RunSecondInstance(argsList);
            }

            public override WCFUriBase GetSingleInstanceWcfUri(int processId)
            {
                return SingleInstanceUri.Create(processId.ToString());
            }

            protected override IEnumerable<int> FindRunningInstanceIds()
            {
                return new[] { Environment.ProcessId };
            }
        }

        private static async Task<(Program, Task<int>)> StartFirst()
        {
            var first = new Program();
            var run = Task.Factory.StartNew(() => first.Run(new string[0]), TaskCreationOptions.LongRunning);
            await first.Started.Task.WaitAsync(TimeSpan.FromSeconds(10));
            return (first, run);
        }

        [Fact]
        public async Task SecondStartHandsItsArgumentsToTheFirstAndEnds()
        {
            var (first, firstRun) = await StartFirst();
            var second = new Program();

            int exitCode = second.Run(new[] { "link://open?Activation=AAAAA-BBBBB-CCCCC-DDDDD", "x" });

            Assert.Equal(0, exitCode);
            Assert.True(second.RanSecond);
            Assert.False(second.Started.Task.IsCompleted);
            string[] arrived = await first.Arrived.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { "link://open?Activation=AAAAA-BBBBB-CCCCC-DDDDD", "x" }, arrived);
            first.Quit.Set();
            Assert.Equal(0, await firstRun);
        }

        [Fact]
        public async Task RestartRunsAsFirstWhileAnotherRuns()
        {
            var (first, firstRun) = await StartFirst();
            var restarted = new Program();
            restarted.Quit.Set();

            int exitCode = restarted.Run(new[] { "/RESTART" });

            Assert.Equal(0, exitCode);
            Assert.True(restarted.Started.Task.IsCompleted);
            Assert.False(restarted.RanSecond);
            Assert.False(first.Arrived.Task.IsCompleted);
            first.Quit.Set();
            await firstRun;
        }
    }
}
