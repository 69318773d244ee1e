namespace CysaRio.MyPolicy.Logic.Services.Requests
{
    /// <summary>
    /// Request to look up a customer's EFT banking information for a policy.
    /// </summary>
    public class LoadEftInformationRequest
    {
        /// <summary>
        /// Gets or sets the policy number to look up.
        /// </summary>
        public string PolicyNumber { get; set; } = string.Empty;
    }
}
