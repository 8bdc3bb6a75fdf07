namespace VeltaZa
{
    /// <summary>
    /// Formconfig class that contains the form config.
    /// </summary>
    public class FormConfig
    {
    }
}
