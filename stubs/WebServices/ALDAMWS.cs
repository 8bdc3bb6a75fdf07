// Stand-in for the application server's DAM web service (ALDAMWS.asmx proxy): dynamic rendering is an
// image resize done here with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Welbeza.AppServer;

namespace Welbeza.WebServices.ALDAMWS
{
    public class ALServiceHeader
    {
        public ulong SessionID;
        public ulong UserID;
        public string Language;
        public string TenantName;
    }

    public class ALDAMWS : ALWebServiceClient
    {
        public ALServiceHeader ALServiceHeaderValue;

        /// <summary>
        /// Renders FilePath to TargetWidth x TargetHeight (keeping the aspect ratio inside that box;
        /// UseLongest fits the longest side to the larger target) at TargetDPI in TargetFormat
        /// (JPG, PNG, GIF, BMP, TIF) beside the source as name_WxH.ext. Null or error XML.
        /// </summary>
        public string DynmaicRendering(string FilePath, int TargetHeight, int TargetWidth, int TargetDPI, string TargetFormat, bool UseLongest, string ActionListXML, ref string RenderedFilePath)
        {
            try
            {
                using (Image obj_Source = Image.FromFile(FilePath))
                {
                    double dbl_Scale;
                    if (UseLongest)
                    {
                        dbl_Scale = (double)Math.Max(TargetWidth, TargetHeight) / Math.Max(obj_Source.Width, obj_Source.Height);
                    }
                    else
                    {
                        dbl_Scale = Math.Min((double)TargetWidth / obj_Source.Width, (double)TargetHeight / obj_Source.Height);
                    }
                    int int_Width = Math.Max(1, (int)Math.Round(obj_Source.Width * dbl_Scale));
                    int int_Height = Math.Max(1, (int)Math.Round(obj_Source.Height * dbl_Scale));
                    ImageFormat obj_Format;
                    string str_Extension;
                    switch ((TargetFormat ?? "").Trim('.').ToUpperInvariant())
                    {
                        case "PNG": obj_Format = ImageFormat.Png; str_Extension = ".png"; break;
                        case "GIF": obj_Format = ImageFormat.Gif; str_Extension = ".gif"; break;
                        case "BMP": obj_Format = ImageFormat.Bmp; str_Extension = ".bmp"; break;
                        case "TIF":
                        case "TIFF": obj_Format = ImageFormat.Tiff; str_Extension = ".tif"; break;
                        default: obj_Format = ImageFormat.Jpeg; str_Extension = ".jpg"; break;
                    }
                    using (Bitmap obj_Target = new Bitmap(int_Width, int_Height))
                    {
                        if (TargetDPI > 0) obj_Target.SetResolution(TargetDPI, TargetDPI);
                        using (Graphics obj_Graphics = Graphics.FromImage(obj_Target))
                        {
                            obj_Graphics.DrawImage(obj_Source, 0, 0, int_Width, int_Height);
                        }
                        string str_Out = Path.Combine(Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath) + "_" + int_Width + "x" + int_Height + str_Extension);
                        obj_Target.Save(str_Out, obj_Format);
                        RenderedFilePath = str_Out;
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("DYNAMICRENDERING_FAILED", exc.Message);
            }
        }
    }
}
