using System;
using System.Security.Cryptography;
using System.Data;
using System.IO;

namespace ZALREBEX.Licencia
{
    /// <summary>
    /// Static helpers that keep one line of text in a file encrypted with Rijndael. The 32-byte key
    /// is derived from a string and the 16-byte IV from a 64-bit value.
    /// </summary>
    static public class HelperLicencias
    {     
        /// <summary>
        /// Encrypt a string to a file
        /// </summary>
        /// <param name="Data">Text to encrypt</param>
        /// <param name="FileName">Name of the file to create</param>
        /// <param name="sKey">ASCII Key</param>
        /// <returns>true if succeded, false otherwise</returns>
        static public bool EncryptTextToFile(String Data, String FileName, String sKey)
        {
            bool bOk = false;

            try
            {

                ulong myIVLong = 14159265359;
                // The IV is chosen from the first '|'-separated field of the data.
                // DecryptTextFromFile chooses it from the entry assembly name instead, so a file
                // only reads back where both choices lead to the same branch.
                if (Data.Split('|')[0] == "ZALREBEX_NAS")
                {
                    myIVLong += 773170850835336958;
                }
                else
                {
                    myIVLong = GetVector();
                }

                // The key is always 32 bytes: the ASCII bytes of sKey, cut at 32 or padded with
                // zero bytes. For example, a 3-character key fills bytes 0-2 and leaves 29 zero
                // bytes.
                byte[] VectorKey = new byte[32];
                byte[] ASCIIVectorKey = System.Text.Encoding.ASCII.GetBytes(sKey);
                int iKeyLength = ASCIIVectorKey.Length;
                if (iKeyLength > 32)
                {
                    iKeyLength = 32;
                }
                System.Buffer.BlockCopy(ASCIIVectorKey, 0, VectorKey, 0, iKeyLength);

                // The 8 bytes of the ulong, in BitConverter's machine byte order, fill both halves
                // of the 16-byte IV.
                byte[] valor = new Byte[16];
                System.Buffer.BlockCopy(BitConverter.GetBytes(myIVLong), 0, valor, 0, 8);
                System.Buffer.BlockCopy(BitConverter.GetBytes(myIVLong), 0, valor, 8, 8);

                // Create and open the file for writing.
                if (File.Exists(FileName))
                {
                    // Any existing file is replaced. CreateNew throws if the file appears again
                    // between the delete and the open.
                    File.Delete(FileName);
                }
                FileStream fs = File.Open(FileName, FileMode.CreateNew);

                // Create a CryptoStream using the FileStream 
                // and the passed key and initialization vector (IV).
                Rijndael RijndaelAlg = Rijndael.Create();

                byte[] key = RijndaelAlg.Key;
                byte[] IV = RijndaelAlg.IV;

                // In write mode, the final padded block is only written when the CryptoStream
                // closes. The writer must therefore close before the crypto stream, and that
                // before the file.
                CryptoStream encStream = new CryptoStream(fs, RijndaelAlg.CreateEncryptor(VectorKey, valor), CryptoStreamMode.Write);

                // Create a StreamWriter using the CryptoStream.
                StreamWriter sw = new StreamWriter(encStream);

                // Write the data to the stream 
                // to encrypt it.
                try
                {
                    // WriteLine adds a line terminator. DecryptTextFromFile returns only the first
                    // line, so Data must not contain line breaks.
                    sw.WriteLine(Data);

                    bOk = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine("An error occurred: {0}", e.Message);
                }
                finally
                {
                    // Close the streams and
                    // close the file.
                    sw.Close();
                    encStream.Close();
                    fs.Close();
                }
            }
            catch (CryptographicException e)
            {
                // Only cryptographic and access errors are caught. A null Data, a bad path or
                // other IO errors reach the caller.
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine("A file error occurred: {0}", e.Message);
            }

            // True only when WriteLine finished without an exception.
            return bOk;

        }  //EncryptTextToFile 

        /// <summary>
        /// Decrypt the file and returns its inner string
        /// </summary>
        /// <param name="FileName">File to open</param>
        /// <param name="sKey">Key for the encryption algorithm (must be the same as the one used when encrypting)</param>
        /// <returns>null if something went wrong, read line otherwise</returns>
        static public string DecryptTextFromFile(String FileName, String sKey)
        {
            // Create or open the specified file. 
            try
            {

                ulong myIVLong = 14159265359;
                if (System.Reflection.Assembly.GetEntryAssembly().GetName().Name == "ZALREBEX_NAS_NetworkAudioStreamer")
                {
                    myIVLong += 773170850835336958;
                }
                else
                {
                    myIVLong = GetVector();
                }
                byte[] VectorKey = new byte[32];
                byte[] ASCIIVectorKey = System.Text.Encoding.ASCII.GetBytes(sKey);
                int iKeyLength = ASCIIVectorKey.Length;
                if (iKeyLength > 32)
                {
                    iKeyLength = 32;
                }
                System.Buffer.BlockCopy(ASCIIVectorKey, 0, VectorKey, 0, iKeyLength);

                byte[] valor = new Byte[16];
                System.Buffer.BlockCopy(BitConverter.GetBytes(myIVLong), 0, valor, 0, 8);
                System.Buffer.BlockCopy(BitConverter.GetBytes(myIVLong), 0, valor, 8, 8);


                // A missing file throws here. The general catch below turns that into a null
                // return.
                FileStream fs = File.Open(FileName, FileMode.Open);

                Rijndael RijndaelAlg = Rijndael.Create();

                // Create a CryptoStream using the FileStream 
                // and the passed key and initialization vector (IV).
                CryptoStream cs = new CryptoStream(fs, RijndaelAlg.CreateDecryptor(VectorKey, valor), CryptoStreamMode.Read);

                // The default Encoding is UTF8.
                StreamReader sr = new StreamReader(cs);

                // Read the stream as a string.
                String val = null;

                // A failed read leaves val null. An error raised while closing reaches the outer
                // catches, which also return null.
                try
                {
                    val = sr.ReadLine();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Close the streams and
                    // close the file.
                    sr.Close();
                    cs.Close();
                    fs.Close();
                }

                return val;

            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine("A file error occurred: {0}", e.Message);
                return null;
            }
        }  //DecryptTextFromFile 

        /// <summary>
        /// Supplies the IV value for every case not handled by the fixed branch.
        /// </summary>
        private static ulong GetVector()
        {
            return SEC2.V1();
        }

    }
}
