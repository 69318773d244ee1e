// Stand-in for the maker's libraries CysaRio.Insuresoft.Entities and .Persistence, which no
// registry serves. It plays the Insuresoft Diamond policy system from a folder: <policyId>/billing.json
// holds the billing summary, and each file <image>_<form>_<description>.<ext> in <policyId>/documents/
// is one policy document.
using System.Text.Json;
using CysaRio.Insuresoft.Entities;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.Insuresoft.Entities
{
    public class BillingSummary
    {
        public decimal Balance { get; set; }
        public decimal AmountDue { get; set; }
        public DateTime DueDate { get; set; }
    }
}

namespace CysaRio.Insuresoft.Persistence
{
    public class DiamondPersistence
    {
        private readonly string folder;

        public DiamondPersistence(string folder)
        {
            this.folder = folder;
        }

        /// <param name="flag">Passed as the caller gives it; this stand-in has no use for it.</param>
        public BillingSummary GetBillingSummary(int policyId, bool flag)
        {
            string json = File.ReadAllText(Path.Combine(PolicyFolder(policyId), "billing.json"));
            return JsonSerializer.Deserialize<BillingSummary>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }

        public List<PolicyDocument> GetDocuments(int policyId)
        {
            return Directory.GetFiles(Path.Combine(PolicyFolder(policyId), "documents")).Order().Select(file =>
            {
                string[] parts = Path.GetFileNameWithoutExtension(file).Split('_', 3);
                return new PolicyDocument
                {
                    DiamondPolicyId = policyId,
                    DiamondPolicyImageNumber = int.Parse(parts[0]),
                    DiamondFormNumber = int.Parse(parts[1]),
                    Description = parts[2]
                };
            }).ToList();
        }

        public byte[] GetDocument(int policyId, int imageNumber, int formNumber)
        {
            string documents = Path.Combine(PolicyFolder(policyId), "documents");
            string file = Directory.GetFiles(documents, $"{imageNumber}_{formNumber}_*").FirstOrDefault()
                ?? throw new FileNotFoundException($"Policy {policyId} has no document {imageNumber}/{formNumber}.");
            return File.ReadAllBytes(file);
        }

        private string PolicyFolder(int policyId)
        {
            string path = Path.Combine(folder, policyId.ToString());
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException($"Policy {policyId} was not found.");
            return path;
        }
    }
}
