/*
 * Contract for a Data Matrix encoding step working on a shared context.
 */
namespace ZXing.Datamatrix.Encoder
{
    internal interface Encoder_byZ
    {
        void encode(EncoderContext_byZ context);
        int EncodingMode { get; }
    }
}
