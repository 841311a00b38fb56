// Stand-in for Unity's UnityEngine.Networking (UNet): one host, so NetworkServer.active is true;
// NetworkWriter/NetworkReader round-trip the values written; NetworkIdentity and
// NetworkBehaviour are plain components.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active = true;
    }

    public class NetworkIdentity : MonoBehaviour { }
    public class NetworkBehaviour : MonoBehaviour { }

    public class NetworkWriter
    {
        internal readonly MemoryStream stream = new MemoryStream();
        public void Write(float value) => new BinaryWriter(stream).Write(value);
    }

    /// <summary>Reads back what a writer wrote, in order.</summary>
    public class NetworkReader
    {
        private readonly BinaryReader reader;
        internal NetworkReader(NetworkWriter writer) { reader = new BinaryReader(new MemoryStream(writer.stream.ToArray())); }
        public float ReadSingle() => reader.ReadSingle();
    }
}
