/*
 * Options dialog that edits the Settings object shared with Form1 and stores it as XML in a
 * settings file. Form1 calls loadSetting before the dialog is shown and then passes its instance
 * in through setSettingInstance. When the dialog loads it copies that instance into the controls,
 * and OK copies the controls back and writes the file. Cancel has no handler, so it leaves both
 * the instance and the file unchanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;

namespace NijiView
{
	/// <summary>
	/// OptionForm の概要の説明です。
	/// </summary>
	public class OptionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TextBox textBoxSavePath;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.Button buttonOpenFolerBrowser;
		private System.Windows.Forms.TabPage tabSave;
		private System.Windows.Forms.GroupBox groupSavePath;
		private System.Windows.Forms.TabPage tabDisplay;
		private System.Windows.Forms.RadioButton radioFolderDay;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.RadioButton radioFolderMonth;
		private System.Windows.Forms.GroupBox groupSaveDirUnit;
		private System.Windows.Forms.Label labelSaveDirUnitDay;
		private System.Windows.Forms.Label labelSaveDirUnitMonth;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Null until setSettingInstance is called; OnLoad and OK both read it, so it must be set
		/// before the dialog is first shown.
		/// </summary>
		private Settings appSettings = null;
		/// <summary>
		/// A relative path, so the file is read from and written to the current working directory.
		/// </summary>
		private const string SETTING_FILE = @"NijiConn.settings";

		public OptionForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabDisplay = new System.Windows.Forms.TabPage();
			this.tabSave = new System.Windows.Forms.TabPage();
			this.groupSavePath = new System.Windows.Forms.GroupBox();
			this.textBoxSavePath = new System.Windows.Forms.TextBox();
			this.buttonOpenFolerBrowser = new System.Windows.Forms.Button();
			this.groupSaveDirUnit = new System.Windows.Forms.GroupBox();
			this.radioFolderMonth = new System.Windows.Forms.RadioButton();
			this.radioFolderDay = new System.Windows.Forms.RadioButton();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelSaveDirUnitDay = new System.Windows.Forms.Label();
			this.labelSaveDirUnitMonth = new System.Windows.Forms.Label();
			this.tabControl.SuspendLayout();
			this.tabSave.SuspendLayout();
			this.groupSavePath.SuspendLayout();
			this.groupSaveDirUnit.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.tabControl.Controls.Add(this.tabDisplay);
			this.tabControl.Controls.Add(this.tabSave);
			this.tabControl.Location = new System.Drawing.Point(8, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(416, 216);
			this.tabControl.TabIndex = 0;
			// 
			// tabDisplay
			// 
			this.tabDisplay.Location = new System.Drawing.Point(4, 21);
			this.tabDisplay.Name = "tabDisplay";
			this.tabDisplay.Size = new System.Drawing.Size(408, 191);
			this.tabDisplay.TabIndex = 1;
			this.tabDisplay.Text = "表示";
			// 
			// tabSave
			// 
			this.tabSave.Controls.Add(this.groupSavePath);
			this.tabSave.Controls.Add(this.groupSaveDirUnit);
			this.tabSave.Location = new System.Drawing.Point(4, 21);
			this.tabSave.Name = "tabSave";
			this.tabSave.Size = new System.Drawing.Size(408, 191);
			this.tabSave.TabIndex = 0;
			this.tabSave.Text = "保存";
			// 
			// groupSavePath
			// 
			this.groupSavePath.Controls.Add(this.textBoxSavePath);
			this.groupSavePath.Controls.Add(this.buttonOpenFolerBrowser);
			this.groupSavePath.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.groupSavePath.ForeColor = System.Drawing.SystemColors.Highlight;
			this.groupSavePath.Location = new System.Drawing.Point(8, 8);
			this.groupSavePath.Name = "groupSavePath";
			this.groupSavePath.Size = new System.Drawing.Size(392, 64);
			this.groupSavePath.TabIndex = 0;
			this.groupSavePath.TabStop = false;
			this.groupSavePath.Text = "画像の保存先(&S)";
			// 
			// textBoxSavePath
			// 
			this.textBoxSavePath.Location = new System.Drawing.Point(8, 24);
			this.textBoxSavePath.Name = "textBoxSavePath";
			this.textBoxSavePath.Size = new System.Drawing.Size(344, 19);
			this.textBoxSavePath.TabIndex = 2;
			this.textBoxSavePath.Text = "";
			// 
			// buttonOpenFolerBrowser
			// 
			this.buttonOpenFolerBrowser.Location = new System.Drawing.Point(360, 24);
			this.buttonOpenFolerBrowser.Name = "buttonOpenFolerBrowser";
			this.buttonOpenFolerBrowser.Size = new System.Drawing.Size(24, 19);
			this.buttonOpenFolerBrowser.TabIndex = 3;
			this.buttonOpenFolerBrowser.Text = "...";
			this.buttonOpenFolerBrowser.Click += new System.EventHandler(this.buttonOpenFolerBrowser_Click);
			// 
			// groupSaveDirUnit
			// 
			this.groupSaveDirUnit.Controls.Add(this.labelSaveDirUnitMonth);
			this.groupSaveDirUnit.Controls.Add(this.radioFolderMonth);
			this.groupSaveDirUnit.Controls.Add(this.radioFolderDay);
			this.groupSaveDirUnit.Controls.Add(this.labelSaveDirUnitDay);
			this.groupSaveDirUnit.ForeColor = System.Drawing.SystemColors.Highlight;
			this.groupSaveDirUnit.Location = new System.Drawing.Point(8, 88);
			this.groupSaveDirUnit.Name = "groupSaveDirUnit";
			this.groupSaveDirUnit.Size = new System.Drawing.Size(392, 64);
			this.groupSaveDirUnit.TabIndex = 1;
			this.groupSaveDirUnit.TabStop = false;
			this.groupSaveDirUnit.Text = "作成するフォルダの単位(&M)";
			// 
			// radioFolderMonth
			// 
			this.radioFolderMonth.ForeColor = System.Drawing.SystemColors.MenuText;
			this.radioFolderMonth.Location = new System.Drawing.Point(152, 16);
			this.radioFolderMonth.Name = "radioFolderMonth";
			this.radioFolderMonth.Size = new System.Drawing.Size(64, 24);
			this.radioFolderMonth.TabIndex = 1;
			this.radioFolderMonth.Text = "月単位";
			// 
			// radioFolderDay
			// 
			this.radioFolderDay.ForeColor = System.Drawing.SystemColors.MenuText;
			this.radioFolderDay.Location = new System.Drawing.Point(8, 16);
			this.radioFolderDay.Name = "radioFolderDay";
			this.radioFolderDay.Size = new System.Drawing.Size(64, 24);
			this.radioFolderDay.TabIndex = 0;
			this.radioFolderDay.Text = "日単位";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(272, 224);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 24);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "適用";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(352, 224);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(72, 24);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "キャンセル";
			// 
			// labelSaveDirUnitDay
			// 
			this.labelSaveDirUnitDay.ForeColor = System.Drawing.SystemColors.WindowText;
			this.labelSaveDirUnitDay.Location = new System.Drawing.Point(24, 40);
			this.labelSaveDirUnitDay.Name = "labelSaveDirUnitDay";
			this.labelSaveDirUnitDay.Size = new System.Drawing.Size(104, 16);
			this.labelSaveDirUnitDay.TabIndex = 2;
			this.labelSaveDirUnitDay.Text = "(YYYYMMDD形式)";
			// 
			// labelSaveDirUnitMonth
			// 
			this.labelSaveDirUnitMonth.ForeColor = System.Drawing.SystemColors.WindowText;
			this.labelSaveDirUnitMonth.Location = new System.Drawing.Point(168, 40);
			this.labelSaveDirUnitMonth.Name = "labelSaveDirUnitMonth";
			this.labelSaveDirUnitMonth.Size = new System.Drawing.Size(104, 16);
			this.labelSaveDirUnitMonth.TabIndex = 3;
			this.labelSaveDirUnitMonth.Text = "(YYYYMM形式)";
			// 
			// OptionForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(432, 256);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "OptionForm";
			this.Text = "オプション";
			this.tabControl.ResumeLayout(false);
			this.tabSave.ResumeLayout(false);
			this.groupSavePath.ResumeLayout(false);
			this.groupSaveDirUnit.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region property
		//設定をフォームに対応させる。
		private void setPropsToDialog() {
			textBoxSavePath.Text = appSettings.rootPath;
			// 0 selects the day option; any other value selects month.
			if (appSettings.saveDirUnit == 0) {
				radioFolderDay.Checked = true;
			} else {
				radioFolderMonth.Checked = true;
			}
		}

		//設定をインスタンスに対応させる。
		private void setPropsToSettingClass() {
			appSettings.rootPath = textBoxSavePath.Text;
			// Month is the only other option, so anything but day is stored as 1.
			if (radioFolderDay.Checked) {
				appSettings.saveDirUnit = 0;
			} else {
				appSettings.saveDirUnit = 1;
			}
		}
		#endregion property

		//タイミングがかなり早いので注意。
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			this.setPropsToDialog();
		}

		private void buttonOpenFolerBrowser_Click(object sender, System.EventArgs e)
		{
			folderBrowserDialog1.Description = "イメージの保存先";
			if(folderBrowserDialog1.ShowDialog() == DialogResult.OK) {
				textBoxSavePath.Text =	folderBrowserDialog1.SelectedPath;
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// The controls are copied into the instance before writing, so the file matches what
			// Form1 will use.
			this.setPropsToSettingClass();
			this.saveSetting();
		}

		#region SettingsClass
		public bool saveSetting() {
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(Settings));
			// FileMode.Create replaces any existing file.
			FileStream fStreamWrite = new FileStream(SETTING_FILE, FileMode.Create);
			xmlSerializer.Serialize(fStreamWrite, this.appSettings);
			fStreamWrite.Close();

			// Returns true whenever it returns; a failed write throws instead.
			return true;
		}

		public Settings loadSetting() {
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(Settings));
			// No file gives null, and the caller then builds default settings.
			if (File.Exists(SETTING_FILE)) {
				FileStream fStreamRead = new FileStream(SETTING_FILE, FileMode.Open);
				Settings loadSettingClass = (Settings)xmlSerializer.Deserialize(fStreamRead); 
				fStreamRead.Close();
				return loadSettingClass;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Keeps the reference, not a copy, so values applied with OK are seen by Form1 at once.
		/// </summary>
		public void setSettingInstance(Settings settings) {
			appSettings = settings;
		}
		#endregion
	}
}
