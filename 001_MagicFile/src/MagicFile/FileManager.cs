/*
 * Saves, loads and deletes files under a caller-supplied folder, returning an IResponse with a
 * success flag, a message and, on reads, the content. Two flags fixed at construction pick one of
 * three formats: text mode writes and reads non-empty lines, encrypted mode stores AES output as
 * raw bytes, and plain mode stores UTF-8 bytes. Every method builds the target as path + "\" +
 * name + "." + ext, so "C:\data", "log", "txt" gives "C:\data\log.txt". The text branch also keeps
 * the last written or read lines in a shared field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Hosting;
using MagicCrypto;
using MagicResponse;

namespace MagicFile
{
    public interface IFileManager
    {
        string getBasePath();
        IResponse write(string path, string name, string ext, string body);
        IResponse read(string path, string name, string ext);
        IResponse erase(string path, string name, string ext);
    }

    public class FileManager : IFileManager
    {
        /// <summary>
        /// Encrypted selects the AES format and TextFile the line format; a text-mode instance
        /// never encrypts.
        /// </summary>
        private bool Encrypted, TextFile;
        private ICrypto Crypto;
        private IList<string> TextFileLines;

        /// <summary>
        /// Splits on each character of Environment.NewLine separately and drops empty pieces, so
        /// "a\r\n\r\nb" becomes ["a","b"]: blank lines are lost and line endings are normalised by
        /// the writer.
        /// </summary>
        private IList<string> GeneraLinee(string body)
        {
            IList<string> Lista = new List<string>();
            foreach (string part in body.Split(Environment.NewLine.ToCharArray()))
            {
                if (part != "")
                {
                    Lista.Add(part);
                }
            }
            return Lista;
        }

        private string sharedSecret = "<SHARED_SECRET>";

        public FileManager()
        {
            Encrypted = true;
            TextFile = false;
            Crypto = new Crypto();
        }

        /// <summary>
        /// Text mode wins over encryption: Encrypted is cleared after Crypto may already have been
        /// created, so write and read take the line branch.
        /// </summary>
        public FileManager(bool Encripted, bool TextFile)
        {
            this.Encrypted = Encripted;
            this.TextFile = TextFile;
            if (Encrypted)
            {
                Crypto = new Crypto();
            }
            if (TextFile)
            {
                Encrypted = false;
            }
            TextFileLines = new List<string>();
        }

        public string getBasePath()
        {
            return HostingEnvironment.MapPath("~/");
        }

        /// <summary>
        /// Empty or null name, ext or body throw instead of producing a failed response.
        /// </summary>
        public IResponse write(string path, string name, string ext, string body)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name can't be null");
            }
            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentNullException("ext name can't be null");
            }
            if (string.IsNullOrEmpty(body))
            {
                throw new ArgumentNullException("body name can't be null");
            }
            IResponse Risposta = new Response();
            if (TextFile)
            {
                TextFileLines = GeneraLinee(body);

                //scrittura su file a partire da uno stream di testo
                using (StreamWriter scrittore = new StreamWriter(path + @"\" + name + "." + ext))
                {
                    try
                    {
                        foreach (string riga in TextFileLines)
                        {
                            scrittore.WriteLine(riga);
                        }
                        Risposta.Assign(true, "File correctly saved");
                    }
                    catch (Exception ex)
                    {
                        Risposta.Assign(false, "Error :file saving failed -> " + ex.Message);
                    }
                    finally
                    {
                        scrittore.Close();
                    }
                }
                return Risposta;
            }

            // The ciphertext must be a Base64 string: it is decoded into raw bytes before writing,
            // and read re-encodes those bytes to Base64 before decrypting, so both sides must use
            // the same format.
            string secret_msg = Encrypted ? Crypto.EncryptStringAES(body, sharedSecret) : body;

            byte[] info = Encrypted ? Convert.FromBase64String(secret_msg) : Encoding.UTF8.GetBytes(secret_msg);

            //scrittura su file a partire da uno stream binario
            using (FileStream fs = File.Create(path + @"\" + name + "." + ext))
            {
                try
                {
                    fs.Write(info, 0, info.Length);
                    Risposta.Assign(true, "File correctly saved");
                }
                catch (Exception ex)
                {
                    Risposta.Assign(false, "Error :file saving failed -> " + ex.Message);
                }
                finally
                {
                    fs.Close();
                }
            }
            return Risposta;
        }

        /// <summary>
        /// Text mode returns the non-empty lines as the response payload, while the binary modes
        /// return one string, so callers must know which mode produced the response.
        /// </summary>
        public IResponse read(string path, string name, string ext)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name can't be null");
            }
            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentNullException("ext can't be null");
            }
            IResponse Risposta = new Response();
            string body = string.Empty;
            byte[] info;
            FileStream fs;
            if (TextFile)
            {
                // The outer catch handles a failure to open the file, such as a missing file, and
                // the inner one handles failures while reading it.
                try
                {
                    using (StreamReader lettore = new StreamReader(path + @"\" + name + "." + ext))
                    {
                        try
                        {
                            body = lettore.ReadToEnd();
                            TextFileLines = GeneraLinee(body);
                            Risposta.Assign(true, "file " + path + @"\" + name + "." + ext + " correctly reading", TextFileLines);
                        }
                        catch (Exception ex)
                        {
                            Risposta.Assign(false, "error reading file: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Risposta.Assign(false, "error reading file: " + ex.Message);
                }
                return Risposta;
            }
            try
            {
                fs = new FileStream(path + @"\" + name + "." + ext, FileMode.Open);
                // This success message is replaced by "data ready" below, or by the error if
                // conversion or decryption throws.
                Risposta.Assign(true, "file " + path + @"\" + name + "." + ext + " correctly reading");
                info = new byte[fs.Length];
                // The cast to int bounds the buffer length, so this read path is meant for files
                // under 2 GB.
                fs.Read(info, 0, (int)fs.Length);
                fs.Close();

                string secret_msg = Encrypted ? Convert.ToBase64String(info) : Encoding.UTF8.GetString(info);
                body = Encrypted ? Crypto.DecryptStringAES(secret_msg, sharedSecret) : secret_msg;
                Risposta.Assign(true, "data ready", body);
            }
            catch (Exception ex)
            {
                Risposta.Assign(false, "error reading file: " + ex.Message);
            }
            return Risposta;
        }

        public IResponse erase(string path, string name, string ext)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name can't be null");
            }
            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentNullException("ext can't be null");
            }
            IResponse Risposta = new Response();
            try
            {
                // File.Delete does not throw when the file is absent, so erasing a missing file
                // still reports success.
                File.Delete(path + @"\" + name + "." + ext);
                Risposta.Assign(true, "file correctly erased");
            }
            catch (Exception ex)
            {
                Risposta.Assign(false, "Error erasing file : " + ex.Message);
            }
            return Risposta;
        }
    }
}
