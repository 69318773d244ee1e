/*
 * Payment service settings: a public and private key, plus controller, embed and domain values,
 * all null until set.
 */
namespace CysaRio.MyPolicy.Logic.Options
{
    public class PaycloudOptions
    {
        public string PublicKey { get; set; }

        public string PrivateKey { get; set; }

        public string Controller { get; set; }

        public string Embed { get; set; }

        public string Domain { get; set; }
    }
}
