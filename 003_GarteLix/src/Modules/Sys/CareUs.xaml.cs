/*
 * A window that shows a QR code for the current user's phone number and closes itself once the
 * server no longer reports that number as bound. At construction it reads two base URLs from
 * AppConfig and the phone from GlobalContext, and ShowImg runs only when a phone was found.
 * ShowImg fetches the binding status and, if it is "true", loads the QR image and starts a
 * two-second timer. TimeCycle then polls the same status. When it turns "false", the window
 * closes, the timer stops and the value is passed to VariableTransport under "IsBindingUser".
 * Every network or parse failure is swallowed, leaving the window as it is.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Text;
using System.IO;
using System.Windows.Media.Imaging;
using OfficeInteropeLibrary;

namespace GarteLix.Modules.Sys
{
    /// <summary>
    /// CareUs.xaml 
    /// </summary>
    public partial class CareUs : ExtWindow
    {
        private DispatcherTimer timer;
        private string phone;
        private string getImgUrl;
        private string isBindingUser;

        public CareUs()
        {
            // Both settings are base URLs. The phone number is appended directly to each one to
            // form the request.
            getImgUrl = AppConfig.RQCodeUrl;
            isBindingUser = AppConfig.IsBindingUser;
            InitializeComponent();
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(TimeCycle);
            timer.Interval = new TimeSpan(0, 0, 2);//创建定时器
            try
            {
                // If the user info or its phone cannot be read, the exception is dropped and phone
                // stays null. The window then shows no image and never starts the timer.
                phone = GlobalContext.Instance.UserInfo.CellphoneNumber;
            }
            catch
            {
            }
            if (!string.IsNullOrEmpty(phone))
            {
                ShowImg();//显示二维码
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            timer.Stop();
        }

        private void ShowImg()
        {
            try
            {
                //根据服务器返回的数据，判断是否显示微信二维码
                string content1 = GetWebResponse(isBindingUser + phone);
                JObject rss1 = JObject.Parse(content1);
                if (((object)rss1["IsBindingUser"]).ToString() == "true")
                {
                    //显示二维码                   
                    string content = GetWebResponse(getImgUrl + phone);
                    JObject rss = JObject.Parse(content);
                    image.Source = new BitmapImage(new Uri(((object)rss["Url"]).ToString(), UriKind.Absolute));
                    timer.Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The timer starts only after a successful "true" response in ShowImg, so polling happens
        /// only while a QR code is on screen.
        /// </summary>
        public void TimeCycle(object sender, EventArgs e)
        {
            try
            {
                string content = GetWebResponse(isBindingUser + phone);
                JObject rss = JObject.Parse(content);
                if (((object)rss["IsBindingUser"]).ToString() == "false")
                {
                    Close();
                    timer.Stop();
                    VariableTransport.SetValue("IsBindingUser", ((object)rss["IsBindingUser"]).ToString());
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Issues a blocking GET with 2000 ms connect and read timeouts and returns the whole body
        /// decoded as UTF-8. A timeout or an HTTP error status throws to the caller, which in this
        /// class is always inside a try block.
        /// </summary>
        public string GetWebResponse(string url)
        {
            string content = string.Empty;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = 2000;
            request.ReadWriteTimeout = 2000;
            WebResponse response = request.GetResponse();
            using (StreamReader st = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8")))
            {
                content = st.ReadToEnd();
            }
            return content;
        }
    }
}
