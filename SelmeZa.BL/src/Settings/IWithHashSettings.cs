/*
 * Exposes optional hash settings read-only; BackupSettings implements it.
 */
namespace SelmeZa.BL.Settings;

public interface IWithHashSettings
{
    HashSettings? HashSettings { get; }
}
