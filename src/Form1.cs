/*
 * Runs a self-updater window. The constructor reads a program name, a web address and mirror URLs
 * from the command line, then starts a worker thread. That thread downloads an archive from one
 * mirror, extracts it into the current directory, deletes it and launches the named executable.
 * The worker touches controls only through FeedBackInfo, ProgressSet, LogSet and FormClose, which
 * marshal back to the UI thread. Download and extraction failures report the error together with
 * the web address and leave the window open; closing the window ends the process.
 */
using ICSharpCode.SharpZipLib.Zip;
using SmartDownload.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
namespace SmartDownload
{
	public class Form1 : Form
	{
		/// <summary>
		/// These delegate types match the signatures of FormClose, FeedBackInfo, LogSet and
		/// ProgressSet, so each of those methods can re-invoke itself on the UI thread through
		/// Control.Invoke.
		/// </summary>
		private delegate void FeedBackInfoCallback(string message);

		private delegate void FormCloseCallback();

		private delegate void LogSetCallback(string message);

		private delegate void ProgressSetCallback(int processNum);

		/// <summary>
		/// Mirror URLs taken from the third argument onward; DownloadFile tries each one at most
		/// once per run.
		/// </summary>
		private string[] _downloadUrlList;

		private Thread _thread;

		/// <summary>
		/// This is a relative path, so the archive is written to and read from the process's
		/// current directory, which is also where UnZipFile extracts.
		/// </summary>
		private readonly string FILENAME = "__build.rar";

		private string _name = string.Empty;

		private string _web = string.Empty;

		private string _startFileName = string.Empty;

		private IContainer components;

		private ProgressBar pgbProgress;

		private Label lblInfo;

		private Process pcsStart;

		private TextBox tbxLog;

		private LinkLabel llblWeb;

		private Label lblToolTip;

		private Label lblNote;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
			this.pgbProgress = new ProgressBar();
			this.lblInfo = new Label();
			this.pcsStart = new Process();
			this.tbxLog = new TextBox();
			this.lblToolTip = new Label();
			this.llblWeb = new LinkLabel();
			this.lblNote = new Label();
			base.SuspendLayout();
			this.pgbProgress.Location = new Point(12, 25);
			this.pgbProgress.Name = "pgbProgress";
			this.pgbProgress.Size = new Size(305, 23);
			this.pgbProgress.TabIndex = 0;
			this.lblInfo.AutoSize = true;
			this.lblInfo.Location = new Point(12, 9);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new Size(97, 13);
			this.lblInfo.TabIndex = 1;
			this.lblInfo.Text = "获取下载信息......";
			this.pcsStart.StartInfo.Domain = "";
			this.pcsStart.StartInfo.FileName = "七雄军师.exe";
			this.pcsStart.StartInfo.LoadUserProfile = false;
			this.pcsStart.StartInfo.Password = null;
			this.pcsStart.StartInfo.StandardErrorEncoding = null;
			this.pcsStart.StartInfo.StandardOutputEncoding = null;
			this.pcsStart.StartInfo.UserName = "";
			this.pcsStart.SynchronizingObject = this;
			this.tbxLog.Location = new Point(12, 54);
			this.tbxLog.Multiline = true;
			this.tbxLog.Name = "tbxLog";
			this.tbxLog.ReadOnly = true;
			this.tbxLog.Size = new Size(305, 120);
			this.tbxLog.TabIndex = 2;
			this.tbxLog.Text = "获取下载信息......";
			this.lblToolTip.AutoSize = true;
			this.lblToolTip.Location = new Point(12, 194);
			this.lblToolTip.Name = "lblToolTip";
			this.lblToolTip.Size = new Size(235, 13);
			this.lblToolTip.TabIndex = 3;
			this.lblToolTip.Text = "如果更新失败，请到官网手动下载最新版。";
			this.llblWeb.AutoSize = true;
			this.llblWeb.LinkArea = new LinkArea(5, 27);
			this.llblWeb.Location = new Point(12, 212);
			this.llblWeb.Name = "llblWeb";
			this.llblWeb.Size = new Size(71, 17);
			this.llblWeb.TabIndex = 4;
			this.llblWeb.TabStop = true;
			this.llblWeb.Text = "官网地址 {0}";
			this.llblWeb.UseCompatibleTextRendering = true;
			this.llblWeb.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llblWeb_LinkClicked);
			this.lblNote.AutoSize = true;
			this.lblNote.ForeColor = Color.Red;
			this.lblNote.Location = new Point(12, 176);
			this.lblNote.Name = "lblNote";
			this.lblNote.Size = new Size(204, 13);
			this.lblNote.TabIndex = 5;
			this.lblNote.Text = "更新时请勿启动本目录下的{0}主程序!";
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(329, 238);
			base.Controls.Add(this.lblNote);
			base.Controls.Add(this.llblWeb);
			base.Controls.Add(this.lblToolTip);
			base.Controls.Add(this.tbxLog);
			base.Controls.Add(this.lblInfo);
			base.Controls.Add(this.pgbProgress);
			base.Icon = (Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.Name = "Form1";
			this.Text = "{0}更新程序";
			base.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// Expects args as name, web address, then one or more download URLs; with fewer than three
		/// arguments the process exits before any control is built.
		/// </summary>
		public Form1(string[] args)
		{
			if (args == null || args.Length <= 2)
			{
				MessageBox.Show("更新程序不能直接启动!", "更新程序", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Environment.Exit(0);
			}
			this.InitializeComponent();
			this._name = args[0];
			this._web = args[1];
			this._startFileName = this._name + ".exe";
			List<string> urlList = new List<string>();
			for (int i = 2; i < args.Length; i++)
			{
				urlList.Add(args[i]);
			}
			this._downloadUrlList = urlList.ToArray();
			this.Text = string.Format("{0}更新程序", this._name);
			this.lblNote.Text = string.Format("更新时请勿启动本目录下的{0}主程序!", this._name);
			this.llblWeb.Text = string.Format("官网地址 {0}", this._web);
			// Forcing handle creation lets the worker's Invoke calls marshal to this thread before
			// the form is shown, since Upgrade starts that thread immediately.
			this.CreateHandle();
			this.Upgrade();
		}

		private Form1()
		{
		}

		private void FormClose()
		{
			if (base.InvokeRequired)
			{
				Form1.FormCloseCallback method = new Form1.FormCloseCallback(this.FormClose);
				base.Invoke(method, new object[0]);
				return;
			}
			base.Close();
		}

		/// <summary>
		/// When called off the UI thread it re-enters itself through a synchronous Invoke, so the
		/// worker waits until the label is updated; ProgressSet, LogSet and FormClose follow the
		/// same pattern.
		/// </summary>
		public void FeedBackInfo(string message)
		{
			if (base.InvokeRequired)
			{
				Form1.FeedBackInfoCallback method = new Form1.FeedBackInfoCallback(this.FeedBackInfo);
				base.Invoke(method, new object[]
				{
					message
				});
				return;
			}
			this.lblInfo.Text = message;
		}

		public void ProgressSet(int processNum)
		{
			if (base.InvokeRequired)
			{
				Form1.ProgressSetCallback method = new Form1.ProgressSetCallback(this.ProgressSet);
				base.Invoke(method, new object[]
				{
					processNum
				});
				return;
			}
			this.pgbProgress.Value = processNum;
		}

		private void LogSet(string message)
		{
			if (base.InvokeRequired)
			{
				Form1.LogSetCallback method = new Form1.LogSetCallback(this.LogSet);
				base.Invoke(method, new object[]
				{
					message
				});
				return;
			}
			this.tbxLog.AppendText("\r\n" + message);
		}

		private void Upgrade()
		{
			this._thread = new Thread(new ThreadStart(this.UpgradeProcess));
			this._thread.Start();
		}

		/// <summary>
		/// Progress goes 1, 10, then 59 after the download, 60 before extraction, 99 after cleanup
		/// and 100 at the end. If the download fails, DownloadFile reports it itself and this
		/// method just returns.
		/// </summary>
		private void UpgradeProcess()
		{
			this.ProgressSet(1);
			this.FeedBackInfo("正在更新（请勿关闭本程序）......");
			this.LogSet("正在更新......");
			this.ProgressSet(10);
			if (this.DownloadFile())
			{
				this.FeedBackInfo("安装更新（请勿关闭本程序）......");
				this.LogSet("安装更新......");
				this.ProgressSet(60);
				string resultDesc;
				if (!this.UnZipFile(this.FILENAME, "", out resultDesc))
				{
					this.FeedBackInfo(this._name + "版本更新不成功!");
					this.LogSet(string.Concat(new string[]
					{
						resultDesc,
						"\r\n",
						this._name,
						"版本更新不成功!\r\n请到官网手动下载最新版。\r\n官网地址：",
						this._web
					}));
					this.ProgressSet(100);
					// The archive is removed on failure too; false suppresses the cleanup
					// messages.
					this.RemoveFile(false);
					return;
				}
				this.RemoveFile(true);
				this.FeedBackInfo("安装成功!");
				this.LogSet("安装成功! 感谢您的使用。");
				this.ProgressSet(100);
				// Replaces the designer's file name with the one built from the first argument
				// before launching.
				this.pcsStart.StartInfo.FileName = this._startFileName;
				this.pcsStart.Start();
				this.FormClose();
			}
		}

		/// <summary>
		/// Errors while deleting the archive are swallowed, so a locked file does not change the
		/// reported result.
		/// </summary>
		private void RemoveFile(bool isOk)
		{
			try
			{
				if (File.Exists(this.FILENAME))
				{
					File.Delete(this.FILENAME);
				}
				if (isOk)
				{
					this.FeedBackInfo("清除缓存成功!");
					this.LogSet("清除缓存成功!");
					this.ProgressSet(99);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns false with a message in err instead of throwing; any exception during
		/// extraction, including the path check, ends up in err.
		/// </summary>
		private bool UnZipFile(string zipFilePath, string unZipDir, out string err)
		{
			err = "";
			if (zipFilePath == string.Empty)
			{
				err = "压缩文件不能为空!";
				return false;
			}
			if (!File.Exists(zipFilePath))
			{
				err = "压缩文件不存在!";
				return false;
			}
			if (unZipDir == string.Empty)
			{
				unZipDir += ".\\";
			}
			try
			{
				string baseDir = Path.GetFullPath(unZipDir);
				// The trailing separator keeps the prefix check below from matching a sibling
				// folder such as "app2" when the base is "app".
				if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					baseDir += Path.DirectorySeparatorChar;
				}
				using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(zipFilePath)))
				{
					ZipEntry nextEntry;
					while ((nextEntry = zipInputStream.GetNextEntry()) != null)
					{
						// An entry whose resolved path leaves the target directory, e.g.
						// "..\x.exe", raises an IOException that aborts the whole extraction.
						string entryPath = Path.GetFullPath(Path.Combine(baseDir, nextEntry.Name));
						if (!entryPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
						{
							throw new IOException("压缩文件包含无效路径: " + nextEntry.Name);
						}
						string directoryName = Path.GetDirectoryName(nextEntry.Name);
						string fileName = Path.GetFileName(nextEntry.Name);
						if (directoryName.Length > 0)
						{
							Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
						}
						// Directory-only entries have an empty file name and only create folders;
						// files are overwritten by File.Create and copied in 2048-byte chunks
						// until Read returns 0.
						if (fileName != string.Empty)
						{
							using (FileStream fileStream = File.Create(entryPath))
							{
								int size;
								byte[] buffer = new byte[2048];
								while (true)
								{
									size = zipInputStream.Read(buffer, 0, buffer.Length);
									if (size <= 0)
									{
										break;
									}
									fileStream.Write(buffer, 0, size);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				err = ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tries every URL once, starting at a random index and wrapping around: with three URLs
		/// and start 2, indexes 2, 0, 1 are used. Only exceptions produce a log line, while a false
		/// return moves on silently. failDetail keeps the last exception message for the final
		/// report.
		/// </summary>
		private bool DownloadFile()
		{
			string failDetail = string.Empty;
			int start = 0;
			if (this._downloadUrlList.Length > 1)
			{
				Random random = new Random();
				start = random.Next(0, this._downloadUrlList.Length);
			}
			for (int i = start; i < this._downloadUrlList.Length + start; i++)
			{
				try
				{
					int index = i;
					if (index > this._downloadUrlList.Length - 1)
					{
						index = i - this._downloadUrlList.Length;
					}
					string url = this._downloadUrlList[index];
					if (this.DownloadFile(url))
					{
						this.FeedBackInfo("更新成功!");
						this.LogSet("更新成功!");
						this.ProgressSet(59);
						return true;
					}
				}
				catch (Exception ex)
				{
					if (this._downloadUrlList.Length > 1)
					{
						// Attempt number counted from the random start, not the URL's position in
						// the list.
						int downloadIndex = i - start + 1;
						this.LogSet("下载" + downloadIndex.ToString() + "点更新失败! ");
						if (downloadIndex < this._downloadUrlList.Length)
						{
							this.LogSet("正在下载" + (downloadIndex + 1).ToString() + "点更新......");
						}
					}
					else
					{
						this.LogSet("更新失败! ");
					}
					failDetail = ex.Message;
				}
			}
			this.FeedBackInfo(this._name + "版本更新不成功!");
			this.LogSet(string.Concat(new string[]
			{
				failDetail,
				"\r\n",
				this._name,
				"版本更新不成功!\r\n请到官网手动下载最新版。\r\n官网地址：",
				this._web
			}));
			this.ProgressSet(100);
			this.RemoveFile(false);
			return false;
		}

		/// <summary>
		/// Fetches the whole body into memory through the framework WebClient, then writes it to
		/// FILENAME. An empty or missing body returns false, while an exception from Connect
		/// propagates to the caller's catch.
		/// </summary>
		private bool DownloadFile(string url)
		{
			WebClient webClient = new WebClient();
			webClient.IsAddCookie = false;
			webClient.InputMethod = WebClient.Method.GET;
			webClient.Url = url;
			webClient.OutputContentType = WebClient.OutputType.Byte;
			webClient.Connect();
			if (webClient.OutputContentBytes == null || webClient.OutputContentBytes.Length <= 0)
			{
				return false;
			}
			try
			{
				// FileMode.Create truncates any archive left by an earlier attempt.
				using (FileStream fileStream = new FileStream(this.FILENAME, FileMode.Create, FileAccess.Write))
				{
					fileStream.Write(webClient.OutputContentBytes, 0, webClient.OutputContentBytes.Length);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Every close, including the one FormClose triggers after a successful launch, aborts the
		/// worker and ends the process with exit code 0.
		/// </summary>
		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this._thread != null)
			{
				try
				{
					this._thread.Abort();
				}
				catch (Exception)
				{
				}
				this._thread = null;
			}
			Environment.Exit(0);
		}

		private void llblWeb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.llblWeb.LinkVisited = true;
			// Opens the web address from the second argument through the shell's default handler.
			Process.Start(this._web);
		}
	}
}
