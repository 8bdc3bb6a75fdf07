namespace Welbeza
{
    /// <summary>Common helpers of the product: paths, registry, encryption, formats, tenant settings.</summary>
    public class ALCommon
    {
    }
}
