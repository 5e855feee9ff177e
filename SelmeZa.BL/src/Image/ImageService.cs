/*
 * Copies a readable source onto a writable target chunk by chunk while hashing the data, and
 * returns the processing status with the hash and a resumable hash state. The calculator is either
 * new or resumed from a state passed in, so an interrupted imaging can continue its hash. For each
 * chunk the hash update runs alongside the write, and the saved state advances only once the write
 * returns. Source and target are kept in fields so Dispose can release them after the run.
 */
using SelmeZa.BL.Erase.Steps;
using SelmeZa.BL.Process;
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Imaging;

namespace SelmeZa.BL.Image;

public class ImageService : IDisposable
{
    private readonly IHashManager __HashManager;
    private readonly EraseStepTimings __Timings;

    private IReadable Source;
    private IWritable Target;

    public ImageService(IHashManager hashManager, EraseStepTimings timings)
    {
        __HashManager = hashManager;
        __Timings = timings;
    }

    public async Task<ImagingResult> RunImage(IReadable source, IWritable target,
        ProcessIOParameters iOParameters, HashSettings hashSettings, IProcessStatistics processStatistics, string hashState,
        CancellationToken token)
    {
        Source = source;
        Target = target;

        // An empty or null hashState starts a fresh hash; otherwise the hex string is decoded and
        // the calculator continues from it.
        IHashCalculator hashCalclulator = string.IsNullOrEmpty(hashState)
            ? __HashManager.Create(hashSettings.HashType)
            : __HashManager.Resume(hashSettings.HashType, Helper.ConvertHexStringToByteArray(hashState).ToArray());

        if (Source == null)
            throw new ArgumentNullException(nameof(Source));

        if (Target == null)
            throw new ArgumentNullException(nameof(Target));

        // The hash state over what has been written to Target; it advances only after each write.
        byte[] committedHashState = hashCalclulator.GetState().ToArray();

        ProcessStatus status = await BL.Process.Processing.Process(iOParameters, processStatistics, Source,
            (Memory<byte> buffer, long offset) =>
            {
                // An empty read means the source gave nothing to hash or write; fail with the OS-level cause.
                if (buffer.IsEmpty)
                    throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());

                // Hashing runs on the thread pool in parallel with the write of the same buffer.
                Task hashTask = Task.Run(() => { hashCalclulator.Update(buffer.Span); });

                int written;

                try
                {
                    written = Processing.WriteWithStatistics(processStatistics.WriteSpeedStatistics, Target, token)
                        .Invoke(buffer, offset);
                }
                finally
                {
                    // Waited even when the write throws, so the calculator is not still reading
                    // the buffer after this callback leaves.
                    hashTask.Wait();
                }

                // Only after the write has gone through: from here on this much is on the medium.
                committedHashState = hashCalclulator.GetState().ToArray();

                return written;
            }, token: token, finishDelay: __Timings.PassFinishDelay);

        string hashStateString = Helper.DumpHex(committedHashState);

        // The final hash and the returned state both come from the last committed state, so data
        // hashed for a write that did not return is not counted.
        string hash = __HashManager.HashFromState(hashSettings.HashType, committedHashState);

        return new ImagingResult
        {
            Status = status,
            HashResult = new HashResult
            {
                HashState = hashStateString,
                Hash = hash
            }
        };
    }

    public void Dispose()
    {
        Source?.Dispose();
        Target?.Dispose();
    }
}
