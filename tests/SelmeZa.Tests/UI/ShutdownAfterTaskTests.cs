/*
 * Each test gets a host with emulators registered and a ShutdownComputerService initialized with
 * the running-processes service and a WindowCounter instead of the UI thread service. A clone from
 * emulated drive "e1" to "e8" runs to success with a client that answers Yes to every question.
 * The counter shows how often the service asked for work on the UI thread.
 */
using Microsoft.Extensions.Logging.Abstractions;
using SelmeZa.BL;
using SelmeZa.BL.Clone;
using SelmeZa.BL.Settings;
using SelmeZa.Common.Emulators;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.UserInteraction;
using SelmeZa.Domain.Enums;
using SelmeZa.Tests.Infrastructure;
using SelmeZa.UI.Services;
using Xunit;

namespace SelmeZa.Tests.UI;

/// <summary>
/// "Shut down after": a clone on the emulated drives ends, and ShutdownComputerService opens the
/// countdown window (counted here instead of shown) only when the task asked for it.
/// </summary>
public class ShutdownAfterTaskTests : IDisposable
{
    private readonly InfrastructureHost __Host = new(null, "/EnableEmulators");
    private readonly WindowCounter __Ui = new();

    public ShutdownAfterTaskTests()
    {
        __Host.Get<IEmulatorService>().RegisterEmulators();
        // The service is created and initialized in the constructor and not stored, so it is
        // already in place before the clone runs.
        new ShutdownComputerService(__Host.Get<IRunningProcessesService>(), __Ui, NullLogger<IShutdownComputerService>.Instance).Init();
    }

    public void Dispose() => __Host.Dispose();

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public async Task ASuccessfulTask_OpensTheShutdownWindow_OnlyWhenItAskedForIt(bool shutdownOnSuccess, int windows)
    {
        var devices = __Host.Get<IDeviceService>();
        var settings = __Host.Get<ProcessSettingsBuilder>().WithRangeSettings(0, 0)
            .WithSourceTarget(devices.GetDeviceIdFromId("e1"), devices.GetDeviceIdFromId("e8"))
            .WithHashSettings(DigestType.None).WithMountTargetSettings(false)
            .WithShutdownOnSuccess(shutdownOnSuccess).BuildCloneSettings();
        var process = __Host.Get<ProcessFactory>().GetProcess(new ProcessFactoryParams<CloneSettings>
            { Client = new YesClient(), ProcessType = ProcessType.Clone, ProcessSettings = settings });

        // The clone must succeed first, because the window is expected only for a successful task.
        Assert.Equal(ProcessStatus.Success, (await process.Run()).Status);
        // One UI thread call is expected when shutdown was requested, and none otherwise.
        Assert.Equal(windows, __Ui.Calls);
    }

    private sealed class WindowCounter : IUIThreadService
    {
        public int Calls { get; private set; }

        /// <summary>
        /// The action is counted but never run, so no window opens. The other two members throw, so
        /// any use of them fails the test.
        /// </summary>
        public void InvokeInUIThread(Action action) => Calls++;
        public Task InvokeInUIThreadAsync(Action action) => throw new NotSupportedException();
        public void PostInUIThread(Action action) => throw new NotSupportedException();
    }

    private sealed class YesClient : IClient
    {
        /// <summary>
        /// Every question gets Yes, so no confirmation can stop the clone.
        /// </summary>
        public UserAnswer Request(UserRequestModel request) => UserAnswer.Yes;
        public void Notify(NotifyRequest request) { }
        public void Message(MessageType type, string message) { }
        public string RequestInput(string prompt, bool secure) => string.Empty;
    }
}
