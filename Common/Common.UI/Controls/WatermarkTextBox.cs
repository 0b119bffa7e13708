using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.UI.Controls
{
    /// <summary>
    /// A text box that shows <see cref="Watermark"/> while it is empty and unfocused. <see cref="Text"/> then holds
    /// the watermark; <see cref="RealText"/> always holds what the user typed.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        #region Fields
        private bool _showsWatermark;
        private Brush _realTextForeground;
        #endregion

        public static readonly DependencyProperty RealTextProperty = DependencyProperty.Register(
            "RealText", typeof(string), typeof(WatermarkTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRealTextPropertyChanged));

        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(string.Empty, (d, e) => ((WatermarkTextBox)d).UpdateWatermark()));

        public event EventHandler<StringEventArgs> RealTextChached;

        public WatermarkTextBox()
        {
            Loaded += (s, e) => UpdateWatermark();
        }

        public string RealText
        {
            get { return (string)GetValue(RealTextProperty); }
            set { SetValue(RealTextProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        /// <summary>The colour of the user's text (the watermark is grey).</summary>
        public Brush RealTextForeground
        {
            get { return _realTextForeground ?? Foreground; }
            set
            {
                _realTextForeground = value;
                if (!_showsWatermark)
                    Foreground = value;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!_showsWatermark && RealText != Text)
                RealText = Text;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (_showsWatermark)
                ShowRealText();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            UpdateWatermark();
        }

        private static void OnRealTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (WatermarkTextBox)d;
            string text = (string)e.NewValue ?? string.Empty;
            if (!box._showsWatermark && box.Text != text)
                box.Text = text;
            else if (box._showsWatermark && text.Length > 0)
                box.ShowRealText();
            box.RealTextChached?.Invoke(box, new StringEventArgs(text));
        }

        private void UpdateWatermark()
        {
            if (string.IsNullOrEmpty(RealText) && !IsKeyboardFocused && !string.IsNullOrEmpty(Watermark))
            {
                _realTextForeground = RealTextForeground;
                _showsWatermark = true;
                Foreground = Brushes.Gray;
                Text = Watermark;
            }
        }

        private void ShowRealText()
        {
            _showsWatermark = false;
            Foreground = RealTextForeground;
            Text = RealText;
        }
    }

    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
