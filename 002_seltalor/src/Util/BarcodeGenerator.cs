/*
 * Renders text as a barcode image with ZXing and saves it as a PNG file. It returns whether the
 * save succeeded, and shows errors in a WPF message box instead of throwing them.
 */
using System;
using System.Windows;
using System.Drawing.Imaging;
using ZXing;
using ZXing.QrCode;


namespace seltalor.Util
{
    public class BarcodeGenerator
    {


        public static bool GenerateBarcode(string text, BarcodeFormat format, int width, int height, string filePath)
        {

            bool bRet = false;
            try
            {
                // QrCodeEncodingOptions is used whatever format is passed. With the 3-pixel
                // offset, a 100x40 cell requests a 97x37 image.
                var writer = new BarcodeWriter
                {
                    Format = format,
                    Options = new QrCodeEncodingOptions
                    {
                        //Width和Height 有 3像素的偏移，而且宽度和高度也匹配不上，必须给定参数 3，才能达到截取单元格相同大小时，条码也填满整个条码图片，否则会有白边
                        Width = width - 3,
                        Height = height - 3,
                        Margin = 1,
                        PureBarcode = true,
                        ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.H
                    }
                };

                using (var bitmap = writer.Write(text))
                {
                    bitmap.Save(filePath, ImageFormat.Png);
                    // This is set only after Save returns, so a failed encode or write leaves the
                    // result false.
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return bRet;
        }
    }
}
