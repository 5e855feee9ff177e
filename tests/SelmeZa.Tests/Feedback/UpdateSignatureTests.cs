using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using SelmeZa.Infrastructure;
using SelmeZa.Infrastructure.Updater.Checker;
using Xunit;

namespace SelmeZa.Tests.Feedback;

public class UpdateSignatureTests
{
    private const string Rules = """[{"app":{"url":"https://downloads.example/selmeza/SelmeZa.exe","version":"99.0.0.0","minimum_required_version_to_update":"1.0.0.0","sha1":"00"},"is_enabled":true}]""";

    /// <summary>
    /// The update list is taken only with a signature by the key built into the program: one made
    /// by any other key over the very same rules is refused, and so is a list with no signature.
    /// </summary>
    [Fact]
    public void UpdateList_NotSignedByTheProgramsKey_IsRefused()
    {
        using var services = new ServiceCollection().AddInfrastructure().BuildServiceProvider();
        var checker = services.GetRequiredService<ISignChecker>();
        using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        string signature = Convert.ToBase64String(otherKey.SignData(Encoding.UTF8.GetBytes(Rules), HashAlgorithmName.SHA256));

        var refused = Assert.Throws<Exception>(() => checker.CheckSignature($$"""{"rules":{{Rules}},"signature":"{{signature}}"}"""));
        Assert.Equal("Invalid signature", refused.Message);
        Assert.ThrowsAny<Exception>(() => checker.CheckSignature($$"""{"rules":{{Rules}}}"""));
    }
}
