/*
 * Grows a list of bytes one at a time or by array. GetByteArray returns a new array of everything
 * appended so far and can be called again later, as the frame builders do to take a CRC before
 * appending it.
 */
using System.Collections.Generic;

namespace SReader.Helper
{
    //====================================================================================================
    // Collects the bytes of a packet
    //====================================================================================================
    public class ByteBuilder
    {
        private readonly List<byte> m_bytes = new List<byte>();

        public void Append(byte value)
        {
            m_bytes.Add(value);
        }

        public void Append(byte[] values)
        {
            m_bytes.AddRange(values);
        }

        public byte[] GetByteArray()
        {
            return m_bytes.ToArray();
        }
    }
}
