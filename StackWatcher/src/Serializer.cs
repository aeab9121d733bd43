using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace StackWatcher
{
    /// <summary>
    /// Saves and loads a [Serializable] object with the BinaryFormatter, which also writes the
    /// TimeSpans and Uris that XmlSerializer can't.
    /// </summary>
    public class Serializer<T>
    {
        public void SerializeObject(string path, T obj)
        {
            using (FileStream stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        public T DeSerializeObject(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
