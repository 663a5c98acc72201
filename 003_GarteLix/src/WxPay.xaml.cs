using ZXing;
using ZXing.QrCode;
using ZXing.Presentation;

namespace GarteLix
{
    /// <summary>
    /// 微信支付：显示支付地址的二维码和金额。
    /// </summary>
    public partial class WxPay : ExtWindow
    {
        public WxPay(string payUrl, decimal price)
        {
            InitializeComponent();
            // Always two decimals: 9.9 shows as ￥9.90.
            TbPrice.Text = "￥" + price.ToString("0.00");
            // 200 by 200 pixels; UTF-8 so any non-ASCII in the address still encodes.
            var writer = new ZXing.Presentation.BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 200, Height = 200, CharacterSet = "UTF-8" }
            };
            ImgQRCode.Source = writer.Write(payUrl);
        }
    }
}
