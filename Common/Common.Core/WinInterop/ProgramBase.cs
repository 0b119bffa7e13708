using System;
using Common.Core.Logging;

namespace Common.WinInterop.ManagedProgram
{
    /// <summary>
    /// The running program. The program class derives from it; the one created last is <see cref="Current"/>.
    /// Its log is the common <see cref="Logger"/>.
    /// </summary>
    public abstract class ProgramBase
    {
        protected ProgramBase()
        {
            Current = this;
        }

        public static ProgramBase Current { get; private set; }

        /// <summary>The log as a method, for the parts that take a logger.</summary>
        public Action<string, LogMessageLevel> CurrentLogger
        {
            get { return Logger.Log; }
        }

        public void Log(string message, LogMessageLevel level = LogMessageLevel.Info)
        {
            Logger.Log(message, level);
        }
    }
}
