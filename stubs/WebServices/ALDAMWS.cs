// Stand-in for the application server's DAM web service (ALDAMWS.asmx proxy): dynamic rendering is an
// image resize done here with System.Drawing; section access rights come from the one entity store.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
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

        // Section rights, lowest first; a user's right on a section is the highest of the SECTIONPERMISSION
        // entities (SECTIONID, USERID or GROUPID, ACCESSRIGHT) naming the section and the user or a group
        // the user belongs to (GROUP_MEMBERUSER); DW_READ_PERMISSION when none does.
        private static readonly string[] m_AccessRights = { "DW_NO_ACCESS", "DW_READ_PERMISSION", "DW_CREATE_PERMISSION", "DW_DELETE_PERMISSION", "DW_COMPLETE_ACCESS" };

        /// <summary>
        /// The header user's highest access right on each SECTION of SectionCollectionXML, answered as
        /// SECTIONCOLLECTION/SECTION(SECTIONID, ACCESSRIGHT). Null or error XML.
        /// </summary>
        public string GetMaxAccessRightEx(string SectionCollectionXML, out string AccessRightXML)
        {
            AccessRightXML = null;
            XmlDocument xmlSections = new XmlDocument();
            try
            {
                xmlSections.LoadXml(SectionCollectionXML);
            }
            catch (XmlException exc)
            {
                return EntityStore.ErrorXML("INVALID_INPUTXML", exc.Message);
            }
            EntityStore obj_Store = StoreOf(ALServiceHeaderValue.TenantName);
            string str_UserID = ALServiceHeaderValue.UserID.ToString();
            List<string> lst_Holders = new List<string>();
            lst_Holders.Add(str_UserID);
            foreach (string[] arr_Link in obj_Store.GetLinks("GROUP_MEMBERUSER"))
            {
                if (arr_Link[1] == str_UserID) lst_Holders.Add(arr_Link[0]);
            }
            List<XmlElement> lst_Permissions = obj_Store.GetEntities("SECTIONPERMISSION");
            StringBuilder sb_Output = new StringBuilder("<SECTIONCOLLECTION>");
            foreach (XmlNode xmlSectionID in xmlSections.SelectNodes("//SECTION/SECTIONID"))
            {
                int int_Right = -1;
                foreach (XmlElement xmlPermission in lst_Permissions)
                {
                    string str_Holder = xmlPermission["USERID"] != null ? xmlPermission["USERID"].InnerText.Trim() : (xmlPermission["GROUPID"] != null ? xmlPermission["GROUPID"].InnerText.Trim() : "");
                    if (xmlPermission["SECTIONID"] != null && xmlPermission["SECTIONID"].InnerText.Trim() == xmlSectionID.InnerText.Trim() && lst_Holders.Contains(str_Holder))
                    {
                        int_Right = Math.Max(int_Right, Array.IndexOf(m_AccessRights, xmlPermission["ACCESSRIGHT"].InnerText.Trim()));
                    }
                }
                sb_Output.AppendFormat("<SECTION><SECTIONID>{0}</SECTIONID><ACCESSRIGHT>{1}</ACCESSRIGHT></SECTION>", SecurityElement.Escape(xmlSectionID.InnerText.Trim()), m_AccessRights[int_Right < 0 ? 1 : int_Right]);
            }
            AccessRightXML = sb_Output.Append("</SECTIONCOLLECTION>").ToString();
            return null;
        }
    }
}
