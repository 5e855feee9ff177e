/*
 * Holds mutable I/O settings for a process: start position, bytes processed so far and alignment.
 */
namespace SelmeZa.Domain.Entities.Imaging;

public class ProcessIOParameters
{
    public required long ProcessStartFrom { get; set; }

    public required long ProcessedBytes { get; set; }

    public required int Alignment { get; set; }
}
