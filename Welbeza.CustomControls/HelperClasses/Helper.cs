namespace Welbeza.CustomControls
{
    /// <summary>
    /// Helpers shared by the custom controls.
    /// </summary>
    internal class Helper
    {
        #region GetColumnWidths
        /// <summary>
        /// Widths of the five columns of the multiple file upload table: status image, file name,
        /// file size (with the 120px progress bar), description and remove/cancel link.
        /// The control is 500px wide in pixel mode, 100% otherwise; without description the
        /// description column gets no width and its share goes to the file name.
        /// </summary>
        internal static void GetColumnWidths(bool PixelWidth, bool ShowDescription, ref string strWidth1, ref string strWidth2, ref string strWidth3, ref string strWidth4, ref string strWidth5)
        {
            if (PixelWidth)
            {
                strWidth1 = "20px";
                strWidth3 = "250px";
                strWidth5 = "60px";
                if (ShowDescription)
                {
                    strWidth2 = "100px";
                    strWidth4 = "70px";
                }
                else
                {
                    strWidth2 = "170px";
                    strWidth4 = "0px";
                }
            }
            else
            {
                strWidth1 = "5%";
                strWidth3 = "35%";
                strWidth5 = "10%";
                if (ShowDescription)
                {
                    strWidth2 = "25%";
                    strWidth4 = "25%";
                }
                else
                {
                    strWidth2 = "50%";
                    strWidth4 = "0%";
                }
            }
        }
        #endregion
    }
}
