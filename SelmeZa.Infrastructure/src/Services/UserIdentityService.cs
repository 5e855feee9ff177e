/*
 * Builds an identifier for the current machine and user once, then caches it in this service
 * instance. GetUserID joins the id from WinSmbios.GetSystemUuid and the current user name with a
 * pipe, hashes the UTF-8 bytes with SHA-1 and converts the digest with ToHexString. Later calls
 * return the cached value. Each input falls back to a fixed placeholder instead of failing, so a
 * value is returned even when the hardware or account lookup fails.
 */
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Infrastructure.Native;
using System.Security.Principal;
using System.Text;

namespace SelmeZa.Infrastructure.Services
{
    internal class UserIdentityService : IUserIdentityService
    {
        /// <summary>
        /// Null until the first GetUserID call computes it, then returned unchanged.
        /// </summary>
        private string? __UserId;
        private readonly IConditionalLogger __Logger;

        public UserIdentityService(IConditionalLogger logger)
        {
            __Logger = logger;
        }

        public string GetUserID()
        {
            if (__UserId.HasText())
            {
                return __UserId!;
            }

            //Read
            string machineDeviceId = GetMachineDeviceId();
            string userName = GetUserName();

            // Example: machine id "A1" and user "bob" give "A1|bob", and the SHA-1 digest of those
            // bytes becomes the id.
            string combined = $"{machineDeviceId}|{userName}";
            try
            {
                __UserId = HashingHelper.ComputeSHA1(Encoding.UTF8.GetBytes(combined)).ToHexString();
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, $"Can't get machine device id. Error => {ex}");
                // If hashing throws, the unhashed machine id followed by "|unknown" is cached
                // instead, so callers still get a non-empty value.
                __UserId = $"{machineDeviceId}|unknown";
            }

            __Logger.Log($"Resolved UUID: {__UserId}");
            return __UserId;
        }

        private string GetMachineDeviceId()
        {
            string? machineId = null;
            try
            {
                machineId = GetMachineDeviceIdFromSmbios();                
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, $"Can't get machine device id.");
            }
            finally
            {
                // Runs in finally, so a thrown lookup and a null or empty result both end as
                // "unknownId".
                if (machineId.IsEmpty())
                    machineId = "unknownId";
            }

            return machineId;
        }

        private static string GetMachineDeviceIdFromSmbios()
        {
            // A null UUID is turned into an exception, so GetMachineDeviceId handles it like any
            // other lookup failure.
            return WinSmbios.GetSystemUuid() ?? throw new SystemException("Machine device id is not found");
        }

        private string GetUserName()
        {
            //1. Standard names
            string userName = Environment.UserName;

            if (userName.HasText())
                return userName;

            //2. Не удалось получить имя => используем другие способы

            //Try get name from Windows
            userName = WindowsIdentity.GetCurrent().Name;
            // Only the Windows identity name has its hyphens replaced by underscores;
            // Environment.UserName is returned as it is.
            if (!userName.IsEmpty())
                return userName.Replace("-", "_");

            //3. No user name could be found
            return $"unknown";
        }
    }
}
