namespace SReader.Helper
{
    //====================================================================================================
    // CRC-16/CCITT of a packet: poly 0x1021, init 0xFFFF, no reflection, no final xor
    //====================================================================================================
    public static class CRCCalculator
    {
        /// <summary>
        /// The CRC over every byte given, as two bytes, high first.
        /// </summary>
        public static byte[] Cal_CRC16(byte[] bytes)
        {
            ushort crc = 0xFFFF;

            foreach (byte value in bytes)
            {
                crc ^= (ushort)(value << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = ((crc & 0x8000) != 0) ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }

            return new byte[] { (byte)(crc >> 8), (byte)(crc & 0xFF) };
        }
    }
}
