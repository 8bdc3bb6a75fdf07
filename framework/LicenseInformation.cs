#region Using
using System;
#endregion

namespace Welbeza
{
    /// <summary>
    /// The licence state of a product edition (MOMFDN, MOMSDM). This installation has no licence source:
    /// every edition answers unlicensed, and nothing here makes or accepts a key.
    /// </summary>
    public class LicenseInformation
    {
        #region Declarations
        private readonly string m_ProductCode;
        #endregion

        public LicenseInformation(string ProductCode)
        {
            m_ProductCode = ProductCode;
        }

        /// <summary>"true" when the edition is licensed; always "false" (no licence source).</summary>
        public string IsLicensed
        {
            get { return "false"; }
        }
    }
}
