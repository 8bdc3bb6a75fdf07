// Stand-in for the CKEditor.NET rich-text editor control (not served by NuGet): a multi-line text
// box that posts its text back; the editor's toolbar and HTML editing are not drawn.
using System.Web.UI.WebControls;

namespace CKEditor.NET
{
    public class CKEditorControl : TextBox
    {
        public CKEditorControl()
        {
            TextMode = TextBoxMode.MultiLine;
            Rows = 8;
            Columns = 60;
        }
    }
}
