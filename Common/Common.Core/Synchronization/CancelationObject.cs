using System.Threading;

namespace Common.Core.Synchronization
{
    /// <summary>
    /// Cooperative cancelation of a piece of work, plus a latch the work sets when it has finished.
    /// </summary>
    public sealed class CancelationObject
    {
        #region Fields
        private readonly CancelationObject _parent;
        private volatile bool _cancelationRequested;
        private readonly ManualResetEventSlim _finished = new ManualResetEventSlim(false);
        #endregion

        public CancelationObject()
        {
        }

        private CancelationObject(CancelationObject parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// True once this object, or the one it was nested in, was asked to cancel.
        /// </summary>
        public bool IsCancelationRequested
        {
            get { return _cancelationRequested || (_parent != null && _parent.IsCancelationRequested); }
        }

        public void RequestCancelation()
        {
            _cancelationRequested = true;
        }

        public void SetFinished()
        {
            _finished.Set();
        }

        public void WaitForFinished()
        {
            _finished.Wait();
        }

        /// <summary>
        /// A new object for a part of the work: it is canceled when this one is, and finishes on its own.
        /// </summary>
        public CancelationObject CreateNested()
        {
            return new CancelationObject(this);
        }
    }
}
