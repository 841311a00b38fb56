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
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream); }
        public void Write(float value) => writer.Write(value);
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
        public float ReadSingle() => reader.ReadSingle();
    }
}
