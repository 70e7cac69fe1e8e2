/*
 * Small utilities used by the login code. They cover delayed callbacks and UI-thread dispatch, a
 * self-closing tip window built on the delay, and Base64-to-image decoding. They also provide
 * passphrase-keyed AES text encryption and string reads and writes under a registry hive.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace DalviTra
{
    /// <summary>
    /// 延时执行
    /// </summary>
    public static class TimerHelper
    {
        /// <summary>
        /// ms 毫秒后执行一次 action，回到调用方（UI）线程
        /// </summary>
        public static async void Deley(int ms, Action action)
        {
            // This is async void, so the call returns at this await and the caller can neither
            // wait for nor catch anything. The action then runs on the captured synchronization
            // context: the UI thread when called from it, otherwise a thread pool thread.
            await Task.Delay(ms);
            action();
        }
    }

    public static class DispatcherHelper
    {
        /// <summary>
        /// 在应用的 UI 线程上异步执行
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            // Needs a running WPF Application; outside one, Application.Current is null.
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }

    public static class TipManager
    {
        /// <summary>
        /// 显示一条短暂提示，2 秒后自动关闭
        /// </summary>
        public static void Tips(string message)
        {
            Window tip = new Window
            {
                Content = new TextBlock { Text = message, Margin = new Thickness(16, 8, 16, 8) },
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true
            };
            // ShowActivated false keeps focus in the current window. The close is scheduled on the
            // calling thread's context, so call this from the UI thread that will own the tip.
            tip.Show();
            TimerHelper.Deley(2000, tip.Close);
        }
    }

    public static class ImageConvertHelper
    {
        /// <summary>
        /// Base64 图片转 BitmapImage
        /// </summary>
        public static BitmapImage Base64ToBitmapImage(string base64)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole stream during EndInit, so the image no longer depends on
            // the MemoryStream, and Freeze then lets other threads use it. Invalid Base64 throws
            // from Convert, and bytes that are not an image throw from EndInit.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(Convert.FromBase64String(base64));
            image.EndInit();
            image.Freeze();
            return image;
        }
    }

    /// <summary>
    /// AES 加解密：密钥取 key 的 SHA-256，密文为 Base64(IV + 密文)
    /// </summary>
    public static class DataHelper
    {
        public static string AesEncrypt(string text, string key)
        {
            using (Aes aes = Aes.Create())
            {
                // SHA-256 turns any passphrase into 32 bytes, which gives AES-256. Aes.Create
                // supplies a random IV, so encrypting the same text twice gives different output.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                // The output is the 16 IV bytes followed by the CBC ciphertext with PKCS7 padding,
                // and AesDecrypt splits it at byte 16. For example, a 5-byte text pads to 16
                // bytes, giving 32 bytes in total, or 44 Base64 characters.
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// 解密，无法解密时返回 null
        /// </summary>
        public static string AesDecrypt(string cipher, string key)
        {
            try
            {
                byte[] data = Convert.FromBase64String(cipher);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                    // Any exception gives null, such as invalid Base64, input shorter than 16
                    // bytes, or a padding failure under another key. Another key can still pass
                    // the padding check and yield unrelated text.
                    return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public enum RegKey
    {
        HKEY_CURRENT_USER = (int)RegistryHive.CurrentUser
    }

    /// <summary>
    /// 注册表读写
    /// </summary>
    public static class RegHelper
    {
        /// <summary>
        /// 读取值，不存在或没有注册表时返回 null
        /// </summary>
        public static string RegRead(RegKey root, string subKey, string name)
        {
            try
            {
                // Only PlatformNotSupportedException is caught. A missing subkey gives null from
                // OpenSubKey and a missing value gives null from GetValue; both pass through the
                // null-conditional operators.
                using (RegistryKey key = RegistryKey.OpenBaseKey((RegistryHive)root, RegistryView.Default).OpenSubKey(subKey))
                {
                    return key?.GetValue(name)?.ToString();
                }
            }
            catch (PlatformNotSupportedException)
            {
                return null;
            }
        }

        public static void RegEdit(RegKey root, string subKey, string name, string value)
        {
            // CreateSubKey opens the key for writing, or creates it if absent; a string value is
            // stored as REG_SZ.
            using (RegistryKey key = RegistryKey.OpenBaseKey((RegistryHive)root, RegistryView.Default).CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
