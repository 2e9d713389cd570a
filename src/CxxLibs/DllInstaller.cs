/*
 * Copies the embedded native library, as a file, into the folder of the assembly holding
 * CxxCalcApi, so the DllImport calls can load it by bare file name. The static flag makes calls
 * after the first one return without touching the disk, and the lock keeps the check and write to
 * one thread at a time.
 */
using System.IO;
using System.Reflection;

namespace CxxCalcLib.CxxLibs
{
    internal class DllInstaller
    {
        private static bool _isInstalled = false;
        private static object _locker = new object();

        private static string _resource = "CxxCalcLib.CxxLibs.optlib_vs.dll";
        private static string _cFileName = "optlib_vs.dll";

        public static void Install()
        {
            if (!_isInstalled)
            {
                lock (_locker)
                {
                    string basePath = Path.GetDirectoryName(typeof(CxxCalcApi).Assembly.Location);
                    string libPath = Path.Combine(basePath, _cFileName);

                    // An existing file is used as is and never overwritten.
                    if (!File.Exists(libPath))
                    {
                        StreamToFile(Assembly.GetExecutingAssembly().GetManifestResourceStream(_resource), libPath);
                    }

                    // Set even when nothing was written, since the library is already in place.
                    _isInstalled = true;
                }
            }
        }

        private static void StreamToFile(System.IO.Stream stream, string fileName)
        {
            // 把 Stream 转换成 byte[]
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            // 设置当前流的位置为流的开始 
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            // 把 byte[] 写入文件 
            System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
            bw.Write(bytes);
            bw.Close();
            fs.Close();
        }

    }
}
