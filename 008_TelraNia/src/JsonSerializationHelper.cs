/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, so member names come
 * from the DataContract and DataMember attributes on the type.
 */
using System.Runtime.Serialization.Json;
using System.Text;

namespace TelraNia
{
    public static class JsonSerializationHelper
    {
        public static string SerializeToJson<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                // Writing leaves the stream at its end, so it is rewound to zero; without this the
                // reader would return an empty string.
                stream.Position = 0;
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static T DeserializeFromJson<T>(string json)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
