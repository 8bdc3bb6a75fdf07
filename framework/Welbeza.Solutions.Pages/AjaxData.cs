using System.Text;

namespace Welbeza.Solutions.Pages
{
    /// <summary>
    /// Data of an Ajax page's answer: the JavaScript statements the client executes once the answer arrives.
    /// </summary>
    public class AjaxData
    {
        private StringBuilder sbExecuteJavaScript = new StringBuilder();

        #region AppendExecuteJavaScript
        /// <summary>
        /// Appends a JavaScript statement ("javascript:..." form) to those executed on the client after the answer.
        /// </summary>
        public void AppendExecuteJavaScript(string strJavaScript)
        {
            sbExecuteJavaScript.Append(strJavaScript).Append(";");
        }
        #endregion
    }
}
