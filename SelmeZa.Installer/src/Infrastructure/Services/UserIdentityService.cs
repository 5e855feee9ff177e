using System;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.Infrastructure.Native;
using System.Security.Principal;
using System.Text;

namespace SelmeZa.Infrastructure.Services
{
    /// <summary>
    /// The ID is cached after the first call, so later changes to the machine ID or user name are
    /// not picked up.
    /// </summary>
    class UserIdentityService(IConditionalLogger logger) : IUserIdentityService
    {
        private string __UserId;
        private readonly IConditionalLogger __Logger = logger;

        #region Public Methods

        /// <summary>
        /// Retrieves the user's UUID based on their machine's device ID and user information.
        /// </summary>
        /// <remarks>
        /// If the UUID is already cached, it returns the cached value. Otherwise, it computes the UUID by
        /// combining the machine device ID and the user name, then applies the SHA-1 hashing algorithm.
        /// If there is an error during this process, it resorts to a simple concatenation and marker inclusion method.
        /// </remarks>
        /// <returns>
        /// The resolved UUID of the user as a string.
        /// </returns>
        public string GetUserID()
        {
            if (__UserId.HasText())
                return __UserId;

            string machineDeviceId = GetMachineDeviceId();
            string userName = GetUserName();
            // For example, "ID|alice" is hashed with SHA-1, giving a 20-byte digest as hex.
            string uniqueKey = machineDeviceId + "|" + userName;

            try
            {
                __UserId = HashingHelper.ComputeSHA1(Encoding.UTF8.GetBytes(uniqueKey)).ToHexString();
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, $"Can't get machine device id. Error => {ex}");

                // This fallback is not hashed, so the raw machine ID appears in the result and in
                // the log below.
                __UserId = machineDeviceId + "|unknown";
            }

            __Logger.Log("Resolved UUID: " + __UserId);

            return __UserId;
        }

        #endregion

        #region Private Methods

        private string GetMachineDeviceId()
        {
            string returnedValue = null;

            try
            {
                returnedValue = GetMachineDeviceIdFromSmbios();
            }
            catch (Exception ex)
            {
                __Logger.LogError(ex, "Can't get machine device id.");
            }
            finally
            {
                // Runs after both a null result and an exception, so the ID is never empty.
                if (returnedValue.IsEmpty())
                    returnedValue = "unknownId";
            }

            return returnedValue;
        }

        private static string GetMachineDeviceIdFromSmbios()
        {
            // A null from the parser becomes an exception here, and GetMachineDeviceId catches it.
            return WinSmbios.GetSystemUuid()
                                ?? throw new SystemException("Machine device id is not found");
        }

        private string GetUserName()
        {
            string user = Environment.UserName;

            // Hyphens are replaced only in the WindowsIdentity fallback, never in
            // Environment.UserName.
            if (user.HasText())
                return user;

            user = WindowsIdentity.GetCurrent().Name;

            if (!user.IsEmpty())
                return user.Replace("-", "_");

            return "unknown";
        }
        #endregion
    }
}
