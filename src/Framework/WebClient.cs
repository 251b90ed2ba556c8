/*
 * Downloads the full body of one HTTP request into memory. A caller sets Url, InputMethod and
 * optionally IsAddCookie, then calls Connect, which reads the response in 2048-byte chunks into a
 * MemoryStream and finally exposes it as OutputContentBytes. When progress is requested,
 * OnShowProgress is raised after each chunk with the running share of progressSteps received so
 * far.
 */
using System.IO;
using System.Net;

namespace SmartDownload.Framework
{
    /// <summary>
    /// 网络请求类
    /// </summary>
    class WebClient
    {
        /// <summary>
        /// Size of each read from the response stream; a chunk may come back smaller than this.
        /// </summary>
        private static readonly int BUFFER_SIZE = 2048;

        /// <summary>
        /// Kept for the life of the instance, so cookies from one Connect are sent again on later
        /// calls when IsAddCookie is set.
        /// </summary>
        private CookieContainer _cookieContainer = new CookieContainer();

        /// <summary>
        /// 请求方式
        /// </summary>
        internal enum Method
        {
            GET
        }

        /// <summary>
        /// 输出类型
        /// </summary>
        internal enum OutputType
        {
            Byte
        }

        /// <summary>
        /// 显示进度
        /// </summary>
        /// <param name="progressCount">已完成的进度步数</param>
        internal delegate void ShowProgress(int progressCount);

        /// <summary>
        /// 接收数据时显示进度
        /// </summary>
        internal event ShowProgress OnShowProgress;

        /// <summary>
        /// 请求方式
        /// </summary>
        internal Method InputMethod { get; set; }

        /// <summary>
        /// 请求地址
        /// </summary>
        internal string Url { get; set; }

        /// <summary>
        /// 是否保留Cookie
        /// </summary>
        internal bool IsAddCookie { get; set; }

        /// <summary>
        /// 输出类型
        /// </summary>
        internal OutputType OutputContentType { get; set; }

        /// <summary>
        /// 返回的全部内容
        /// </summary>
        internal byte[] OutputContentBytes { get; private set; }

        /// <summary>
        /// 连接服务器，不显示进度
        /// </summary>
        internal void Connect()
        {
            Connect(false, 0);
        }

        /// <summary>
        /// 连接服务器，读取返回的全部内容，请求失败时抛出异常
        /// </summary>
        /// <param name="showProgress">是否显示进度</param>
        /// <param name="progressSteps">进度总步数</param>
        internal void Connect(bool showProgress, int progressSteps)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // The enum member name is sent as the HTTP verb, so GET must stay spelled as the verb.
            request.Method = InputMethod.ToString();
            if (IsAddCookie)
            {
                request.CookieContainer = _cookieContainer;
            }

            // GetResponse throws a WebException for error statuses such as 404, so nothing below
            // runs and OutputContentBytes keeps its earlier value.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream content = new MemoryStream())
            {
                // This is -1 when the server sends no length, which turns progress reporting off
                // for the whole download.
                long total = response.ContentLength;
                byte[] data = new byte[BUFFER_SIZE];
                int size;
                while ((size = stream.Read(data, 0, data.Length)) > 0)
                {
                    content.Write(data, 0, size);
                    if (showProgress && total > 0 && OnShowProgress != null)
                    {
                        // The value is cumulative, not a step increment; with progressSteps 95 and
                        // total 10000, after 5000 bytes this gives 5000*95/10000 = 47, and the
                        // long multiplication happens before the division so small shares are not
                        // truncated to 0.
                        OnShowProgress((int)(content.Length * progressSteps / total));
                    }
                }
                OutputContentBytes = content.ToArray();
            }
        }
    }
}
