namespace Welbeza
{
    /// <summary>Strings and culture formats from the tenant's resources in the installation folder.</summary>
    public class Localization
    {
    }
}
