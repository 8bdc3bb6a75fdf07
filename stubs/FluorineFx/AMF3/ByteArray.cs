// Stand-in for FluorineFx's AMF3 ByteArray (FluorineFx is not served): a byte buffer passed to and from
// remoting services.
using System;
using System.IO;

namespace FluorineFx.AMF3
{
    public class ByteArray
    {
        private MemoryStream m_Stream;

        public ByteArray() { m_Stream = new MemoryStream(); }

        public byte[] ToArray() { return m_Stream.ToArray(); }

        /// <summary>Writes Length bytes of Bytes from Offset at the current position.</summary>
        public void WriteBytes(byte[] Bytes, int Offset, int Length) { m_Stream.Write(Bytes, Offset, Length); }
    }
}
