/*
 * Opens Explorer with the given file selected, and logs a warning instead of throwing when the
 * process cannot start.
 */
using System.Diagnostics;

using Microsoft.Extensions.Logging;

using SelmeZa.Common.Interfaces;

namespace SelmeZa.Infrastructure.Services;

public class SystemProcessService : ISystemProcessService {
    
    private readonly ILogger<SystemProcessService> __Logger;

    public SystemProcessService ( ILogger<SystemProcessService> logger ) => __Logger = logger;

    public void OpenFileInExplorer ( string filePath ) {

        try {
            // The quotes keep a path containing spaces together as one /select argument.
            Process.Start ( new ProcessStartInfo ( "explorer.exe", $"/select,\"{filePath}\"" ) { UseShellExecute = true } );
        }
        catch ( System.Exception ex ) {
            __Logger.LogWarning ( ex, "Can't start explorer" );
        }
    }

}
