/*
 * Main window that opens the Login dialog on each button click and, once it returns OK, copies the
 * licence flag from the static SessionInfo and writes the account and licence state into two
 * labels. Nothing here refreshes the labels later, so they change only through another successful
 * sign-in.
 */
using System;
using System.Windows.Forms;

namespace PDF_Cover
{
    public class Form1 : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button bt_Login;
        private Label lb_User;
        private Label lb_License;

        /// <summary>
        /// PDF 표지제작 정품 등록 여부 (로그인 후 SessionInfo 에서 받음)
        /// </summary>
        public bool IsPdfCoverRegistered { get; set; } = false;

        public Form1()
        {
            InitializeComponent();
        }

        // 로그인 버튼
        private void bt_Login_Click(object sender, EventArgs e)
        {
            using (var login = new Login())
            {
                // Any result other than OK, including the user closing the dialog, leaves the
                // labels and the flag as they were.
                if (login.ShowDialog(this) != DialogResult.OK)
                    return;
            }

            IsPdfCoverRegistered = SessionInfo.IsPdfCoverRegistered;

            lb_User.Text = "사용자: " + SessionInfo.UserName + " (" + SessionInfo.UserId + ")";
            lb_License.Text = "PDF 표지제작: " + (IsPdfCoverRegistered ? "정품(등록됨)" : "미등록");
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
            this.bt_Login = new Button();
            this.lb_User = new Label();
            this.lb_License = new Label();
            this.SuspendLayout();
            // 
            // bt_Login
            // 
            this.bt_Login.BackColor = System.Drawing.Color.PaleGreen;
            this.bt_Login.Location = new System.Drawing.Point(285, 20);
            this.bt_Login.Name = "bt_Login";
            this.bt_Login.Size = new System.Drawing.Size(87, 36);
            this.bt_Login.TabIndex = 0;
            this.bt_Login.Text = "로그인";
            this.bt_Login.UseVisualStyleBackColor = false;
            this.bt_Login.Click += new EventHandler(this.bt_Login_Click);
            // 
            // lb_User
            // 
            this.lb_User.AutoSize = true;
            this.lb_User.Location = new System.Drawing.Point(20, 25);
            this.lb_User.Name = "lb_User";
            this.lb_User.Size = new System.Drawing.Size(125, 12);
            this.lb_User.TabIndex = 1;
            this.lb_User.Text = "로그인이 필요합니다.";
            // 
            // lb_License
            // 
            this.lb_License.AutoSize = true;
            this.lb_License.Location = new System.Drawing.Point(20, 50);
            this.lb_License.Name = "lb_License";
            this.lb_License.Size = new System.Drawing.Size(125, 12);
            this.lb_License.TabIndex = 2;
            this.lb_License.Text = "PDF 표지제작: 미등록";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(394, 91);
            this.Controls.Add(this.lb_License);
            this.Controls.Add(this.lb_User);
            this.Controls.Add(this.bt_Login);
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PDF 표지제작";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
