/*
 * Main window that reads image links from one fixed thread on a worker thread, downloads each new
 * link and shows it as a thumbnail, and saves the images the viewer returns into a dated folder.
 * The worker runs down(), which calls downloadImage for each link and passes each result to
 * addToThumbViewer; that method moves onto the UI thread before it touches the counter, the status
 * bar or the viewer. The UI and the worker share the volatile working flag: Start sets it and
 * starts a background thread only when none is alive, while Stop and Exit clear it. Settings come
 * from OptionForm in OnLoad, so saveImages relies on OnLoad having run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Threading;
using WebImageLib;
using WIS2ch;

namespace NijiView
{
	/// <summary>
	/// Form1 の概要の説明です。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private ThumbViewerControl.ThumbViewer thumbViewer1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MenuItem menuOriginalViewer;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuView;
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.MenuItem menuDownStart;
		private System.Windows.Forms.MenuItem menuDownStop;
		private System.Windows.Forms.MenuItem menuSaveImage;
		private System.Windows.Forms.MenuItem menuTool;
		private System.Windows.Forms.MenuItem menuOption;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Source of image links; down() asks it for the thread's link list on each pass.
		/// </summary>
		private WebImageLib.IWebImage wi2ch = new ImagesFrom2ch();
		private System.Threading.Thread workerThread = null;
		/// <summary>
		/// Set by the UI thread and read by the worker before each link and after each pass;
		/// volatile so the worker sees a cleared flag without a lock.
		/// </summary>
		private volatile bool working = false;
		/// <summary>
		/// Changed only on the UI thread inside addToThumbViewer and never reset, so it counts
		/// every image added since the form opened.
		/// </summary>
		private int imgCount = 0;
		/// <summary>
		/// Written by the worker with the size of the latest link list and read on the UI thread
		/// for the status text.
		/// </summary>
		private int totalImgNum = 0;
		/// <summary>
		/// Touched only by the worker thread and lives as long as the form, so it spans every Start
		/// and Stop.
		/// </summary>
		private List<string> triedUrls = new List<string>();
		/// <summary>
		/// Null until OnLoad fills it; saveImages reads it.
		/// </summary>
		private Settings appSettings = null;
		private OptionForm optionForm = null;

		public Form1()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			thumbViewer1.Parent = this;
			// Created here because OnLoad asks this dialog to load the settings file.
			optionForm = new OptionForm();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.thumbViewer1 = new ThumbViewerControl.ThumbViewer();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuDownStart = new System.Windows.Forms.MenuItem();
			this.menuDownStop = new System.Windows.Forms.MenuItem();
			this.menuSaveImage = new System.Windows.Forms.MenuItem();
			this.menuView = new System.Windows.Forms.MenuItem();
			this.menuOriginalViewer = new System.Windows.Forms.MenuItem();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.menuTool = new System.Windows.Forms.MenuItem();
			this.menuOption = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// thumbViewer1
			// 
			this.thumbViewer1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.thumbViewer1.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.thumbViewer1.Location = new System.Drawing.Point(8, 8);
			this.thumbViewer1.Name = "thumbViewer1";
			this.thumbViewer1.Size = new System.Drawing.Size(360, 272);
			this.thumbViewer1.TabIndex = 2;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuFile,
																					  this.menuEdit,
																					  this.menuView,
																					  this.menuTool});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuExit});
			this.menuFile.Text = "ファイル(&F)";
			// 
			// menuExit
			// 
			this.menuExit.Index = 0;
			this.menuExit.Text = "終了(&X)";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.Index = 1;
			this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuDownStart,
																					 this.menuDownStop,
																					 this.menuSaveImage});
			this.menuEdit.Text = "編集(&E)";
			// 
			// menuDownStart
			// 
			this.menuDownStart.Index = 0;
			this.menuDownStart.Text = "ダウンロードスタート";
			this.menuDownStart.Click += new System.EventHandler(this.menuDownStart_Click);
			// 
			// menuDownStop
			// 
			this.menuDownStop.Index = 1;
			this.menuDownStop.Text = "ダウンロードストップ";
			this.menuDownStop.Click += new System.EventHandler(this.menuDownStop_Click);
			// 
			// menuSaveImage
			// 
			this.menuSaveImage.Index = 2;
			this.menuSaveImage.Text = "画像の保存";
			this.menuSaveImage.Click += new System.EventHandler(this.menuSaveImage_Click);
			// 
			// menuView
			// 
			this.menuView.Index = 2;
			this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuOriginalViewer});
			this.menuView.Text = "表示(&V)";
			// 
			// menuOriginalViewer
			// 
			this.menuOriginalViewer.Index = 0;
			this.menuOriginalViewer.Text = "オリジナルビューア(&O)";
			this.menuOriginalViewer.Click += new System.EventHandler(this.menuOriginalViewer_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 264);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(376, 22);
			this.statusBar.TabIndex = 5;
			this.statusBar.Text = "statusBar";
			// 
			// menuTool
			// 
			this.menuTool.Index = 3;
			this.menuTool.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuOption});
			this.menuTool.Text = "ツール(&T)";
			// 
			// menuOption
			// 
			this.menuOption.Index = 0;
			this.menuOption.Text = "オプション(&O)...";
			this.menuOption.Click += new System.EventHandler(this.menuOption_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(376, 286);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.thumbViewer1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "NijiConn.";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		/// <summary>
		/// Returns null on any failure (network, stream or decode), because the empty catch
		/// swallows the exception; callers must check for null.
		/// </summary>
		public System.Drawing.Image downloadImage(string url) {
			System.Drawing.Image image = null;
			WebClient webClient = null;
			System.IO.Stream stream = null;
			try {
				webClient = new WebClient();
				stream = webClient.OpenRead(url);
				// GDI+ reads the stream again when the image is saved, so the image keeps a copy
				// that stays open.
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				stream.CopyTo(memoryStream);
				// Rewinds the copy so FromStream starts at the first byte and not at the end where
				// CopyTo left it.
				memoryStream.Position = 0;
				image = System.Drawing.Image.FromStream(memoryStream);
			} catch {
			} finally {
				if (stream != null) stream.Close();
				if (webClient != null) webClient.Dispose();
			}

			return image;
		}

		/// <summary>
		/// Runs on the worker thread and loops until working is cleared, rereading the thread a second
		/// after each pass; the counter i is not reset between passes, so once more than 51 images
		/// have been attempted every later pass adds nothing.
		/// A link tried before, by this worker or an earlier one, is neither downloaded nor added again.
		/// </summary>
		private void down() {
			int i = 0;
			// The thread that is fetched on every pass.
			string url = "http://yomi.bbspink.com/ascii2d/dat/1217856006.dat";
			do {
				string[] imgUrlList;
				try {
					imgUrlList = wi2ch.getImageUrlList(url);
				} catch (WebException) {
					// The thread could not be read: this pass finds no links and the next reads it again.
					imgUrlList = new string[0];
				}
				// Overwritten on each pass, so the status shows the size of the latest list even
				// when most of its links are skipped.
				totalImgNum = imgUrlList.Length;
				foreach (string imgUrl in imgUrlList) {
					if (!working) {
						break;
					}
					// Attempts run while i is 0 to 50; after the 51st attempt i is 51 and this
					// check ends the pass.
					if (50 < i) {
						break;
					}
					if (triedUrls.Contains(imgUrl)) {
						continue;
					}
					// Recorded before the download, so a link that fails to download is not tried
					// again either.
					triedUrls.Add(imgUrl);
					System.Drawing.Image tempImg = this.downloadImage(imgUrl);
					if (tempImg != null) {
						WebImage webImage = new WebImage(imgUrl);
						webImage.setImage(tempImg);
						this.addToThumbViewer(webImage);
					}
					// Counted whether or not the download produced an image.
					i += 1;
				}
				Thread.Sleep(1000);
			} while (working);
			working = false;
		}
		
		private delegate void addToThumbViewerDelegate(WebImage webImage);
		/// <summary>
		/// Called from the worker; Invoke blocks it until the UI thread has added the image, so the
		/// count and the viewer change only on the UI thread.
		/// </summary>
		private void addToThumbViewer(WebImage webImage) {
			if (InvokeRequired) {
				addToThumbViewerDelegate d = new addToThumbViewerDelegate(addToThumbViewer);
				object[] obj = {webImage};
				Invoke(d, obj);
			} else {
				imgCount++;
				// For example, the third image added while the latest list holds 40 links shows
				// "Images : 3/40".
				statusBar.Text = string.Format("Images : {0}/{1}", imgCount, totalImgNum);
				thumbViewer1.Add(webImage);
			}
		}

		/// <summary>
		/// 実際に画像を保存する。
		/// </summary>
		public void saveImages() {
			WebImage[] saveImages = thumbViewer1.getSaveImages();
			// With nothing to save, no folder is created and no file is written.
			if (saveImages.Length <= 0) return;

			//フォルダのひな形作成
			System.DateTime dateTime = DateTime.Now;
			string saveDir = string.Empty;
			// saveDirUnit 0 gives a day folder and any other value gives a month folder; D2 pads
			// to two digits, so month 3 becomes 03.
			if (appSettings.saveDirUnit == 0) {
				saveDir = string.Format("{0}{1,0:D2}{2,0:D2}", dateTime.Year, dateTime.Month, dateTime.Day);
			} else {
				saveDir = string.Format("{0}{1,0:D2}", dateTime.Year, dateTime.Month);
			}

			//画像の保存先を確認(さらにそれに沿ってフォルダ作成)
			string rootPath = appSettings.rootPath;
			// An empty root falls back to an img folder under the current working directory.
			if (rootPath == "") {
				rootPath = "img";
				if (!Directory.Exists(rootPath)) Directory.CreateDirectory(rootPath);
			}
			string outputDir = Path.Combine(rootPath, saveDir);
			// CreateDirectory also creates a missing root when rootPath is set but does not exist
			// yet.
			if (!Directory.Exists(outputDir)) Directory.CreateDirectory(outputDir);

			// One counter serves the whole loop, so each image takes the next free number; with
			// testPic0 and testPic1 already present, the first image becomes testPic2.
			int i = 0;
			foreach (WebImage image in saveImages) {
				// Names already in the folder are skipped, so a second save on the same day or
				// month adds to the earlier files.
				while (File.Exists(Path.Combine(outputDir, string.Format("testPic{0}.jpg", i)))) i++;
				string filename = string.Format("testPic{0}.jpg", i);
				string outputFilename = Path.Combine(outputDir, filename);
				// Always written as JPEG, whatever format was downloaded.
				image.getImage().Save(outputFilename, System.Drawing.Imaging.ImageFormat.Jpeg);
				i++;
			}
		}

		#region MenuEvents
		private void menuExit_Click(object sender, System.EventArgs e)
		{
			// The worker is a background thread, so it does not keep the process alive after Exit.
			this.working = false;
			Application.Exit();
		}

		private void menuOriginalViewer_Click(object sender, System.EventArgs e)
		{
			thumbViewer1.openOriginalViewForm();
		}

		private void menuDownStart_Click(object sender, System.EventArgs e)
		{
			this.working = true;
			// A worker that is still running (after Stop it ends at its next check) carries on, so
			// no second one is started.
			if (this.workerThread != null && this.workerThread.IsAlive) return;
			this.workerThread = new Thread(new ThreadStart(down));
			this.workerThread.Name = "AddImage";
			//メイン画面が終了した際、スレッドは残したまま終了してしまうため、
			this.workerThread.IsBackground = true;
			this.workerThread.Start();
		}

		private void menuDownStop_Click(object sender, System.EventArgs e)
		{
			// The worker notices at its next check, before the next link or after the one-second
			// pause, so a download already in progress still completes.
			this.working = false;
		}

		private void menuSaveImage_Click(object sender, System.EventArgs e)
		{
			this.saveImages();
		}
		#endregion

		private void menuOption_Click(object sender, System.EventArgs e)
		{
			// Modal; the dialog edits the same Settings object that saveImages reads, so an
			// applied change takes effect at the next save.
			optionForm.ShowDialog(this);
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// A missing file gives null, which falls back to defaults (empty root, month folders).
			this.appSettings = optionForm.loadSetting();
			if (this.appSettings == null) this.appSettings = new Settings();
			// Hands over this same instance so the form and the dialog read and change one object.
			this.optionForm.setSettingInstance(appSettings);
		}

		protected override void OnClosed(EventArgs e)
		{
			statusBar.Text = "スレッド停止中...";
			if (this.workerThread != null && this.workerThread.IsAlive) this.workerThread.Suspend();
			statusBar.Text = "終了します";
			base.OnClosed (e);
		}

	}
}
