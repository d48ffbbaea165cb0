// Stand-in for the third-party Scrambls encryption tool (scrambls.exe; not in this tree, its cloud
// key service neither). As ScramblsFileEncryptor runs it:
//   scrambls.exe /q 3 "<file>"          encrypts the file to "<file>.scb" beside it
//   scrambls.exe /q /f /s 3 "<list>"    encrypts each file the list names (UTF-16, one path a line)
// The cipher is AES-256-CBC under the user's own key, made on first use in the user's application
// data folder (Scrambls/key); an .scb file holds "SCB1", the 16-byte IV and the ciphertext. The exit
// code is the tool's: 0 success, 5 incorrect parameter, 6 read failed, 7 file not found, 10 unknown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Caltavex.Stubs
{
    public static class Scrambls
    {
        public const int SUCCESS = 0;
        public const int ERR_INCORRECT_PARAM = 5;
        public const int ERR_READ_FILE_FAILED = 6;
        public const int ERR_FILE_NOT_FOUND = 7;
        public const int ERR_UNKNOWN_ERROR = 10;

        public const string Extension = ".scb";
        private static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("SCB1");

        public static int Main(string[] args)
        {
            bool list = false;
            List<string> operands = new List<string>();
            foreach (string arg in args)
            {
                if (arg == "/f")
                {
                    list = true;
                }
                else if (arg != "/q" && arg != "/s")
                {
                    operands.Add(arg);
                }
            }
            // <group> <path>
            int group;
            if (operands.Count != 2 || !int.TryParse(operands[0], out group))
            {
                Console.Error.WriteLine("Usage: scrambls.exe [/q] [/f] [/s] <group> <file or list file>");
                return ERR_INCORRECT_PARAM;
            }
            try
            {
                if (!File.Exists(operands[1]))
                {
                    return ERR_FILE_NOT_FOUND;
                }
                string[] files = list ? File.ReadAllLines(operands[1], Encoding.Unicode) : new string[] { operands[1] };
                byte[] key = GetKey_();
                foreach (string file in files)
                {
                    if (file.Length == 0)
                    {
                        continue;
                    }
                    if (!File.Exists(file))
                    {
                        return ERR_FILE_NOT_FOUND;
                    }
                    Encrypt_(file, file + Extension, key);
                }
                return SUCCESS;
            }
            catch (IOException e)
            {
                Console.Error.WriteLine(e.Message);
                return ERR_READ_FILE_FAILED;
            }
            catch (UnauthorizedAccessException e)
            {
                Console.Error.WriteLine(e.Message);
                return ERR_READ_FILE_FAILED;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return ERR_UNKNOWN_ERROR;
            }
        }

        private static void Encrypt_(string inPath, string outPath, byte[] key)
        {
            byte[] plain = File.ReadAllBytes(inPath);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (FileStream output = new FileStream(outPath, FileMode.Create, FileAccess.Write))
                {
                    output.Write(MAGIC, 0, MAGIC.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(plain, 0, plain.Length);
                    }
                }
            }
        }

        /// <summary>The user's 256-bit key, made the first time.</summary>
        private static byte[] GetKey_()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Scrambls");
            string path = Path.Combine(folder, "key");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(folder);
                byte[] key = new byte[32];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(key);
                }
                File.WriteAllBytes(path, key);
            }
            return File.ReadAllBytes(path);
        }
    }
}
