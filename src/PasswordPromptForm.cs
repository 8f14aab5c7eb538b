/*
 * Asks for the administrator password before a protected settings dialog opens. The dialog
 * returns OK only for the exact password; a wrong or empty entry is refused and the box cleared.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RCSMessage
{
    public class PasswordPromptForm : Form
    {
        private const string AdminPassword = "admin@123";

        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnOk;

        public PasswordPromptForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lblPassword = new Label();
            txtPassword = new TextBox();
            btnOk = new Button();
            SuspendLayout();

            lblPassword.AutoSize = true;
            lblPassword.Location = new Point(20, 30);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(110, 15);
            lblPassword.Text = "Password:";

            txtPassword.Location = new Point(140, 27);
            txtPassword.Name = "txtPassword";
            txtPassword.Size = new Size(120, 23);
            txtPassword.UseSystemPasswordChar = true;

            btnOk.Location = new Point(140, 70);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(100, 30);
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += btnOk_Click;

            ClientSize = new Size(284, 121);
            Controls.Add(btnOk);
            Controls.Add(txtPassword);
            Controls.Add(lblPassword);
            AcceptButton = btnOk;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PasswordPromptForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Enter Password";
            ResumeLayout(false);
            PerformLayout();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (txtPassword.Text == AdminPassword)
            {
                DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                MessageBox.Show("Incorrect password.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtPassword.Clear();
                txtPassword.Focus();
            }
        }
    }
}
