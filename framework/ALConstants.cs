namespace Welbeza
{
    /// <summary>Node names shared by the facades' XML.</summary>
    public class ALConstants
    {
        public const string XML_WORKFLOWPROCESSID = "WORKFLOWPROCESSID";
    }
}
