/*
 * UI tests that drive the main window and the Login dialog through Ui.Drive, filling fields and
 * then dismissing each message box by its caption until the dialog closes. They check the labels
 * and SessionInfo after a sign-in, the handling of input mistakes, the remembered ID, the sign-up
 * link, the crash log writer and removal of Zone.Identifier markers. Tests that change
 * process-wide state (user settings, PATH) restore it in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PDF_Cover.Properties;
using Xunit;

namespace PDF_Cover.Tests
{
    // Needs the sign-in server stand-in (stubs/login_server.py) on localhost:8079.
    public class MainWindowTests
    {
        /// <summary>
        /// Returns false while no Login is visible, so Drive retries on the next tick. The click is
        /// posted with BeginInvoke so that this step returns before the message boxes the click
        /// opens block the timer.
        /// </summary>
        private static bool SignIn(string id, string password, bool remember = false)
        {
            var login = Ui.Open<Login>();
            if (login == null)
                return false;
            Ui.Get<TextBox>(login, "txtID").Text = id;
            Ui.Get<TextBox>(login, "txtPassword").Text = password;
            Ui.Get<CheckBox>(login, "chkRememberID").Checked = remember;
            var button = Ui.Get<Button>(login, "bt_Login");
            login.BeginInvoke(new Action(button.PerformClick));
            return true;
        }

        [Fact]
        public void LoginButtonOpensLoginDialogOwnedByMainWindow()
        {
            using (var main = new Form1())
            {
                main.Show();
                Form owner = null;
                // The step closes the dialog as soon as it appears, so ShowDialog returns without
                // OK and the user label must keep its initial text.
                Ui.Drive(() => Ui.Get<Button>(main, "bt_Login").PerformClick(),
                    () =>
                    {
                        var login = Ui.Open<Login>();
                        owner = login?.Owner;
                        login?.Close();
                        return login != null;
                    });
                Assert.Same(main, owner);
                Assert.Equal("로그인이 필요합니다.", Ui.Get<Label>(main, "lb_User").Text);
            }
        }

        [Fact]
        public void SignInShowsAccountAndUnregisteredLicence()
        {
            // Resets the shared static session first, so no flag or program list left by other
            // tests can affect the assertions.
            SessionInfo.Clear();
            using (var main = new Form1())
            {
                main.Show();
                // After the click, two message boxes are expected in this order, and each step
                // waits until its caption appears before closing it.
                Ui.Drive(() => Ui.Get<Button>(main, "bt_Login").PerformClick(),
                    () => SignIn("hong", "hong1234"),
                    () => Ui.Close("디버그"),
                    () => Ui.Close("로그인"));

                Assert.Equal("사용자: 홍길동 (hong)", Ui.Get<Label>(main, "lb_User").Text);
                Assert.Equal("PDF 표지제작: 미등록", Ui.Get<Label>(main, "lb_License").Text);
                Assert.False(main.IsPdfCoverRegistered);
                // The server's list must arrive in this order: the first entry parsed from the
                // legacy string form, the second from the structured form with date and code
                // filled in.
                Assert.Collection(SessionInfo.Programs,
                    p => Assert.True(p.Name == "PDF 병합기" && p.IsLegacyStringFormat),
                    p => Assert.True(p.Name == "이미지 변환기" && p.RegistrationDate == "2026-03-02"
                        && p.ProductCode == "IMG_CONVERT" && !p.IsLegacyStringFormat));
            }
        }

        [Fact]
        public void MistakesAreReportedAndDialogStaysOpen()
        {
            using (var login = new Login())
            {
                bool stillOpen = false;
                // The first two mistakes must each raise a box captioned "로그인" and the wrong
                // password one carrying the 401 status. The last step confirms that the same
                // dialog instance is still open, then closes it itself.
                Ui.Drive(() => login.ShowDialog(),
                    () => SignIn("", "hong1234"),
                    () => Ui.Close("로그인"),
                    () => SignIn("hong", ""),
                    () => Ui.Close("로그인"),
                    () => SignIn("hong", "wrong"),
                    () => Ui.Close("로그인 실패 (401)"),
                    () => { stillOpen = Ui.Open<Login>() == login; login.Close(); return true; });
                Assert.True(stillOpen);
            }
        }

        [Fact]
        public void RememberedIdIsShownByNextLoginDialog()
        {
            // Saving writes to the real user settings, so the current values are kept here and put
            // back in the finally block.
            bool remember = Settings.Default.RememberLoginId;
            string savedId = Settings.Default.SavedLoginId;
            try
            {
                using (var login = new Login())
                {
                    Ui.Drive(() => login.ShowDialog(),
                        () => SignIn("admin", "admin1234", remember: true),
                        () => Ui.Close("디버그"),
                        () => Ui.Close("로그인"));
                    Assert.Equal(DialogResult.OK, login.DialogResult);
                }
                // Reload discards in-memory values, so the next check can only pass if the first
                // dialog saved the ID and flag.
                Settings.Default.Reload();
                using (var again = new Login())
                {
                    // The second dialog is never shown, so its constructor must already have
                    // filled these controls from the settings.
                    Assert.Equal("admin", Ui.Get<TextBox>(again, "txtID").Text);
                    Assert.True(Ui.Get<CheckBox>(again, "chkRememberID").Checked);
                }
            }
            finally
            {
                Settings.Default.RememberLoginId = remember;
                Settings.Default.SavedLoginId = savedId;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void SignUpLinkOpensSignUpPage()
        {
            // Mono's shell execute first runs the page's address as a program found on PATH (and here fails
            // to fall back to xdg-open), so a recorder at that place on PATH gets the address that is opened.
            string dir = Path.Combine(Path.GetTempPath(), "signup-" + Guid.NewGuid().ToString("N"));
            // The slashes in the page's address turn it into nested folders under dir, which is
            // why the opener's parent directory is created rather than dir itself.
            string opener = dir + "/https://portal.example/signup.html";
            string record = Path.Combine(dir, "opened.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(opener));
            // The script records $0, the path it was started as, which ends with the address that
            // was opened.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$0\" > '" + record + "'\n");
            // Without the execute bit, the PATH lookup would not run the script.
            Process.Start("chmod", "+x " + opener).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting dir first makes the recorder be found before any other program of that name.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                using (var login = new Login())
                {
                    // Label has no PerformClick and OnClick is protected, so the Click event is
                    // raised through reflection.
                    var onClick = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
                    Ui.Drive(() => onClick.Invoke(Ui.Get<Label>(login, "lb_Regist"), new object[] { EventArgs.Empty }));
                }
                // The opener runs as a separate process, so this polls for up to 5 s (50 × 100 ms)
                // before reading its record.
                for (int i = 0; i < 50 && !File.Exists(record); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.EndsWith("https://portal.example/signup.html", File.ReadAllText(record).Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CrashLogIsWrittenUnderStartFolder()
        {
            // Program.Log is static and non-public, so it is reached by reflection and called with
            // a tag, an exception and a flag.
            var log = typeof(Form1).Assembly.GetType("PDF_Cover.Program")
                .GetMethod("Log", BindingFlags.Static | BindingFlags.NonPublic);
            string message = "시험 오류 " + Guid.NewGuid();

            log.Invoke(null, new object[] { "TestTag", new InvalidOperationException(message), false });

            // The pattern combines the startup folder, the logs subfolder and the tag, and the
            // filter on the unique message picks this run's file. Single throws if no file or more
            // than one file matches.
            string file = Directory.GetFiles(Path.Combine(Application.StartupPath, "logs"), "startup_*_TestTag.log")
                .Single(f => File.ReadAllText(f).Contains(message));
            Assert.Contains("InvalidOperationException", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void StartUnblocksOnlyProgramDlls()
        {
            string dir = Path.Combine(Path.GetTempPath(), "motw_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            var files = new[] { "Newtonsoft.Json.dll", "invoice.pdf", Path.Combine("sub", "setup.exe") }
                .Select(f => Path.Combine(dir, f)).ToArray();
            foreach (var f in files)
            {
                File.WriteAllText(f, "");
                // Each file gets a Zone.Identifier marker, the way downloaded files are marked.
                File.WriteAllText(f + ":Zone.Identifier", "[ZoneTransfer]\nZoneId=3");
            }
            try
            {
                MotwFix.UnblockAll(dir);

                // Expected result: only the top-level DLL loses its marker, while the PDF and the
                // EXE in the subfolder keep theirs.
                Assert.Equal(new[] { false, true, true }, files.Select(f => File.Exists(f + ":Zone.Identifier")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
