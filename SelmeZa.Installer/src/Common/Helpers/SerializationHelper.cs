using System.Text;
using System.Text.Json;

namespace SelmeZa.Common.Helpers{
    public static class SerializationHelper
    {
        /// <summary>
        /// Serializes an object of type T to a byte array by converting it to a JSON string first.
        /// </summary>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>A byte array representing the serialized object.</returns>
        public static byte[] SerializeObjectToByteArray<T>(T obj)
        {
            string jsonString = JsonSerializer.Serialize(obj);
            byte[] byteArray = UTF8Encoding.UTF8.GetBytes(jsonString);

            return byteArray;
        }
    }
}
