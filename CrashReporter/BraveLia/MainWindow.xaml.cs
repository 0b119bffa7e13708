using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Common.WinInterop.Helpers;

using Support;

namespace BraveLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private const string AppName = "WALTRWin";
        private const string SERVER_URL = "http://hook.reporter.example/of.php";

        public static readonly DependencyProperty EmailProperty =
           DependencyProperty.Register("Email", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register("Comment", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty CustomerNameProperty =
            DependencyProperty.Register("CustomerName", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));


        private List<string> _CustomErrorLocations = new List<string>();


        public MainWindow()
        {
            InitializeComponent();

            if (SystemInfo.OsVersion >= OsVersion.WindowsXp)
            {
                try
                {
                    Icon = BitmapFrame.Create(new Uri("icon2.ico", UriKind.RelativeOrAbsolute));
                }
                catch
                {
                }
            }
        }

        #region properties

        public string Email
        {
            get { return (string)GetValue(EmailProperty); }
            set { SetValue(EmailProperty, value); }
        }
        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }
        public string CustomerName
        {
            get { return (string)GetValue(CustomerNameProperty); }
            set { SetValue(CustomerNameProperty, value); }
        }


        public List<string> CustomErrorLocations
        {
            get
            {
                return _CustomErrorLocations;
            }
        }

        public string CrashText
        {
            get { return crashTextBox.Text; }
            set { crashTextBox.Text = value; }
        }
        public string LogsText
        {
            get { return logsTextBox.Text; }
            set { logsTextBox.Text = value; }
        }
        public string SysInfoText
        {
            get { return sysInfoTextBox.Text; }
            set { sysInfoTextBox.Text = value; }
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void CloseButton_CloseInvoked()
        {
            Close();
        }

        private void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            customerNameBox.GetBindingExpression(Common.UI.Controls.WatermarkTextBox.RealTextProperty).UpdateSource();
            emailBox.GetBindingExpression(Common.UI.Controls.WatermarkTextBox.RealTextProperty).UpdateSource();

            if (!Validation.GetHasError(customerNameBox) && !Validation.GetHasError(emailBox))
                HandleSendBtnClick();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        protected override void OnClosed(EventArgs e)
        {
            for (int i = 0; i < CustomErrorLocations.Count; i++)
            {
                try
                {
                    File.Delete(CustomErrorLocations[i]);
                }
                catch
                {
                }
            }

            Utilities.CleanLog(PathBuilder.GetPath(AppName));

            base.OnClosed(e);
        }

        private void HandleSendBtnClick()
        {
            sendButton.IsEnabled = false;
            cancelButton.IsEnabled = false;

            sendButton.Content = @"Wait...";

            Common.Core.Helpers.InternetHelper ih = new Common.Core.Helpers.InternetHelper();
            ih.RequestCompleted += OnReportSend;

            string strTemplate = @"param1={0}&param2={1}&type=osVersion&subject={3}&serial={2}&name={4}&version={5}&comment={6}&additional={7}&additional1={8}&additional2={9}&additional3={10}";

            string[] stringData = new[] { HttpUtility.UrlEncode(AppName),
                                          HttpUtility.UrlEncode(AppName),
                                          HttpUtility.UrlEncode(SystemInfoData.Current.OsVersion),
                                          HttpUtility.UrlEncode(Email),
                                          HttpUtility.UrlEncode("WindowsVCrach"),
                                          HttpUtility.UrlEncode("1.0"),
                                          HttpUtility.UrlEncode(GetCombinedComment()),
                                          HttpUtility.UrlEncode(string.Empty),
                                          HttpUtility.UrlEncode("WindowsVCrach"),
                                          HttpUtility.UrlEncode(string.Empty),
                                          HttpUtility.UrlEncode(string.Empty)};

            string strPost = string.Format(strTemplate, stringData);

            //UTF - 8

            ih.SendPOSTRequestWithResponseAsync(SERVER_URL, Encoding.UTF8.GetBytes(strPost), true);
        }

        private string GetCombinedComment()
        {
            string combinedComment = "==Comment Start==\r\n";
            combinedComment += CustomerName;
            combinedComment += "\r\nEmail:\r\n";
            combinedComment += Email + "\r\n";
            combinedComment += Comment;
            combinedComment += "\r\n==Comment End==\r\n";
            combinedComment += crashTextBox.Text;
            combinedComment += "\r\n\r\n==Logs Start==\r\n";
            combinedComment += logsTextBox.Text;
            combinedComment += "\r\n\r\n==System Info Start==\r\n";
            combinedComment += sysInfoTextBox.Text;

            return combinedComment;
        }
        private void OnReportSend(object sender, Common.Core.Helpers.RequestCompletedEventArgs e)
        {
            if (e.Successful)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Common.Core.Action)OnReportSendSuccessfull);
            }
            else
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Common.Core.Action)Close);
            }
        }

        private void OnReportSendSuccessfull()
        {
            sendButton.IsEnabled = true;
            sendButton.Content = @"Sent";
        }
    }
}
