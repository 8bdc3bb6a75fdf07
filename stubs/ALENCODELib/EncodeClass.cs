// Stand-in for the COM component ALENCODELib (the product's older URL encoder, not available as code here).
// DecryptURL falls back to it only for parameters that ALCommon.Decrypt cannot read: this stand-in knows no
// older encoding and answers "" (nothing decoded), which DecryptURL returns as the empty result.
namespace ALENCODELib
{
    public class EncodeClass
    {
        public string DecodeURL(string EncodedURL)
        {
            return "";
        }

        public string OldDecodeURL(string EncodedURL)
        {
            return "";
        }
    }
}
