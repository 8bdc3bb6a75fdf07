namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// Helpers of the channel generators.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Decrypts a value the callers encrypted with ALCommon.Encrypt (the channel's AdditionalInfo).
        /// </summary>
        public static string Decrypt(string EncryptedText)
        {
            return ALCommon.Decrypt(EncryptedText);
        }
    }
}
