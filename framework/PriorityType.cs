namespace Welbeza
{
    /// <summary>Priority of a notification channel message.</summary>
    public enum PriorityType
    {
        Low,
        Normal
    }
}
