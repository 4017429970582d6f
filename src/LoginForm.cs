/*
 * Runs a login dialog that checks the entered ID and password against a server, then loads that
 * user's registered programs into the static SessionInfo. TryLoginAsync posts the credentials to
 * /login, and on a 2xx reply whose JSON has success true it saves the remembered ID. It then calls
 * GetUserProgramsAsync, copies the user fields and program list into SessionInfo, recomputes the
 * PDF cover license flag and closes with DialogResult.OK. Every failure shows a message box and
 * leaves the form open so the user can retry. One static HttpClient with a 10 second timeout
 * serves both requests. The remember-ID checkbox and saved ID are read from user settings in the
 * constructor and written back only after a successful login.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace PDF_Cover
{
    public class Login : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private TextBox txtID;
        private TextBox txtPassword;
        private Label label2;
        private Button bt_Login;
        private Label label3;
        private Label lb_Regist;
        private CheckBox chkRememberID;

        /// <summary>
        /// 로그인 성공 후 Form1 자동 실행 여부 (기본 true)
        /// </summary>
        public bool OpenMainFormOnSuccess { get; set; } = true;

        /// <summary>
        /// Both endpoint paths are appended to this by plain concatenation with a leading slash, so
        /// a trailing slash here would produce a double slash.
        /// </summary>
        private const string ServerBaseUrl = "http://localhost:8079";

        // HttpClient 재사용
        private static readonly HttpClient _http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10)
        };

        /// <summary>
        /// Builds the controls, forces the listed TLS versions for outgoing connections, makes
        /// Enter trigger login, then restores the saved ID, which also picks the initial focus.
        /// </summary>
        public Login()
        {
            // This must run before LoadSavedLoginId, which reads and writes txtID, txtPassword and
            // chkRememberID.
            InitializeComponent();

            // TLS 강제
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls12 |
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls;

            // Pressing Enter anywhere on the form clicks bt_Login, so keyboard and mouse both go
            // through TryLoginAsync.
            this.AcceptButton = bt_Login;
            LoadSavedLoginId();
        }

        // 회원가입
        private void lb_Regist_Click(object sender, EventArgs e)
        {
            string signupUrl = "https://portal.example/signup.html";

            try
            {
                // UseShellExecute is needed so the address opens in the system's default handler
                // rather than being started as an executable; any failure is reported instead of
                // thrown.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = signupUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "회원가입 페이지를 열지 못했습니다.\n" + ex.Message,
                    "오류",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        // 로그인 버튼
        private async void bt_Login_Click(object sender, EventArgs e)
        {
            // TryLoginAsync catches its own exceptions, so nothing escapes from this async void
            // handler onto the UI thread.
            await TryLoginAsync();
        }

        // 로그인 처리
        private async Task TryLoginAsync()
        {
            // The ID is trimmed but the password is sent exactly as typed; a password of only
            // whitespace is still rejected below.
            string id = txtID.Text.Trim();
            string pw = txtPassword.Text;

            if (string.IsNullOrWhiteSpace(id))
            {
                MessageBox.Show("아이디를 입력하세요.", "로그인", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtID.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(pw))
            {
                MessageBox.Show("비밀번호를 입력하세요.", "로그인", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtPassword.Focus();
                return;
            }

            // The button stays disabled while the requests are awaited, which blocks a second
            // submission; the finally block restores it and the cursor on every path, including
            // the early returns inside try.
            bt_Login.Enabled = false;
            this.Cursor = Cursors.WaitCursor;

            try
            {
                // The anonymous type's property names become the JSON keys, giving a body of the
                // form {"ID":"...","Password":"..."}.
                var loginRequest = new { ID = id, Password = pw };
                string jsonData = JsonConvert.SerializeObject(loginRequest);

                using (var content = new StringContent(jsonData, Encoding.UTF8, "application/json"))
                {
                    // The body is read before the status check because both the error branch and
                    // the success branch parse it.
                    var response = await _http.PostAsync(ServerBaseUrl + "/login", content);
                    string responseBody = await response.Content.ReadAsStringAsync();

                    // The server's "error" text wins; otherwise the status code picks the message.
                    // For example, a 401 whose body has no error field shows the wrong-password
                    // text under the title "로그인 실패 (401)".
                    if (!response.IsSuccessStatusCode)
                    {
                        string serverMessage = "로그인에 실패했습니다.";

                        // An empty or non-JSON error body throws here and is ignored, so the
                        // default message stands.
                        try
                        {
                            var error = JsonConvert.DeserializeObject<LoginErrorResponse>(responseBody);

                            if (error != null && !string.IsNullOrWhiteSpace(error.error))
                                serverMessage = error.error;
                        }
                        catch { }

                        // A server message identical to the default text is treated as missing, so
                        // it is replaced by the status mapping. Statuses other than 400, 401 and
                        // 500 keep the default.
                        if (string.IsNullOrWhiteSpace(serverMessage) ||
                            serverMessage == "로그인에 실패했습니다.")
                        {
                            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                                serverMessage = "존재하지 않는 ID입니다.";
                            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                                serverMessage = "비밀번호가 올바르지 않습니다.";
                            else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                                serverMessage = "서버 오류: 로그인 중 문제가 발생했습니다.";
                        }

                        MessageBox.Show(
                            serverMessage,
                            "로그인 실패 (" + (int)response.StatusCode + ")",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                        return;
                    }

                    // A 2xx reply is accepted only if it parses and carries success true;
                    // otherwise the user is warned and the form stays open.
                    var loginResult = JsonConvert.DeserializeObject<LoginSuccessResponse>(responseBody);

                    if (loginResult == null || !loginResult.success)
                    {
                        MessageBox.Show("로그인 응답 형식이 올바르지 않습니다.", "로그인", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // ID 저장 (설정 체크시만)
                    SaveLoginId(id);

                    // 프로그램 조회
                    List<RegisteredProgram> registeredPrograms = new List<RegisteredProgram>();

                    // A failed program lookup does not undo the login; the user is warned and the
                    // session continues with the empty list created above.
                    try
                    {
                        // The server-returned id, not the typed one, is used; if it is null or
                        // blank, GetUserProgramsAsync throws and the warning below is shown.
                        registeredPrograms = await GetUserProgramsAsync(loginResult.id);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(
                            "로그인은 성공했지만 등록 프로그램 조회에 실패했습니다.\n" + ex.Message,
                            "안내",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }

                    // 세션 저장
                    SessionInfo.UserId = loginResult.id ?? "";
                    // Null fields from the server become empty strings, so SessionInfo's user
                    // fields are never null after a login.
                    SessionInfo.UserName = loginResult.name ?? "";
                    SessionInfo.UserType = loginResult.userType ?? "";
                    // This has to be assigned before the license flag is recomputed on the next
                    // statement, because that calculation reads SessionInfo.Programs.
                    SessionInfo.Programs = registeredPrograms ?? new List<RegisteredProgram>();

                    // PDF 표지제작 등록 여부 계산
                    SessionInfo.UpdatePdfCoverLicenseFlag();

                    // ================= 디버그 출력 =================
                    var debugList = new List<string>();

                    foreach (var p in SessionInfo.Programs)
                    {
                        if (p == null) continue;

                        debugList.Add(
                            "Name='" + p.Name + "', ProductCode='" + p.ProductCode + "'"
                        );
                    }

                    MessageBox.Show(
                        "서버 프로그램 목록(디버그)\n\n" +
                        string.Join("\n", debugList) +
                        "\n\nIsPdfCoverRegistered = " + SessionInfo.IsPdfCoverRegistered,
                        "디버그"
                    );
                    // ===============================================

                    string licenseStatusText = SessionInfo.IsPdfCoverRegistered
                        ? "정품(등록됨)"
                        : "미등록";

                    // Built from the same list stored in SessionInfo, so the summary matches what
                    // the license check saw.
                    string programText = BuildProgramText(registeredPrograms);

                    MessageBox.Show(
                        "로그인 성공" +
                        "\n\n이름: " + SessionInfo.UserName +
                        "\n권한: " + SessionInfo.UserType +
                        "\n아이디: " + SessionInfo.UserId +
                        "\n\nPDF 표지제작: " + licenseStatusText +
                        "\n\n등록 프로그램:\n" + programText,
                        "로그인",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    if (OpenMainFormOnSuccess)
                    {
                        // A caller using ShowDialog sees OK only on this path, because every
                        // failure path returns without setting DialogResult.
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        return;
                    }

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            catch (TaskCanceledException)
            {
                // The 10 second client timeout surfaces as TaskCanceledException; it is caught
                // before the general handler so the user gets a timeout message.
                MessageBox.Show("서버 응답 시간이 초과되었습니다. 잠시 후 다시 시도해주세요.", "로그인 오류",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (HttpRequestException ex)
            {
                // Covers connection-level failures, such as an unreachable server, as opposed to
                // HTTP error statuses, which are handled above.
                MessageBox.Show("서버에 연결할 수 없습니다.\n" + ex.Message, "로그인 오류",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show("로그인 중 오류가 발생했습니다.\n" + ex.Message, "로그인 오류",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                bt_Login.Enabled = true;
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Creates Form1, copies the license flag onto it, hides this form and closes it when Form1
        /// closes, so the login form stays alive but hidden for the whole main session.
        /// </summary>
        private void OpenMainForm()
        {
            var main = new Form1();

            try
            {
                // Reflection lets this work whether or not Form1 declares a writable
                // IsPdfCoverRegistered; a missing or read-only property is skipped, and any
                // exception is swallowed.
                var prop = main.GetType().GetProperty("IsPdfCoverRegistered");
                if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(main, SessionInfo.IsPdfCoverRegistered);
                }
            }
            catch { }

            this.Hide();

            main.FormClosed += (s, e) =>
            {
                this.Close();
            };

            main.Show();
        }

        /// <summary>
        /// The ID is prefilled and focus moves to the password only when remembering is on and a
        /// nonblank ID is stored. Otherwise, or if reading settings throws, focus goes to the ID
        /// box.
        /// </summary>
        private void LoadSavedLoginId()
        {
            try
            {
                bool remember = Properties.Settings.Default.RememberLoginId;
                string savedId = Properties.Settings.Default.SavedLoginId;

                chkRememberID.Checked = remember;

                if (remember && !string.IsNullOrWhiteSpace(savedId))
                {
                    txtID.Text = savedId;
                    txtPassword.Focus();
                }
                else
                {
                    txtID.Focus();
                }
            }
            catch
            {
                txtID.Focus();
            }
        }

        /// <summary>
        /// This runs only after a successful login. Unchecking the box stores a blank ID, so the
        /// earlier saved ID is cleared at the next successful login. Save errors are ignored so the
        /// login still completes.
        /// </summary>
        private void SaveLoginId(string id)
        {
            try
            {
                Properties.Settings.Default.RememberLoginId = chkRememberID.Checked;

                Properties.Settings.Default.SavedLoginId =
                    chkRememberID.Checked ? id : "";

                Properties.Settings.Default.Save();
            }
            catch { }
        }

        /// <summary>
        /// Returns an empty list when "programs" is missing or JSON null. It throws for a blank
        /// userId, a non-success status, a body that is not a JSON object, or a "programs" value
        /// that is not an array.
        /// </summary>
        private async Task<List<RegisteredProgram>> GetUserProgramsAsync(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
                throw new Exception("사용자 ID가 비어 있습니다.");

            // Escaping keeps the ID to one path segment; for example "a b/c" becomes "a%20b%2Fc".
            string url = ServerBaseUrl + "/getUserPrograms/" +
                Uri.EscapeDataString(userId);

            var response = await _http.GetAsync(url);
            string responseBody = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                string serverMessage = "등록 프로그램 조회에 실패했습니다.";

                try
                {
                    var error = JsonConvert.DeserializeObject<LoginErrorResponse>(responseBody);

                    if (error != null && !string.IsNullOrWhiteSpace(error.error))
                        serverMessage = error.error;
                }
                catch { }

                // The thrown message carries the status, e.g. "… (HTTP 404)", which the caller
                // shows after its own prefix.
                throw new Exception(serverMessage + " (HTTP " + (int)response.StatusCode + ")");
            }

            JObject json = JObject.Parse(responseBody);
            JToken programsToken = json["programs"];

            var list = new List<RegisteredProgram>();

            if (programsToken == null || programsToken.Type == JTokenType.Null)
                return list;

            if (programsToken.Type != JTokenType.Array)
                throw new Exception("programs 형식이 배열이 아닙니다.");

            // Array elements may be bare strings or objects; nulls and any other token types, such
            // as numbers, are skipped.
            foreach (JToken item in (JArray)programsToken)
            {
                if (item == null || item.Type == JTokenType.Null)
                    continue;

                // A bare string gives a name only. For example "PDF Cover" becomes Name "PDF
                // Cover" with empty date and code, flagged as the legacy format.
                if (item.Type == JTokenType.String)
                {
                    string name = item.ToString().Trim();

                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        list.Add(new RegisteredProgram
                        {
                            Name = name,
                            RegistrationDate = "",
                            ProductCode = "",
                            IsLegacyStringFormat = true
                        });
                    }
                }
                else if (item.Type == JTokenType.Object)
                {
                    var obj = (JObject)item;

                    // Missing keys become empty strings through ?. and ??, and objects without a
                    // name are dropped, so every returned entry has a nonblank trimmed Name.
                    string name = (obj["name"]?.ToString() ?? "").Trim();
                    string registrationDate = (obj["registrationDate"]?.ToString() ?? "").Trim();
                    string productCode = (obj["productCode"]?.ToString() ?? "").Trim();

                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        list.Add(new RegisteredProgram
                        {
                            Name = name,
                            RegistrationDate = registrationDate,
                            ProductCode = productCode,
                            IsLegacyStringFormat = false
                        });
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Formats one line per program as "- name (등록일: date) [코드: code]", leaving out empty
        /// parts. For example, Name "A" with ProductCode "X1" and no date gives "- A [코드: X1]".
        /// </summary>
        private string BuildProgramText(List<RegisteredProgram> programs)
        {
            if (programs == null || programs.Count == 0)
                return "- 등록된 프로그램 없음";

            var lines = new List<string>();

            foreach (var p in programs)
            {
                if (p == null) continue;

                string name = (p.Name ?? "").Trim();
                if (string.IsNullOrWhiteSpace(name)) continue;

                if (!string.IsNullOrWhiteSpace(p.RegistrationDate))
                {
                    name += " (등록일: " + p.RegistrationDate + ")";
                }

                if (!string.IsNullOrWhiteSpace(p.ProductCode))
                {
                    name += " [코드: " + p.ProductCode + "]";
                }

                lines.Add("- " + name);
            }

            // This catches a list that was not empty but held only null or nameless entries.
            if (lines.Count == 0)
                return "- 등록된 프로그램 없음";

            return string.Join("\n", lines);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.txtID = new TextBox();
            this.txtPassword = new TextBox();
            this.label2 = new Label();
            this.bt_Login = new Button();
            this.label3 = new Label();
            this.lb_Regist = new Label();
            this.chkRememberID = new CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(67, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(16, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "ID";
            // 
            // txtID
            // 
            this.txtID.Location = new System.Drawing.Point(89, 53);
            this.txtID.Name = "txtID";
            this.txtID.Size = new System.Drawing.Size(124, 21);
            this.txtID.TabIndex = 1;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(89, 87);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(124, 21);
            this.txtPassword.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(30, 90);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "비밀번호";
            // 
            // bt_Login
            // 
            this.bt_Login.BackColor = System.Drawing.Color.PaleGreen;
            this.bt_Login.Location = new System.Drawing.Point(126, 174);
            this.bt_Login.Name = "bt_Login";
            this.bt_Login.Size = new System.Drawing.Size(87, 36);
            this.bt_Login.TabIndex = 4;
            this.bt_Login.Text = "로그인";
            this.bt_Login.UseVisualStyleBackColor = false;
            this.bt_Login.Click += new EventHandler(this.bt_Login_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(129, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "샘플회사에 로그인";
            // 
            // lb_Regist
            // 
            this.lb_Regist.AutoSize = true;
            this.lb_Regist.ForeColor = System.Drawing.Color.Blue;
            this.lb_Regist.Location = new System.Drawing.Point(53, 186);
            this.lb_Regist.Name = "lb_Regist";
            this.lb_Regist.Size = new System.Drawing.Size(53, 12);
            this.lb_Regist.TabIndex = 6;
            this.lb_Regist.Text = "가입하기";
            this.lb_Regist.Click += new EventHandler(this.lb_Regist_Click);
            // 
            // chkRememberID
            // 
            this.chkRememberID.AutoSize = true;
            this.chkRememberID.Location = new System.Drawing.Point(69, 126);
            this.chkRememberID.Name = "chkRememberID";
            this.chkRememberID.Size = new System.Drawing.Size(142, 16);
            this.chkRememberID.TabIndex = 7;
            this.chkRememberID.Text = "아이디/비밀번호 기억";
            this.chkRememberID.UseVisualStyleBackColor = true;
            // 
            // Login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(250, 222);
            this.Controls.Add(this.chkRememberID);
            this.Controls.Add(this.lb_Regist);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.bt_Login);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtID);
            this.Controls.Add(this.label1);
            this.Name = "Login";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // ===================== 응답 모델 =====================

        private class LoginSuccessResponse
        {
            /// <summary>
            /// Must be true for the login to be accepted, even when the HTTP status is 2xx.
            /// </summary>
            public bool success { get; set; }
            public string message { get; set; }
            public string userType { get; set; }
            public string name { get; set; }
            /// <summary>
            /// The server's account ID; it becomes SessionInfo.UserId and the key for the program
            /// lookup.
            /// </summary>
            public string id { get; set; }
        }

        private class LoginErrorResponse
        {
            /// <summary>
            /// When present and nonblank, it replaces both the default and the status-based failure
            /// messages.
            /// </summary>
            public string error { get; set; }
        }
    }

    /// <summary>
    /// Every string defaults to empty rather than null, so the formatting and comparison code can
    /// trim and concatenate without null checks.
    /// </summary>
    public class RegisteredProgram
    {
        public string Name { get; set; } = "";
        public string RegistrationDate { get; set; } = "";
        public string ProductCode { get; set; } = "";
        /// <summary>
        /// True when the server sent this entry as a bare string, which carries no date or product
        /// code.
        /// </summary>
        public bool IsLegacyStringFormat { get; set; }
    }
}
