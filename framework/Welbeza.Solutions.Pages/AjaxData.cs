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

        #region WriteExecuteJavaScript
        /// <summary>
        /// Sets the JavaScript executed on the client after the answer, replacing what was added before.
        /// </summary>
        public void WriteExecuteJavaScript(string strJavaScript)
        {
            sbExecuteJavaScript.Length = 0;
            AppendExecuteJavaScript(strJavaScript);
        }
        #endregion

        #region DoSubmitForAllControls
        private bool m_DoSubmitForAllControls = true;

        /// <summary>
        /// True when the request submits the whole page (every control is rendered again);
        /// false during a partial Ajax update, where scripts go through the collected JavaScript.
        /// </summary>
        public bool DoSubmitForAllControls
        {
            get { return m_DoSubmitForAllControls; }
            set { m_DoSubmitForAllControls = value; }
        }
        #endregion
    }
}
