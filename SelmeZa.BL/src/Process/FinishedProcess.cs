/*
 * Presents a process already stored in the database as an IProcess. The stored entity is loaded
 * into the wrapped BaseProcess, and placeholder data sources are built from its source and target
 * rows. Its saved statistics are restored, and InnerTask is an already completed task holding a
 * result rebuilt from the stored fields. Most members read through to the wrapped process. Status
 * is additionally passed through WhenInterrupted with the current settings. Run, Setup, Stop and
 * Pause delegate to the wrapped process, so the same object can be run again.
 */
using SelmeZa.BL.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.Imaging;

namespace SelmeZa.BL.Process
{
    public class FinishedProcess<T> : IProcess where T : class, IBaseSettings
    {
        private readonly BaseProcess<T> __Process;

        public FinishedProcess(ProcessEntity entity, IHashManager hashManager, BaseProcess<T> process)
        {
            __Process = process;
            // The entity goes to the wrapped process first. Status, Settings and the other
            // properties read below are all taken from it.
            __Process.SetProcessEntity(entity);
            // Only Success and Aborted count as completed. Any other stored status leaves
            // IsCompleted false until Stop copies the wrapped process's flag.
            IsCompleted = Status is ProcessStatus.Success or ProcessStatus.Aborted;

            if (entity.Source != null)
            {
                Source = new MockDataSource(entity.Source);
            }
            
            if (entity.Target != null)
            {
                Target = new MockDataSource(entity.Target);
            }

            // A missing bad-block list counts as zero.
            SourceBadSectorsCount = entity.BadBlocks?.Count ?? 0;
            TargetBadSectorsCount = entity.TargetBadBlocks?.Count ?? 0;
            
            __Process.RestoreSavedStatistics(entity);

            // The digest type is taken only when the settings implement IWithHashSettings.
            // Otherwise it is null, which makes GetProcessResult skip the hash.
            InnerTask = Task.FromResult(GetProcessResult(entity, hashManager, (Settings as IWithHashSettings)?.HashSettings?.HashType));
            Preprocessing = SelmeZa.BL.Process.Preprocessing.Empty();
        }

        /// <summary>
        /// An empty stored hash or no digest type yields a plain ProcessResult. Otherwise a
        /// successful run's stored value is the final digest. For any other status, the stored hex
        /// is an intermediate hash state: its bytes are turned into a digest by HashFromState, and
        /// the hex itself is kept as HashState.
        /// </summary>
        private ProcessResult GetProcessResult(ProcessEntity entity, IHashManager hashManager, DigestType? digestType)
        {
            string? hash;
            string? hashState;
            
            if (entity.Hash.IsEmpty() || !digestType.HasValue)
            {
                return new ProcessResult
                {
                    Status = Status,
                    InfoMessage = entity.InfoMessage,
                    ErrorMessage = entity.ErrorMessage,
                    DateEnd = entity.DateEnd,
                    TimeElapsed = entity.TimeElapsed,
                    EraseCheck = SelmeZa.BL.Erase.Check.EraseCheckCompletion.Complete(entity.EraseCheck, Status)
                };
            }
            
            if (Status == ProcessStatus.Success)
            {
                hash = entity.Hash;
                hashState = null;
            }
            else
            {
                hash = hashManager.HashFromState(digestType.Value, Helper.ConvertHexStringToByteArray(entity.Hash));
                hashState = entity.Hash;
            }
            
            // The hash variant is an ImagingResult, and carries the same status, messages, timing
            // and erase-check fields as the plain result.
            var result = new ImagingResult
            {
                Status = Status,
                InfoMessage = entity.InfoMessage,
                ErrorMessage = entity.ErrorMessage,
                DateEnd = entity.DateEnd,
                TimeElapsed = entity.TimeElapsed,
                EraseCheck = SelmeZa.BL.Erase.Check.EraseCheckCompletion.Complete(entity.EraseCheck, Status),
                HashResult = new HashResult
                {
                    Hash = hash,
                    HashState = hashState
                },
            };

            return result;
        }

        public IDataSource<NameId>? Target { get; }
        public IDataSource<NameId>? Source { get;  }
        public Task<ProcessResult>? InnerTask { get; }
        public bool IsCompleted { get; private set; }
        public T? Settings => __Process.GetSettings<T>();
        public Guid Id => __Process.Id;
        public ProcessType Type => __Process.Type;
        public ProcessMetrics AvailableMetrics => __Process.AvailableMetrics;
        /// <summary>
        /// Not the raw stored status: it is adjusted by WhenInterrupted using the current settings,
        /// and IsCompleted and GetProcessResult both use this adjusted value.
        /// </summary>
        public ProcessStatus Status => __Process.Status.WhenInterrupted(Settings);
        public IProcessStatistics Statistics => __Process.Statistics;
        public long DateStart => __Process.DateStart;
        public long TimeElapsed => __Process.TimeElapsed;
        public RangeSettings? RangeSettings => __Process.RangeSettings;
        public IPreprocessing Preprocessing { get; }
        /// <summary>
        /// A stored process never reports its main task as running.
        /// </summary>
        public bool IsMainTaskRunning => false;

        public int SourceBadSectorsCount { get; }
        public int TargetBadSectorsCount { get; }

        /// <summary>
        /// After stopping, the completion flag is copied from the wrapped process instead of the
        /// one computed at construction.
        /// </summary>
        public void Stop()
        {
            __Process.Stop();
            IsCompleted = __Process.IsCompleted;
        }

        public void Pause()
        {
            __Process.Pause();
        }

        public Task<ProcessResult> Run()
        {
            __Process.GetSettings<T>();

            return __Process.Run();
        }

        /// <summary>
        /// The placeholder sources are disposed before the wrapped process is set up. Settings of
        /// another type are cast to null, and the returned process is whatever the wrapped Setup
        /// returns.
        /// </summary>
        public IProcess Setup(IClient client, object processSettings)
        {
            Source?.Dispose();
            Target?.Dispose();

            return __Process.Setup(client, processSettings as T);
        }

        public TU? GetSettings<TU>() where TU : class => Settings as TU;

        public void Dispose()
        {
            __Process.Dispose();
        }

        public void SetClient(IClient client) => __Process.SetClient(client);

        public void UnsetClient() => __Process.UnsetClient();
    }
}
