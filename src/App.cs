using System;
using System.Security.Cryptography;
using System.Text;
using CleaningManager.BaseClasses;
using CleaningManager.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace CleaningManager
{
    public class App : Application
    {
        public static MainPage mp;
        public static home ip;

        // The office server decrypts the (enc) parameters with the same key and IV.
        static readonly byte[] m_Key = Encoding.ASCII.GetBytes("CleaningManagerInspectionKey2024");
        static readonly byte[] m_IV = Encoding.ASCII.GetBytes("CleaningManagerI");

        public App()
        {
            MainPage = new MainPage();
        }

        /// <summary>
        /// AES (CBC, PKCS7) written as upper-case hex, so the result is safe in a URL. Null is taken as "".
        /// </summary>
        public static string Encrypt(string szIn)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(m_Key, m_IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(szIn ?? "");
                return BitConverter.ToString(enc.TransformFinalBlock(data, 0, data.Length)).Replace("-", "");
            }
        }
    }

    public class FailData
    {
    }

    public class EmailQueue
    {
        public string To;
        public string Status;
        public string Subject;
        public string Body;
        public DateTime Date;
    }
}
