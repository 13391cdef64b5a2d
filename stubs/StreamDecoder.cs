// Stand-in for StreamDecoder of the maker's library Attocube.Net.Streaming.
using System;

namespace Attocube.Net.Streaming
{
    public static class StreamDecoder
    {
        /// <summary>
        /// Decodes packetCount whole packets starting at offset into
        /// data[channel][packetIndex * samplesPerPacket + sampleIndex]. A packet is an 8-byte prefix,
        /// then per channel its first sample as a 64-bit integer and each further sample as a 32-bit
        /// difference to the one before it, all little-endian.
        /// </summary>
        public static void Decode(byte[] packet, int offset, int packetCount, int samplesPerPacket, long[][] data)
        {
            var position = offset;
            for (int p = 0; p < packetCount; p++)
            {
                position += 8;
                foreach (var channel in data)
                {
                    var index = p * samplesPerPacket;
                    var value = BitConverter.ToInt64(packet, position);
                    position += 8;
                    channel[index] = value;
                    for (int s = 1; s < samplesPerPacket; s++)
                    {
                        value += BitConverter.ToInt32(packet, position);
                        position += 4;
                        channel[index + s] = value;
                    }
                }
            }
        }
    }
}
