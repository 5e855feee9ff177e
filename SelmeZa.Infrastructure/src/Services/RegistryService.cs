/*
 * Reads and writes Windows registry data for the application. It finds the current user's
 * Uninstall key through HKEY_USERS using the user's SID, and creates that path one segment at a
 * time when it is missing. It then opens the application's subkey beneath it, and writes the PATH
 * environment value either machine-wide or for the current user. OpenApplicationRegistryKey builds
 * on GetUserUninstallRegistryKey, which falls back to CreateRegistryKeyPath. Each method that
 * returns a RegistryKey hands it to the caller to dispose, and disposes any key it has already
 * opened before rethrowing a failure.
 */
using System;

using Microsoft.Win32;

using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;

namespace SelmeZa.Infrastructure.Services;

[System.Runtime.Versioning.SupportedOSPlatform ( "windows" )]
public class RegistryService : IRegistryService {
    
    /// <summary>
    /// Machine-wide environment variables under HKEY_LOCAL_MACHINE, chosen when isAdmin is true.
    /// </summary>
    private const string ENVIRONMENT_REGISTRY_KEY = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
    
    /// <summary>
    /// Per-user environment variables under HKEY_CURRENT_USER, chosen when isAdmin is false.
    /// </summary>
    private const string USER_ENVIRONMENT_REGISTRY_KEY = @"Environment";
    
    /// <summary>
    /// isWritable is passed straight to OpenSubKey. The parent Uninstall key is disposed by the
    /// using when the method exits, while the returned subkey stays open for the caller to dispose.
    /// </summary>
    public RegistryKey OpenApplicationRegistryKey ( bool isWritable = false ) {

        RegistryKey? applicationSubKey = null;
        
        try {
            using var userApplicationsKey = GetUserUninstallRegistryKey ( );

            applicationSubKey = userApplicationsKey.OpenSubKey ( "SelmeZa", isWritable );

            return applicationSubKey!;

        }
        catch {
            applicationSubKey?.Dispose ( );
            throw;
        }
    }
    
    public RegistryKey GetUserUninstallRegistryKey ( ) {

        RegistryKey? uninstallParentKey = null;
        
        try {
            string? currentUserSid = System.Security.Principal.WindowsIdentity.GetCurrent ( ).User?.Value;

            if ( currentUserSid == null ) throw new Exception ( "Failed to get the SID of the currently logged-in user." );

            // A 64-bit process asks for the 64-bit view explicitly, and any other process uses the
            // default view.
            RegistryView registryViewFlag = Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Default;

            using var userHives = RegistryKey.OpenBaseKey ( RegistryHive.Users, registryViewFlag );

            // Opened writable because missing keys may have to be created beneath this hive.
            using var currentUserHive = userHives.OpenSubKey ( currentUserSid, writable: true );

            if ( currentUserHive == null ) throw new Exception ( "Failed to open the HKEY_USERS hive for the current user." );

            uninstallParentKey = currentUserHive.OpenSubKey ( @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\", writable: true );

            // Creation runs only when the open above returned null, so an existing key is reused
            // as is.
            uninstallParentKey ??= CreateRegistryKeyPath ( currentUserHive, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" ) 
            ?? throw new Exception ( "Failed to create uninstall parent key." );

            return uninstallParentKey;
        }

        catch {
            uninstallParentKey?.Dispose ( );
            throw; 
        }
    }

    public bool TryUpdatePathInRegistry ( string newPath, bool isAdmin ) {
        
        if ( newPath.IsEmpty ( ) ) throw new ArgumentException ( "PATH value cannot be null or empty", nameof ( newPath ) );

        RegistryKey? environmentKey = null;

        var registryKeyPath = isAdmin ? ENVIRONMENT_REGISTRY_KEY : USER_ENVIRONMENT_REGISTRY_KEY;
        
        try {
                                                
            environmentKey = isAdmin ? Registry.LocalMachine.OpenSubKey ( registryKeyPath, writable: true ) :
                Registry.CurrentUser.OpenSubKey ( registryKeyPath, writable: true );
            
            if ( environmentKey == null ) return false;
            
            // ExpandString stores the value as REG_EXPAND_SZ, so references such as %SystemRoot%
            // inside PATH stay expandable.
            environmentKey.SetValue ( "PATH", newPath, RegistryValueKind.ExpandString );
            
            return true;
        } finally {
                // Runs on both return paths and when SetValue throws, so the key handle is
                // released in every case.
                environmentKey?.Dispose();
        }
    }

    private RegistryKey? CreateRegistryKeyPath ( RegistryKey baseKey, string keyPath ) {
        
        // RemoveEmptyEntries drops the empty piece after a trailing backslash, so
        // "SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" yields five segments.
        string[] subKeys = keyPath.Split ( '\\', StringSplitOptions.RemoveEmptyEntries );
        
        RegistryKey? currentKey = baseKey;
        
        RegistryKey? targetKey = null;

        try {
            
            foreach ( var subKeyName in subKeys ) {
            
                var subKey = currentKey.OpenSubKey ( subKeyName, writable: true )
                            ?? currentKey.CreateSubKey ( subKeyName, writable: true );
            
                // baseKey belongs to the caller and is never disposed here. Each intermediate key
                // is closed as soon as its child is open.
                if ( currentKey != baseKey ) currentKey.Dispose ( );

                currentKey = subKey;
            }

            // With no segments the loop is skipped and baseKey itself is returned.
            targetKey = currentKey;

            return targetKey;
            
        } catch {
            
            if ( currentKey != baseKey ) currentKey?.Dispose ( );
            
            targetKey?.Dispose ( );
            
            throw;
        }
    }
}
