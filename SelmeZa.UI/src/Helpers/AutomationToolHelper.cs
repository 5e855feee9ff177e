/*
 * Assigns automation ids to the data grid rows currently in a rows presenter, but only when the
 * startup arguments enable the automation tool; otherwise it logs and does nothing.
 */
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using Microsoft.Extensions.Logging;
using System.Linq;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.UI.Helpers;

public class AutomationToolHelper
{
    private readonly ILogger<AutomationToolHelper> __Logger;
    private readonly IStartupArguments __StartupArguments;

    public AutomationToolHelper(ILogger<AutomationToolHelper> logger, IStartupArguments startupArguments)
    {
        __Logger = logger;
        __StartupArguments = startupArguments;
        
    }

    public void DataGridRowsSetAutomation(string automationIdPrefix, DataGridRowsPresenter rowsPresenter)
    {
        if (!__StartupArguments.EnableAutomationTool)
        {
            __Logger.LogInformation("Automation tool is disabled");
            return;
        }
        
        if (rowsPresenter != null)
        {
            // Only rows that are visual children of the presenter at call time get an id.
            var rows = rowsPresenter.GetVisualChildren().OfType<DataGridRow>().ToList();
            for (int i = 0; i < rows.Count; i++)
            {
                // Ids are one-based in visual-child order: with prefix "orders", the third row
                // gets "qa_orders_3".
                AutomationProperties.SetAutomationId(rows[i], $"qa_{automationIdPrefix}_{i + 1}");
                __Logger.LogDebug($"Set automation id for row {i + 1}");
            }
            return;
        }
        
        __Logger.LogWarning("RowsPresenter is null");
    }
}
