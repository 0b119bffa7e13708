using System;
using System.Windows;

namespace Common.UI.Controls
{
    /// <summary>
    /// The programs' window: a Window that knows whether it has been closed.
    /// </summary>
    public class AdvancedWindow : Window
    {
        private volatile bool _isClosed;

        /// <summary>True once the window has closed; safe to read from any thread.</summary>
        public bool IsClosed
        {
            get { return _isClosed; }
        }

        protected override void OnClosed(EventArgs e)
        {
            _isClosed = true;
            base.OnClosed(e);
        }
    }
}
