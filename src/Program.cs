/*
 * Starts the application. Exception handlers write each error to a timestamped file under "logs"
 * next to the executable, and fatal errors also show a message box and end the process with code
 * 1. Before Form1 runs, the Zone.Identifier streams are deleted from DLLs in the startup folder
 * and in runtimes\win-x64\native, and both folders are added to the native DLL search path.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;


namespace PDF_Cover
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // This must be set before any form is created; it sends UI-thread exceptions to
            // ThreadException instead of the default handling.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            Application.ThreadException += (s, e) =>
            {
                // Non-fatal: the error is logged and the message loop keeps running.
                Log("ThreadException", e.Exception, fatal: false);
            };

            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                // ExceptionObject may not be an Exception; the cast then yields null and the log
                // file contains "(null)".
                Log("UnhandledException", e.ExceptionObject as Exception, fatal: true);
            };

            // 어셈블리 로딩 실패 감지
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                // resources 찾을 때 발생하는 경우는 무시
                if (e.Name.IndexOf(".resources", StringComparison.OrdinalIgnoreCase) >= 0)
                    return null;

                // Returning null lets the normal load failure continue; this handler only records
                // which assembly was missing. Satellite resource lookups are left out above so
                // they don't fill the log folder.
                Log("AssemblyResolve", new Exception("관리 DLL 로드 실패: " + e.Name), fatal: false);
                return null;
            };

            try
            {
                // The streams are removed first so the DLLs in these folders are no longer marked
                // as downloaded when they are loaded.
                MotwFix.UnblockAll(Application.StartupPath);
                MotwFix.UnblockAll(Path.Combine(Application.StartupPath, "runtimes", "win-x64", "native"));

                NativeDllBootstrap.EnsureDllSearchPath();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            catch (Exception ex)
            {
                Log("MainCatch", ex, fatal: true);
            }
        }

        /// <summary>
        /// Writes one file per call, named startup_yyyyMMdd_HHmmss_tag.log, so two calls with the
        /// same tag in the same second overwrite each other. Any I/O error is swallowed.
        /// </summary>
        private static void Log(string tag, Exception ex, bool fatal)
        {
            try
            {
                string dir = Path.Combine(Application.StartupPath, "logs");
                Directory.CreateDirectory(dir);

                string file = Path.Combine(
                    dir,
                    "startup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + tag + ".log"
                );

                File.WriteAllText(file, ex?.ToString() ?? "(null)");

                if (fatal)
                {
                    MessageBox.Show(
                        tag + " 오류\n" + ex?.Message + "\n\n로그: " + file,
                        "오류",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
            }
            catch
            {
            }

            // This sits outside the try block, so a fatal call still exits even if writing the log
            // or showing the message failed.
            if (fatal)
                Environment.Exit(1);
        }
    }

    internal static class NativeDllBootstrap
    {
        /// <summary>
        /// The Win32 value that limits default searches to the application folder, System32 and
        /// folders added through AddDllDirectory.
        /// </summary>
        private const int LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool SetDefaultDllDirectories(int DirectoryFlags);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool AddDllDirectory(string NewDirectory);

        public static void EnsureDllSearchPath()
        {
            try
            {
                // Return values are ignored. After this call, any folder not added below is not
                // searched for native DLLs loaded with default flags.
                SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);

                // 실행 폴더 추가
                AddDllDirectory(AppDomain.CurrentDomain.BaseDirectory);

                // 네이티브 DLL 위치 추가
                string sub = Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "runtimes",
                    "win-x64",
                    "native"
                );

                // Added only when present, since the native subfolder may not exist in every
                // install.
                if (Directory.Exists(sub))
                {
                    AddDllDirectory(sub);
                }
            }
            catch
            {
            }
        }
    }

    internal static class MotwFix
    {
        /// <summary>
        /// Deletes the Zone.Identifier stream from each .dll directly in root, not in subfolders. A
        /// missing root throws and is ignored, and a per-file failure skips only that file.
        /// </summary>
        public static void UnblockAll(string root)
        {
            try
            {
                foreach (var f in Directory.EnumerateFiles(
                    root,
                    "*.dll",
                    SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        // Uses the NTFS "file:stream" syntax, which addresses the alternate data
                        // stream that marks a file as downloaded.
                        string z = f + ":Zone.Identifier";

                        if (File.Exists(z))
                        {
                            File.Delete(z);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
    }
}
