namespace Welbeza.Solutions.Pages
{
    /// <summary>
    /// Base page of the solutions' Ajax pages: holds the answer data (AjaxData) that controls on the
    /// page add client script to.
    /// </summary>
    public class ALAjaxPage : System.Web.UI.Page
    {
        private AjaxData m_Ajax = new AjaxData();

        public AjaxData Ajax
        {
            get { return m_Ajax; }
        }
    }
}
