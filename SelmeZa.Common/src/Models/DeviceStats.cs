/*
 * Holds one snapshot of device statistics: the last task, a count per process type, and average
 * read and write speeds. Each value can be set only during object initialization, through init
 * accessors that write readonly fields, and stays at its default if omitted.
 */
using System.Collections.Generic;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Common.Models;

public sealed record DeviceStats
{
    private readonly ProcessEntity _lastTask;
    /// <summary>
    /// The init accessor stores this reference as given, so the record does not stop later changes
    /// to the dictionary's contents.
    /// </summary>
    private readonly IDictionary<ProcessType, int> _processesCounts;
    private readonly long _averageReadSpeed;
    private readonly long _averageWriteSpeed;

    public ProcessEntity LastTask
    {
        get => _lastTask;
        init => _lastTask = value;
    }
    
    public IDictionary<ProcessType, int> ProcessesCounts
    {
        get => _processesCounts; 
        init => _processesCounts = value; 
    }
    
    public long AverageReadSpeed
    {
        get => _averageReadSpeed;
        init => _averageReadSpeed = value;
    }
    
    public long AverageWriteSpeed
    {
        get => _averageWriteSpeed;
        init => _averageWriteSpeed = value;
    }
}
