/*
 * Encrypts and decrypts byte arrays of any length with RSA by splitting them into blocks.
 * Transform loads the XML key, reads the input in fixed-size chunks, applies the per-block
 * operation and concatenates the results. GenerateKeyPair produces the XML key strings; the public
 * one is enough for Encrypt, while Decrypt needs the private one.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace One.Foundation {

    public static class RsaUtility {

        const int KeySize = 2048;

        /// <summary>
        /// 245 is the 256-byte modulus of a 2048-bit key minus 11 bytes of PKCS#1 v1.5 padding,
        /// which is the largest plaintext per block.
        /// </summary>
        const int DataBlockSize = 245;

        public static void GenerateKeyPair(out string privateKey, out string publicKey) {
            using (var rsp = new RSACryptoServiceProvider(KeySize)) {
                publicKey = rsp.ToXmlString(false);
                privateKey = rsp.ToXmlString(true);
            }
        }

        public static byte[] Encrypt(string key, byte[] data) {
            return Transform(key, data, DataBlockSize, (rsa, block) => rsa.Encrypt(block, false));
        }

        public static byte[] Decrypt(string key, byte[] data) {
            // Every encrypted block is exactly 256 bytes, so ciphertext is read back in
            // 2048/8-byte chunks. For example, 300 bytes of plaintext encrypt as blocks of 245 and
            // 55 bytes, giving 512 bytes of output.
            return Transform(key, data, KeySize / 8, (rsa, block) => rsa.Decrypt(block, false));
        }

        static byte[] Transform(string key, byte[] data, int dataBlockSize, Func<RSACryptoServiceProvider, byte[], byte[]> transform) {
            if (data == null) throw new ArgumentNullException(nameof(data));
            using (var rsa = new RSACryptoServiceProvider()) {
                rsa.FromXmlString(key);
                using (var input = new MemoryStream(data)) {
                    var buffer = new byte[dataBlockSize];
                    using (var output = new MemoryStream()) {
                        while (true) {
                            var blockSize = input.Read(buffer, 0, buffer.Length);
                            if (blockSize == 0) break;
                            // The final chunk may be short, so only the bytes actually read are
                            // copied.
                            var block = new byte[blockSize];
                            Buffer.BlockCopy(buffer, 0, block, 0, blockSize);
                            var outputBlock = transform(rsa, block);
                            output.Write(outputBlock, 0, outputBlock.Length);
                        }
                        return output.ToArray();
                    }
                }
            }
        }

    }
}
