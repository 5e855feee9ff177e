using SelmeZa.Domain.Entities.UserInteraction;

namespace SelmeZa.Common.Interfaces
{
    public interface IClient
    {
        UserAnswer Request(UserRequestModel request);
        void Notify(NotifyRequest request);
        void Message(MessageType type, string message);
        string RequestInput(string prompt, bool secure);

        /// <summary>
        /// 同步操作，本操作會先啟動一個背景任務，然後顯示一個進度條，直到背景任務完成
        /// </summary>
        /// <param name="parameter"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        bool Loading<T>(LoadingParameter<T> parameter)
        {
            // The default blocks the caller until BackgroundTask finishes and shows no progress. A
            // faulted task rethrows here, and completion always returns true.
            parameter.BackgroundTask.GetAwaiter().GetResult();
            return true;
        }
    }

    /// <summary>
    /// None Interaction client and does nothing. Not support for request user response
    /// It is used as placeholder when client is unset. Notify/Message just do nothing and Request will throw exception.
    /// </summary>
    public class NoneClient : IClient
    {
        public UserAnswer Request(UserRequestModel request)
        {
            // Unlike the other members, Request always fails because no answer can be produced.
            // RequestInput instead returns an empty string.
            throw new Exception("Request is not supported when client unset");
        }

        public void Notify(NotifyRequest request)
        {
        }

        public void Message(MessageType type, string message)
        {
        }

        public string RequestInput(string prompt, bool secure)
        {
            return string.Empty;
        }
    }
}
