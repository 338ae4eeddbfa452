// Stand-in for the NSpeex Speex decoder, which no registry serves: it decodes no Speex. The frames it is
// given are taken as 16-bit little-endian samples, as they are.
namespace NSpeex
{
    public enum BandMode { Narrow, Wide, UltraWide }

    public class SpeexDecoder
    {
        public SpeexDecoder(BandMode mode, bool enhanced) { }

        /// <summary>Writes the samples to outData from outOffset on; returns how many.</summary>
        public int Decode(byte[] inData, int inOffset, int inCount, short[] outData, int outOffset, bool lostFrame)
        {
            int n = inCount / 2;
            for (int i = 0; i < n; i++)
                outData[outOffset + i] = (short)(inData[inOffset + 2 * i] | inData[inOffset + 2 * i + 1] << 8);
            return n;
        }
    }
}
