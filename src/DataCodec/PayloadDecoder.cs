/*
 * Turns a framed byte stream back into its payload: a leading flag byte says whether the rest is
 * DES-encrypted (bit 1), deflate-compressed (bit 2), both, or neither. Decryption runs first and
 * feeds its output into inflation, and whichever stage ran last supplies the returned bytes. With
 * neither bit set, the unread rest of the stream is returned as is. Both working buffers are
 * static and reused across calls, so every call runs under one lock and rewinds them before
 * writing.
 */
using System;
using System.IO;
namespace DataCodec;
internal class PayloadDecoder
{
    /// <summary>
    /// Created on the first encrypted payload and kept for later calls, sized from
    /// _decryptedCapacity or the input length.
    /// </summary>
    private static MemoryStream _decryptedStream;
    private static MemoryStream _inflatedStream;
    private static object _syncRoot;
    /// <summary>
    /// int.MaxValue marks no preset capacity, so the first decryption buffer is sized to the whole
    /// input stream length instead.
    /// </summary>
    private static int _decryptedCapacity;
    /// <summary>
    /// int.MinValue marks no preset capacity, so the first inflation buffer is sized to twice its
    /// input length instead.
    /// </summary>
    private static int _inflatedCapacity;
    static PayloadDecoder()
    {
        _decryptedCapacity = int.MaxValue;
        _inflatedCapacity = int.MinValue;
        _decryptedStream = null;
        _inflatedStream = null;
        _syncRoot = new object();
    }

    public PayloadDecoder()
    {
    }

    internal static byte[] DecodePayload(Stream stream)
    {
        // Keeps concurrent callers from writing into the shared static buffers at the same time.
        lock (_syncRoot)
        {
            Stream inputStream = stream;
            MemoryStream memoryStream = null;
            // Only bits 1 and 2 of this first byte are tested, and any other bits are ignored.
            byte b = (byte)stream.ReadByte();
            if ((b & 1) != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider dESCryptoServiceProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
                // After the flag byte the header holds an 8-byte IV and then an 8-byte key,
                // matching the DES block and key sizes.
                byte[] array = new byte[8];
                stream.Read(array, 0, 8);
                dESCryptoServiceProvider.IV = array;
                byte[] array2 = new byte[8];
                stream.Read(array2, 0, 8);
                bool flag = true;
                byte[] array3 = array2;
                foreach (byte b2 in array3)
                {
                    if (b2 != 0)
                    {
                        flag = false;
                        break;
                    }
                }
                // An all-zero key in the header means the key is taken from the executing
                // assembly's public key token instead.
                if (flag)
                {
                    array2 = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
                }
                dESCryptoServiceProvider.Key = array2;
                if (_decryptedStream == null)
                {
                    if (_decryptedCapacity < int.MaxValue)
                    {
                        _decryptedStream = new MemoryStream(_decryptedCapacity);
                    }
                    else
                    {
                        _decryptedStream = new MemoryStream((int)stream.Length);
                    }
                }
                // Rewinding lets the reused buffer be overwritten from the start.
                _decryptedStream.Position = 0L;
                System.Security.Cryptography.ICryptoTransform cryptoTransform = dESCryptoServiceProvider.CreateDecryptor();
                int inputBlockSize = cryptoTransform.InputBlockSize;
                byte[] array4 = new byte[cryptoTransform.OutputBlockSize];
                byte[] array5 = new byte[cryptoTransform.InputBlockSize];
                long num = stream.Position;
                // Every block but the last goes through TransformBlock, so the final 1 to 8 bytes
                // reach TransformFinalBlock, which strips the padding. For example, with length 41
                // the header ends at 17, the blocks at 17 and 25 are transformed, and at 33 the
                // test 41 < 41 fails, so the last 8 bytes go to the final call.
                while (num + inputBlockSize < stream.Length)
                {
                    stream.Read(array5, 0, inputBlockSize);
                    int count = cryptoTransform.TransformBlock(array5, 0, inputBlockSize, array4, 0);
                    _decryptedStream.Write(array4, 0, count);
                    num += inputBlockSize;
                }
                stream.Read(array5, 0, (int)(stream.Length - num));
                byte[] array6 = cryptoTransform.TransformFinalBlock(array5, 0, (int)(stream.Length - num));
                _decryptedStream.Write(array6, 0, array6.Length);
                // The decrypted buffer becomes both the input for inflation and the provisional
                // result.
                inputStream = _decryptedStream;
                inputStream.Position = 0L;
                memoryStream = _decryptedStream;
            }
            if ((b & 2) != 0)
            {
                try
                {
                    if (_inflatedStream == null)
                    {
                        if (_inflatedCapacity > int.MinValue)
                        {
                            _inflatedStream = new MemoryStream(_inflatedCapacity);
                        }
                        else
                        {
                            // The doubled size is only a starting capacity, because MemoryStream
                            // grows as more is written.
                            _inflatedStream = new MemoryStream((int)inputStream.Length * 2);
                        }
                    }
                    _inflatedStream.Position = 0L;
                    System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(inputStream, System.IO.Compression.CompressionMode.Decompress);
                    int num2 = 1000;
                    byte[] buffer = new byte[num2];
                    int num3;
                    // Reading stops at the first read that returns fewer than 1000 bytes, which is
                    // taken as the end of the compressed data.
                    do
                    {
                        num3 = deflateStream.Read(buffer, 0, num2);
                        if (num3 > 0)
                        {
                            _inflatedStream.Write(buffer, 0, num3);
                        }
                    }
                    while (num3 >= num2);
                    // memoryStream is set only after inflation completes. If inflation throws, it
                    // keeps its earlier value, so the decrypted bytes or the unread input are
                    // returned.
                    memoryStream = _inflatedStream;
                }
                catch (Exception)
                {
                }
            }
            if (memoryStream != null)
            {
                // ToArray copies the buffer's whole contents, whatever its Position.
                return memoryStream.ToArray();
            }
            byte[] array7 = new byte[stream.Length - stream.Position];
            stream.Read(array7, 0, array7.Length);
            return array7;
        }
    }
}
