/*
 * Builds a temporary folder laid out for DiamondPersistence, with policy 7 holding a billing.json
 * and two document files, and checks what PolicyService reads from it. Policy 8 is never created.
 * It shows that a missing policy comes back as a single entry in Errors with empty data, not as an
 * exception.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Insuresoft.Persistence;
using CysaRio.MyPolicy.Logic.Services;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace CysaRio.MyPolicy.Logic.Tests;

public class PolicyServiceTests
{
    private readonly PolicyService service;

    public PolicyServiceTests()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "7", "documents"));
        File.WriteAllText(Path.Combine(folder, "7", "billing.json"), """{ "balance": 300.25, "amountDue": 75.5, "dueDate": "2027-02-01" }""");
        // Document file names follow a number_number_description pattern, and the test expects the
        // description part, such as "ID Card", to appear as PolicyDocument.Description in this
        // order.
        File.WriteAllText(Path.Combine(folder, "7", "documents", "4_900_Declarations.txt"), "declarations");
        File.WriteAllText(Path.Combine(folder, "7", "documents", "5_901_ID Card.txt"), "card");
        service = new PolicyService(new DiamondPersistence(folder), NullLogger<PolicyService>.Instance, new CatalogService());
    }

    [Fact]
    public void BillingSummaryGivesThePolicyFigures()
    {
        var response = service.GetBillingSummary(new ServiceRequest<int> { RequestData = 7 });

        Assert.Empty(response.Errors);
        Assert.Equal(300.25m, response.ResponseData.Balance);
        Assert.Equal(75.5m, response.ResponseData.AmountDue);
        Assert.Equal(new DateTime(2027, 2, 1), response.ResponseData.DueDate);
    }

    [Fact]
    public void DocumentsAreListedAndOneIsRead()
    {
        var documents = service.GetAttachedDocuments(new ServiceRequest<int> { RequestData = 7 }).ResponseData;

        Assert.Equal(["Declarations", "ID Card"], documents.Select(d => d.Description));
        // documents[1] is the ID Card entry, whose file holds "card", so the expected bytes are
        // the UTF-8 encoding of that text.
        var bytes = service.GetDocument(new ServiceRequest<PolicyDocument> { RequestData = documents[1] });
        Assert.Equal("card"u8.ToArray(), bytes.ResponseData);
    }

    [Fact]
    public void UnknownPolicyComesBackAsAnError()
    {
        var billing = service.GetBillingSummary(new ServiceRequest<int> { RequestData = 8 });
        var documents = service.GetAttachedDocuments(new ServiceRequest<int> { RequestData = 8 });

        Assert.Single(billing.Errors);
        Assert.Single(documents.Errors);
        Assert.Empty(documents.ResponseData);
    }
}
