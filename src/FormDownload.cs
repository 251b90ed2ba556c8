#define UPDATER_DEBUG
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;

using SmartDownload.Framework;

namespace SmartDownload
{
    public partial class FormDownload : Form
    {
        private string _name = string.Empty;
        private string _web = string.Empty, _startFileName = string.Empty;
        private string[] _downloadUrlList;
        private int[] _downloadWeightList;

        private readonly string FILENAME = "__build.zip";
        private readonly string START_FILENAME = "{0}.exe";
        private readonly string TITLE = "{0}更新程序";
        private readonly string NOTE = "更新时请勿启动本目录下的{0}主程序!";
        private readonly string WEB = "官网地址 {0}";
        private readonly string TITLE_MESSAGE = "更新程序";
        private readonly string START_ERROR_MESSAGE = "更新程序不能直接启动!";
        private readonly string LINE_SPLIT = "\r\n";
        private readonly string DIR_CURRENT = @".\";
        private readonly string FOLDER_SPLIT = Path.DirectorySeparatorChar.ToString();

        private readonly string PROCESS_DOWNLOAD = "正在更新（请勿关闭本程序）......";
        private readonly string PROCESS_DOWNLOAD_LOG = "正在更新（请耐心等待）......";
        private readonly string PROCESS_DOWNLOAD_SUCCESS = "更新成功!";
        private readonly string PROCESS_DOWNLOAD_SUCCESS_LOG = "更新成功!";
        private readonly string PROCESS_INSTALL = "安装更新（请勿关闭本程序）......";
        private readonly string PROCESS_INSTALL_LOG = "安装更新......";
        private readonly string PROCESS_NOT_SUCCESS = "{0}版本更新不成功!";
        private readonly string PROCESS_NOT_SUCCESS_LOG = "{0}\r\n{1}版本更新不成功!\r\n请到官网手动下载最新版。\r\n官网地址：{2}";
        private readonly string PROCESS_SUCCESS = "安装成功!";
        private readonly string PROCESS_SUCCESS_LOG = "安装成功! 感谢您的使用。";
        private readonly string PROCESS_CLEAR = "清除缓存成功!";
        private readonly string PROCESS_CLEAR_LOG = "清除缓存成功!";
        private readonly string PROCESS_FILE_EMPTY = "压缩文件不能为空!";
        private readonly string PROCESS_FILE_NOT_EXIST = "压缩文件不存在!";
        private readonly string PROCESS_NOT_SUCCESS_DETAIL = "下载{0}点更新失败! ";
        private readonly string PROCESS_DOWNLOAD_DETAIL = "正在下载{0}点更新......";
        private readonly string PROCESS_FAILED = "更新失败! ";

        private readonly string PROGRESS_FORMAT = "{0}%";

        private readonly int PROGRESS_INIT_STEPS = 2;
        private readonly int PROGRESS_DOWNLOAD_STEPS = 95;
        private readonly int PROGRESS_FINISH_STEPS = 3;
        private readonly int PROGRESS_INIT_STEP = 1;
        private readonly int PROGRESS_FINISH_STEP = 99;

        private Thread _thread;

        #region 构造方法
        public FormDownload(string[] args)
        {
            // 如果启动参数小于等于2或者不是成对的参数，不允许启动
            if (args == null || args.Length <= 2 || (args.Length % 2) == 1)
            {
                MessageBox.Show(START_ERROR_MESSAGE, TITLE_MESSAGE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Environment.Exit(0);
            }

            InitializeComponent();

            _name = args[0];
            _web = args[1];
            _startFileName = string.Format(START_FILENAME, _name);

            List<string> urlList = new List<string>();
            List<int> weightList = new List<int>();

            for (int i = 2; i < args.Length; i += 2)
            {
                int weight;

                try
                {
                    weight = Convert.ToInt32(args[i]);
                }
                catch
                {
                    weight = 0;
                }

                weightList.Add(weight);
                urlList.Add(args[i + 1]);
            }

            _downloadWeightList = weightList.ToArray();
            _downloadUrlList = urlList.ToArray();

            Text = string.Format(TITLE, _name);
            lblNote.Text = string.Format(NOTE, _name);
            llblWeb.Text = string.Format(WEB, _web);

            // 先创建窗口句柄，更新线程才能通过Invoke访问控件
            CreateHandle();
            Upgrade();
        }

        private FormDownload()
        {
        }
        #endregion

        #region 委托实现

        #region 关闭
        private delegate void FormCloseCallback();
        private void FormClose()
        {
            if (this.InvokeRequired)
            {
                FormCloseCallback d = new FormCloseCallback(FormClose);
                this.Invoke(d);
            }
            else
            {
                Close();
            }
        }
        #endregion

        #region 信息反馈
        private delegate void FeedBackInfoCallback(string message);
        public void FeedBackInfo(string message)
        {
            if (this.InvokeRequired)
            {
                FeedBackInfoCallback d = new FeedBackInfoCallback(FeedBackInfo);
                this.Invoke(d, new object[] { message });
            }
            else
            {
                lblInfo.Text = message;
            }
        }
        #endregion

        #region 进度设置
        private delegate void ProgressSetCallback(int processNum);
        public void ProgressSet(int processNum)
        {
            if (this.InvokeRequired)
            {
                ProgressSetCallback d = new ProgressSetCallback(ProgressSet);
                this.Invoke(d, new object[] { processNum });
            }
            else
            {
#if UPDATER_DEBUG
                pgbProgress.Value = processNum;
                lblProgress.Text = string.Format(PROGRESS_FORMAT, processNum);
#endif
            }
        }
        #endregion

        #region 日志记录
        private delegate void LogSetCallback(string message);
        private void LogSet(string message)
        {
            if (this.InvokeRequired)
            {
                LogSetCallback d = new LogSetCallback(LogSet);
                this.Invoke(d, new object[] { message });
            }
            else
            {
#if UPDATER_DEBUG
                tbxLog.AppendText(LINE_SPLIT + message);
#endif
            }
        }
        #endregion

        #endregion

        #region 更新实现
        private void Upgrade()
        {
            _thread = new Thread(new ThreadStart(UpgradeProcess));
            _thread.Start();
        }

        private void UpgradeProcess()
        {
            ProgressSet(PROGRESS_INIT_STEP);
            
            FeedBackInfo(PROCESS_DOWNLOAD);
            LogSet(PROCESS_DOWNLOAD_LOG);
            ProgressSet(PROGRESS_INIT_STEPS);
            
            if (DownloadFile())
            {
                FeedBackInfo(PROCESS_INSTALL);
                LogSet(PROCESS_INSTALL_LOG);
                ProgressSet(PROGRESS_INIT_STEPS + PROGRESS_DOWNLOAD_STEPS);
                
                string resultDesc = string.Empty;

                if (!UnZipFile(FILENAME, string.Empty, out resultDesc))
                {
                    FeedBackInfo(string.Format(PROCESS_NOT_SUCCESS, _name));
                    LogSet(string.Format(PROCESS_NOT_SUCCESS_LOG, resultDesc, _name, _web));
                    ProgressSet(PROGRESS_INIT_STEPS + PROGRESS_DOWNLOAD_STEPS + PROGRESS_FINISH_STEPS);

                    RemoveFile(false);
                }
                else
                {
                    RemoveFile(true);

                    FeedBackInfo(PROCESS_SUCCESS);
                    LogSet(PROCESS_SUCCESS_LOG);
                    ProgressSet(PROGRESS_INIT_STEPS + PROGRESS_DOWNLOAD_STEPS + PROGRESS_FINISH_STEPS);

                    // 启动 
                    pcsStart.StartInfo.FileName = _startFileName;
                    pcsStart.Start();
                    FormClose();
                }
            }
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 删除缓存文件
        /// </summary>
        /// <param name="isOk">下载成功</param>
        private void RemoveFile(bool isOk)
        {
            try
            {
                if (File.Exists(FILENAME))
                {
                    File.Delete(FILENAME);
                }
                if (isOk)
                {
                    FeedBackInfo(PROCESS_CLEAR);
                    LogSet(PROCESS_CLEAR_LOG);
                    ProgressSet(PROGRESS_FINISH_STEP);
                }
            }
            catch
            {
                
            }
            
        }
        /// <summary>
        /// 解压下载的更新文件
        /// </summary>
        /// <param name="zipFilePath">更新文件</param>
        /// <param name="unZipDir">解压目录</param>
        /// <param name="err">错误信息</param>
        /// <returns>是否解压成功</returns>
        private bool UnZipFile(string zipFilePath, string unZipDir, out string err)
        {
            err = string.Empty;
            if (zipFilePath == string.Empty)
            {
                err = PROCESS_FILE_EMPTY;
                return false;
            }
            if (!File.Exists(zipFilePath))
            {
                err = PROCESS_FILE_NOT_EXIST;
                return false;
            }
            if (unZipDir == string.Empty)
            {
                unZipDir += DIR_CURRENT;
            }
            try
            {
                string baseDir = Path.GetFullPath(unZipDir);
                if (!baseDir.EndsWith(FOLDER_SPLIT))
                {
                    baseDir += FOLDER_SPLIT;
                }
                using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFilePath)))
                {
                    ZipEntry theEntry;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        string targetPath = Path.GetFullPath(unZipDir + theEntry.Name);
                        if (!targetPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException(theEntry.Name);
                        }
                        string directoryName = Path.GetDirectoryName(theEntry.Name);
                        string fileName = Path.GetFileName(theEntry.Name);
                        if (directoryName.Length > 0)
                        {
                            Directory.CreateDirectory(unZipDir + directoryName);
                        }
                        if (fileName != String.Empty)
                        {
                            using (FileStream streamWriter = File.Create(unZipDir + theEntry.Name))
                            {
                                int size;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    size = s.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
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
        /// 权重
        /// </summary>
        /// <param name="weightList">权重列表</param>
        /// <returns>起始下载点序号</returns>
        private int GetStartFromWeight(int[] weightList)
        {
            int weightCount = 0;
            foreach (int weight in weightList)
            {
                weightCount += weight;
            }

            int randomNumber = GetRandom(0, weightCount);
            int startNumber = 0;
            int sum = 0;

            for (int i = 0; i < weightList.Length; i++)
            {
                sum += weightList[i];
                if (randomNumber < sum)
                {
                    startNumber = i;
                    break;
                }
            }

            return startNumber;
        }
        /// <summary>
        /// 获取随机数字
        /// </summary>
        /// <param name="from">下限</param>
        /// <param name="to">上限</param>
        /// <returns>随机数字</returns>
        private int GetRandom(int from, int to)
        {
            Random random = new Random();
            return random.Next(from, to);
        }
        #endregion

        #region 下载文件
        /// <summary>
        /// 下载文件
        /// </summary>
        private bool DownloadFile()
        {
            // 随机选择下载点
            int start = GetStartFromWeight(_downloadWeightList);

            string failDetail = string.Empty;

            for (int urlIndex = start; urlIndex < _downloadUrlList.Length + start; urlIndex++)
            {
                int index;
                string url;

                try
                {
                    index = urlIndex;

                    if (index > _downloadUrlList.Length - 1)
                    {
                        index = urlIndex - _downloadUrlList.Length;
                    }

                    url = _downloadUrlList[index];

                    ProgressSet(PROGRESS_INIT_STEPS);
                    if (DownloadFile(url))
                    {

                        FeedBackInfo(PROCESS_DOWNLOAD_SUCCESS);
                        LogSet(PROCESS_DOWNLOAD_SUCCESS_LOG);
                        ProgressSet(PROGRESS_INIT_STEPS + PROGRESS_DOWNLOAD_STEPS);

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    if (_downloadUrlList.Length > 1)
                    {
                        int downloadIndex = urlIndex - start + 1;

                        LogSet(string.Format(PROCESS_NOT_SUCCESS_DETAIL, downloadIndex.ToString()));

                        if (downloadIndex < _downloadUrlList.Length)
                        {
                            LogSet(string.Format(PROCESS_DOWNLOAD_DETAIL, (downloadIndex + 1).ToString()));
                        }
                    }
                    else
                    {
                        LogSet(PROCESS_FAILED);
                    }

                    failDetail = ex.Message;
                }
            }

            FeedBackInfo(string.Format(PROCESS_NOT_SUCCESS, _name));
            LogSet(string.Format(PROCESS_NOT_SUCCESS_LOG, failDetail, _name, _web));
            ProgressSet(PROGRESS_INIT_STEPS + PROGRESS_DOWNLOAD_STEPS + PROGRESS_FINISH_STEPS);

            // 如果下载失败 
            RemoveFile(false);
            return false;
        }

        private void ProgressSetEvent(int progressCount)
        {
            ProgressSet(PROGRESS_INIT_STEPS + progressCount);
        }

        private bool DownloadFile(string url)
        {
            WebClient wc = new WebClient();
            wc.OnShowProgress += new WebClient.ShowProgress(ProgressSetEvent);
            wc.IsAddCookie = false;
            wc.InputMethod = WebClient.Method.GET;
            wc.Url = url;
            // 输出类型设置为Byte
            wc.OutputContentType = WebClient.OutputType.Byte;
            // 连接服务器
            wc.Connect(true, PROGRESS_DOWNLOAD_STEPS);

            if (wc.OutputContentBytes == null || wc.OutputContentBytes.Length <= 0)
            {
                return false;
            }
            #region 保存zip文件
            try
            {
                using (FileStream stream = new FileStream(FILENAME, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(wc.OutputContentBytes, 0, wc.OutputContentBytes.Length);
                }
            }
            catch
            {
                return false;
            }
            #endregion
            return true;
        }
        #endregion

        #region 窗体退出事件
        private void FormDownload_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_thread != null)
            {
                try
                {
                    _thread.Abort();
                }
                catch (Exception)
                { }
                _thread = null;
            }
            Environment.Exit(0);
        }
        #endregion

        #region 事件实现

        #region 打开网站
        private void llblWeb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            llblWeb.LinkVisited = true;
            Process.Start(_web);
        }
        #endregion

        #endregion
    }
}
