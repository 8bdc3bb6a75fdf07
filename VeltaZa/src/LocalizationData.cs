/*
 * Holds one localization payload as a plain string that callers set after construction; nothing
 * parses or checks it.
 */
namespace VeltaZa
{
    public class LocalizationData
    {
        private string localizationXML;

        public LocalizationData()
        {
        }

        public string LocalizationXML
        {
            get { return localizationXML; }
            set { localizationXML = value; }
        }


    }
}
