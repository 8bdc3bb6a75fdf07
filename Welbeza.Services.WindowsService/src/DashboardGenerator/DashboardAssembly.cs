using System;
using System.Configuration;
using System.Xml;
using System.Reflection;

namespace Welbeza.Services.WindowsService.DashboardGenerator
{
    /// <summary>
    /// Configuration section handler that returns the raw XML, so the channel renderer mapping is
    /// read with XPath each time it is needed.
    /// </summary>
    class DashboardAssembly : IConfigurationSectionHandler
    {
        public DashboardAssembly()
        {

        }

        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }

        /// <summary>
        /// Builds the renderer for a channel type from the Welbeza/DashboardChannelGenerators
        /// section; a type with no entry falls back to the DEFAULT entry.
        /// </summary>
        public static object CreateChannelInstance(string ChannelType)
        {
            Assembly ChannelAssembly = null;
            Type ChannelClass = null;
            object ChannelInstance = null;
            //store the feild information
            string FieldName = null;
            string FieldValue = null;
            FieldInfo Field = null;
            XmlNode ChannelNode = null;
            XmlNode AssemblyNode = null;
            XmlNode Channels = null;


            //load the assembly configuraiton section
            Channels = (XmlNode)System.Configuration.ConfigurationManager.GetSection("Welbeza/DashboardChannelGenerators");
            if (Channels == null)
            {
                // Nothing can be rendered without this section, so Invoke fails the channel.
                throw new Exception("Channel Assembly Configuration Section Not Found.");
            }
            //get the requested channel object
            ChannelNode = Channels.SelectSingleNode("ChannelGenerator[@TypeName='" + ChannelType + "']");
            //check if this channel is implemeted if not call the default generator
            if (ChannelNode == null)
            {
                // If DEFAULT is also missing, ChannelNode stays null and the next line throws
                // NullReferenceException.
                ChannelNode = Channels.SelectSingleNode("ChannelGenerator[@TypeName='DEFAULT']");
            }

            AssemblyNode = ChannelNode.SelectSingleNode("Assembly");
            //create the assebmly 
            ChannelAssembly = Assembly.Load(AssemblyNode.Attributes["Name"].Value);
            //get the class instance
            ChannelClass = ChannelAssembly.GetType(AssemblyNode.Attributes["Namespace"].Value);
            //create the instance of the class
            ChannelInstance = ChannelClass.InvokeMember(AssemblyNode.Attributes["Class"].Value, BindingFlags.CreateInstance, null, null, null);
            //read the feild information
            foreach (XmlNode DiscreteNode in ChannelNode.SelectNodes("Fields/Field"))
            {
                FieldName = DiscreteNode.Attributes["Name"].Value;
                FieldValue = DiscreteNode.Attributes["Value"].Value;
                //invoke the feild
                Field = ChannelClass.GetField(FieldName);
                //set the feild setting if found only
                if (!string.IsNullOrEmpty(FieldValue))
                {
                    // Field must be a public instance field; an unknown name makes Field null and
                    // this throws.
                    string FieldType = Field.FieldType.Name;
                    switch (FieldType)
                    {
                        case "Boolean":
                            // Boolean fields are parsed from their text; every other field type
                            // gets the string as is, so non-string, non-Boolean fields fail in
                            // SetValue.
                            ChannelClass.GetField(FieldName).SetValue(ChannelInstance, Boolean.Parse(FieldValue));
                            break;
                        default:
                            ChannelClass.GetField(FieldName).SetValue(ChannelInstance, FieldValue);
                            break;
                    }
                }
            }

            return ChannelInstance;
        }

    }

}
