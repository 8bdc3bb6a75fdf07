using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using Welbeza.Solutions;

namespace Welbeza.Solutions
{
    [Serializable]
    public class MediaStreamingSettings
    {
        public string TenantName;
        public bool IsEnabled;
        public string Protocol;
        public string ServerIP;
        public string VirtualFolder;
        public string MountPoint;
        public bool IsActivexEnabled;
        public List<string> FileTypeSupported;

        public MediaStreamingSettings()
        {
        }

        public MediaStreamingSettings(String TenantName)
        {
            InitializeSettings(TenantName);
        }

        public void InitializeSettings(String TenantName)
        {
            ALCommon objCommon = null;
            string sXmlStr = null;
            XmlDocument objXMLDoc = null;

            objCommon = new ALCommon();
            this.TenantName = TenantName;

            if (objCommon.GetTenantSetting(TenantName, "CONFIGURATION/MEDIASTREAMING",
                    out sXmlStr) == null)
            {
                objXMLDoc = new XmlDocument();
                objXMLDoc.LoadXml("<MEDIASTREAMING>" + sXmlStr + "</MEDIASTREAMING>");
                
                // Get the IsEnabled.
                if (objXMLDoc.SelectSingleNode("MEDIASTREAMING/MEDIASTREAMING_ENABLED") != null)
                {
                    IsEnabled = Boolean.Parse(objXMLDoc.SelectSingleNode(
                        "MEDIASTREAMING/MEDIASTREAMING_ENABLED").InnerText);
                }
                // Get the Protocol.
                if (objXMLDoc.SelectSingleNode("MEDIASTREAMING/MEDIASTREAMING_PROTOCOL") != null)
                {
                    Protocol = objXMLDoc.SelectSingleNode(
                        "MEDIASTREAMING/MEDIASTREAMING_PROTOCOL").InnerText;
                }
                // Get the ServerIP.
                if (objXMLDoc.SelectSingleNode("MEDIASTREAMING/MEDIASTREAMING_SERVER_IP") != null)
                {
                    ServerIP = objXMLDoc.SelectSingleNode(
                        "MEDIASTREAMING/MEDIASTREAMING_SERVER_IP").InnerText;
                }
                // Get the VirtualFolder.
                if (objXMLDoc.SelectSingleNode("MEDIASTREAMING/MEDIASTREAMING_VIRTUAL_FOLDER_NAME") != null)
                {
                    VirtualFolder = objXMLDoc.SelectSingleNode(
                        "MEDIASTREAMING/MEDIASTREAMING_VIRTUAL_FOLDER_NAME").InnerText;
                }
                // Get the Mount Point.
                if (objXMLDoc.SelectSingleNode("MEDIASTREAMING/MEDIASTREAMING_MOUNTPOINT") != null)
                {
                    MountPoint = objXMLDoc.SelectSingleNode(
                        "MEDIASTREAMING/MEDIASTREAMING_MOUNTPOINT").InnerText;
                }
                // Get the TenantUseActiveX.
                if (objXMLDoc.SelectSingleNode("MEDIASTREAMING/MEDIASTREAMING_ENABLEACTIVEX") != null)
                {
                    IsActivexEnabled = Boolean.Parse(objXMLDoc.SelectSingleNode("MEDIASTREAMING/MEDIASTREAMING_ENABLEACTIVEX").InnerText);
                }

                // Get the File Types
                FileTypeSupported = new List<string>();
                if (objXMLDoc.SelectSingleNode("MEDIASTREAMING/MEDIASTREAMING_FILE_TYPES") != null)
                {
                    foreach(XmlNode objFileType in objXMLDoc.SelectSingleNode(
                        "MEDIASTREAMING/MEDIASTREAMING_FILE_TYPES").SelectNodes("FileType"))
                    {
                        FileTypeSupported.Add(objFileType.InnerText.ToUpper());
                    }
                }
            }
        }

        public static String GetSerializeString(String TenantName)
        {
            String sOutput = null;
            MediaStreamingSettings objMediaStreamingSettings = null;
            MemoryStream stream = null;
            XmlSerializer serializer = null;

            objMediaStreamingSettings = new MediaStreamingSettings();
            objMediaStreamingSettings.InitializeSettings(TenantName);

            // Serilaize.
            serializer = new XmlSerializer(objMediaStreamingSettings.GetType());
            stream = new MemoryStream();
            serializer.Serialize(stream, objMediaStreamingSettings);

            // Encrypt the string.
            sOutput = ALCommon.Encrypt(ASCIIEncoding.ASCII.GetString(stream.GetBuffer()));
            stream.Close();

            return sOutput;
        }

        public static MediaStreamingSettings GetMediaStreamingSettings(String SerializeString)
        {
            MediaStreamingSettings objMediaStreamingSettings = null;
            MemoryStream objMemoryStream = null;
            XmlSerializer objXmlSerializer = null;
            Byte[] bData = null;


            SerializeString = ALCommon.Decrypt(SerializeString);
            bData = new byte[SerializeString.Length];
            ASCIIEncoding.ASCII.GetBytes(SerializeString, 0, SerializeString.Length, bData, 0);

            objMediaStreamingSettings = new MediaStreamingSettings();
            objXmlSerializer = new XmlSerializer(objMediaStreamingSettings.GetType());
            objMemoryStream = new MemoryStream(bData);

            objMediaStreamingSettings = (MediaStreamingSettings)objXmlSerializer.Deserialize(objMemoryStream);
            objMemoryStream.Close();

            return objMediaStreamingSettings;
        }
    }
}
