/*
 * Deserializes update metadata JSON and verifies an ECDSA signature over it with an embedded P-256
 * public key, returning the data only when the check passes. The signed bytes are the UTF-8
 * encoding of the raw text of the "rules" property as it appears in the input. Any reformatting of
 * that text therefore makes verification fail, and an invalid signature throws.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SelmeZa.Infrastructure.Updater.Checker;

public class JsonSignChecker : ISignChecker
{
    /// <summary>
    /// This is a Base64 SubjectPublicKeyInfo, and it must hold a key on the curve created in
    /// CheckSignature.
    /// </summary>
    private const string PublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEirdhoOEjA5tbtAeMvgbW/Z0+3HZOmaeZCivBTjn9XaYCzp6PsVoHl35UpH650CbonOOEfAO14aHuWJEwt2947g==";

    public UpdateVersionData CheckSignature(string json)
    {
        var options = new JsonSerializerOptions();
        options.Converters.Add(new UpdateVersionDataConverter());
        var updateVersionData = JsonSerializer.Deserialize<UpdateVersionData>(json, options);

        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);

        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;

        var rulesJson = root.GetProperty("rules").ToString();
        var rulesJsonBytes = Encoding.UTF8.GetBytes(rulesJson);

        // Проверка подписи
        if (!ecdsa.VerifyData(rulesJsonBytes, Convert.FromBase64String(updateVersionData.Signature), HashAlgorithmName.SHA256))
        {
            throw new Exception("Invalid signature");
        }

        return updateVersionData;
    }
}
