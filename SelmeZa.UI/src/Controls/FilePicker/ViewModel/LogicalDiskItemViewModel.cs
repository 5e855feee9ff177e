/*
 * Turns a DriveInfo into the text a drive list shows: the root path, a label with the drive
 * letter, free and total size, the drive type name and a bracketed tag. Readiness is checked
 * before reading anything that needs mounted media. An unready drive, or one the caller flags as
 * inaccessible, gets a Not Ready name and no sizes. Size reads that throw fall back to Size
 * unknown.
 */
using System;
using System.IO;


namespace SelmeZa.UI.Controls.FilePicker.ViewModel
{
    public class LogicalDiskItemViewModel
    {
        public string RootPath { get; }
        public string DisplayName { get; }
        public string SizeInfo { get; }
        public string DriveType { get; }
        public string DriveIcon { get; }
        public bool IsAccessible { get; }
        
        public LogicalDiskItemViewModel(DriveInfo driveInfo, bool isAccessible = true)
        {
            IsAccessible = isAccessible;
            RootPath = driveInfo.RootDirectory.FullName;
            
            // Format drive type
            var driveTypeEnum = driveInfo.DriveType;
            string driveType = driveTypeEnum.ToString();
            DriveType = driveType;
            
            // VolumeLabel and the size properties throw on an unready drive, so they are read only
            // when the caller's flag and IsReady both hold.
            if (isAccessible && driveInfo.IsReady)
            {
                // Create display name: "Local Disk (C:)" or similar
                DisplayName = string.IsNullOrEmpty(driveInfo.VolumeLabel) 
                    ? $"Drive ({driveInfo.Name.TrimEnd('\\', '/')})"
                    : $"{driveInfo.VolumeLabel} ({driveInfo.Name.TrimEnd('\\', '/')})";
                
                // Calculate size info
                try
                {
                    var totalSize = SelmeZa.Common.SizeHelper.ByteSizeToString(driveInfo.TotalSize, 0);
                    var freeSpace = SelmeZa.Common.SizeHelper.ByteSizeToString(driveInfo.TotalFreeSpace, 0);
                    // Both values are already strings, so the F1 format leaves them exactly as
                    // SizeHelper produced them.
                    SizeInfo = $"{freeSpace:F1} free of {totalSize:F1}";
                }
                catch 
                {
                    SizeInfo = "Size unknown";
                }
            }
            else
            {
                DisplayName = $"Drive ({driveInfo.Name.TrimEnd('\\', '/')}) - Not Ready";
                SizeInfo = "Not accessible";
            }
            
            // Set icon based on drive type
            DriveIcon = DriveType switch
            {
                "Fixed" => "[HDD]",
                "Removable" => "[USB]",
                "Network" => "[NET]",
                "CDRom" => "[CD]",
                "Ram" => "[RAM]",
                _ => "[DRV]"
            };
        }
        
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
