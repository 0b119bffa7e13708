using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Core.WCFHelpers;
using Common.WinInterop.ManagedProgram;

namespace Common.WinInterop.SingleInstance
{
    public enum SingleInstanceImplementation
    {
        /// <summary>A start hands its arguments to a running instance of the program if one answers, and ends.</summary>
        WCFUseExistingProcessIfFound
    }

    /// <summary>
    /// A program that runs once per user: the first start runs it (<see cref="RunFirstInstance"/>) and listens on a
    /// local channel at <see cref="GetSingleInstanceWcfUri"/> of its process id; a later start hands its arguments
    /// over that channel to the first (<see cref="OnExternalArgumentsArrived"/>) and ends
    /// (<see cref="RunSecondInstance"/>). The channel is a named pipe open to the current user only. The start
    /// check runs under a named lock so that two starts at once do not both become first.
    /// </summary>
    public abstract class SingleInstanceProgramBase : ProgramBase
    {
        #region Fields
        private const int ConnectTimeoutMilliseconds = 1000;
        private CancellationTokenSource _listening;
        private Exception _reportedException;
        #endregion

        public SingleInstanceImplementation ImplementationUsed { get; set; }

        public virtual string ProgramId { get; set; }

        /// <summary>The name of the lock held while a start decides whether it is the first.</summary>
        public virtual string OtherProcessesExecutionLockingSemaphoreName { get; set; }

        /// <summary>An argument that makes a start run as the first even if another instance runs (null: none).</summary>
        public virtual string ForceFirstInstanceCommandLineArgument
        {
            get { return null; }
        }

        public abstract int RunFirstInstance(List<string> argsList);

        /// <summary>Called on a pool thread of the first instance with the arguments of a later start.</summary>
        public abstract void OnExternalArgumentsArrived(string[] args);

        public virtual int RunSecondInstance(List<string> argsList)
        {
            return GetStandardSuccessExitCode();
        }

        public abstract WCFUriBase GetSingleInstanceWcfUri(int processId);

        /// <summary>Called with an exception that nothing caught; true lets it go on to the runtime.</summary>
        public virtual bool OnUnhandledException(Exception ex)
        {
            return true;
        }

        public int GetStandardSuccessExitCode()
        {
            return 0;
        }

        public int Run(string[] args)
        {
            args = args ?? new string[0];
            var argsList = new List<string>(args);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => ReportException(e.ExceptionObject as Exception);
            var force = ForceFirstInstanceCommandLineArgument;
            bool forceFirst = force != null && argsList.Any(a => string.Equals(a, force, StringComparison.OrdinalIgnoreCase));

            using (var startLock = new Mutex(false, OtherProcessesExecutionLockingSemaphoreName ?? ProgramId))
            {
                try
                {
                    startLock.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // A start that died holding the lock; the lock is ours now.
                }
                try
                {
                    if (!forceFirst && TryHandToRunningInstance(args))
                        return RunSecondInstance(argsList);
                    StartListening();
                }
                finally
                {
                    startLock.ReleaseMutex();
                }
            }

            try
            {
                return RunFirstInstance(argsList);
            }
            catch (Exception ex)
            {
                if (ReportException(ex))
                    throw;
                return -1;
            }
            finally
            {
                _listening.Cancel();
            }
        }

        /// <summary>The ids of other running processes of this program, which may be a first instance.</summary>
        protected virtual IEnumerable<int> FindRunningInstanceIds()
        {
            int ownId = Environment.ProcessId;
            return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Select(p => p.Id).Where(id => id != ownId).ToList();
        }

        private bool ReportException(Exception ex)
        {
            if (ex == null || ReferenceEquals(ex, _reportedException))
                return true;
            _reportedException = ex;
            return OnUnhandledException(ex);
        }

        private bool TryHandToRunningInstance(string[] args)
        {
            foreach (int processId in FindRunningInstanceIds())
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(".", GetSingleInstanceWcfUri(processId).PipeName, PipeDirection.InOut, PipeOptions.CurrentUserOnly))
                    {
                        pipe.Connect(ConnectTimeoutMilliseconds);
                        var writer = new BinaryWriter(pipe);
                        writer.Write(args.Length);
                        foreach (var arg in args)
                            writer.Write(arg);
                        writer.Flush();
                        if (pipe.ReadByte() == 1)
                            return true;
                    }
                }
                catch (TimeoutException) { }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return false;
        }

        private void StartListening()
        {
            _listening = new CancellationTokenSource();
            var pipeName = GetSingleInstanceWcfUri(Environment.ProcessId).PipeName;
            var token = _listening.Token;
            Task.Run(() => ListenAsync(pipeName, token));
        }

        private async Task ListenAsync(string pipeName, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte,
                               PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly))
                    {
                        await pipe.WaitForConnectionAsync(token);
                        var reader = new BinaryReader(pipe);
                        var args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                            args[i] = reader.ReadString();
                        pipe.WriteByte(1);
                        pipe.Flush();
                        // Handled apart so that a handler that waits (a dialog) does not keep later starts waiting.
                        ThreadPool.QueueUserWorkItem(_ => OnExternalArgumentsArrived(args));
                    }
                }
                catch (OperationCanceledException) { }
                catch (IOException)
                {
                    // The name is taken or a client left early: try again shortly.
                    Thread.Sleep(200);
                }
            }
        }
    }
}
