/*
 * Drives FormDownload against a local HttpListener mirror inside a temporary working directory.
 * Serve answers each request from _files or with 404, and it can pause halfway through a body
 * until _gate is set, which lets a test observe partial progress. Tests either build the form on
 * the test thread and poll its named controls through WaitFor, or run the app as a child process
 * when a successful update would end the process. Dispose releases the gate before closing the
 * listener and deleting the directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace SmartDownload.Tests
{
    public class UpdateTests : IDisposable
    {
        private const string NAME = "Demo";
        private const string WEB = "http://www.example.com";

        private readonly string _oldDir = Environment.CurrentDirectory;
        /// <summary>
        /// A random folder under the temp path; the app folder sits one level below it, so a file
        /// escaping the app folder would land here.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _dir;
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _mirror;
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        // 下载点发送前一半内容后等待放行
        private readonly ManualResetEvent _gate = new ManualResetEvent(true);

        public UpdateTests()
        {
            _dir = Path.Combine(_root, "app");
            Directory.CreateDirectory(_dir);
            // The form's relative files such as __build.zip and the started marker resolve against
            // this directory.
            Environment.CurrentDirectory = _dir;

            // Binding to port 0 finds a free port, which is released again so HttpListener can
            // take it; the gap in between is not guarded.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _mirror = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            _listener.Prefixes.Add(_mirror);
            _listener.Start();
            // Background, so a thread blocked in GetContext does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Set first so a Serve thread held mid-body can finish before the listener closes.
            _gate.Set();
            _listener.Close();
            Environment.CurrentDirectory = _oldDir;
            Directory.Delete(_root, true);
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = _listener.GetContext();
                    byte[] body;
                    // Keys are the request path without its leading slash, so the URL ending
                    // /good.zip matches the key good.zip.
                    if (!_files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body))
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        continue;
                    }
                    // The full length is announced up front, so the client can compute progress
                    // while only half the body has arrived.
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length / 2);
                    context.Response.OutputStream.Flush();
                    _gate.WaitOne();
                    context.Response.OutputStream.Write(body, body.Length / 2, body.Length - body.Length / 2);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // 监听已关闭
            }
        }

        private static byte[] Zip(Dictionary<string, byte[]> entries)
        {
            MemoryStream zipped = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(zipped))
            {
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    zip.PutNextEntry(new ZipEntry(entry.Key));
                    zip.Write(entry.Value, 0, entry.Value.Length);
                }
            }
            // Read after the using block, because the zip is only complete once ZipOutputStream is
            // disposed.
            return zipped.ToArray();
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 100 ms, about 20 seconds, then returns one last check of
            // the condition.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                // 窗体在测试线程上创建，更新线程的Invoke要靠这里处理
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return condition();
        }

        private static string Show(Form form, string control)
        {
            // Looks up only direct children of the form by name.
            return form.Controls[control].Text;
        }

        private FormDownload Update(params string[] mirrors)
        {
            // Mirrors follow the fixed name and site as weight and URL pairs.
            List<string> args = new List<string> { NAME, WEB };
            args.AddRange(mirrors);
            return new FormDownload(args.ToArray());
        }

        private void AssertFailed(FormDownload form)
        {
            // Waiting for both the 100% label and the removal of __build.zip means the failure
            // path has finished its cleanup.
            Assert.True(WaitFor(() => Show(form, "lblProgress") == "100%" && !File.Exists("__build.zip")));
            Assert.Equal(NAME + "版本更新不成功!", Show(form, "lblInfo"));
            Assert.Contains("请到官网手动下载最新版。\r\n官网地址：" + WEB, Show(form, "tbxLog"));
        }

        [Fact]
        public void UpdatesFromNextMirrorUnpacksAndStarts()
        {
            // The test assembly itself serves as the new executable, because its own Program.Main
            // leaves the started marker when it is run.
            byte[] exe = File.ReadAllBytes(typeof(UpdateTests).Assembly.Location);
            _files["good.zip"] = Zip(new Dictionary<string, byte[]>
            {
                { NAME + ".exe", exe },
                { "sub/readme.txt", Encoding.UTF8.GetBytes("new") }
            });

            // 权重使最后一个下载点（404）先试，回到第一个下载点成功；成功后关闭会退出进程，所以作为子进程启动
            ProcessStartInfo info = new ProcessStartInfo(typeof(FormDownload).Assembly.Location,
                string.Join(" ", NAME, WEB, "0", _mirror + "good.zip", "1", _mirror + "missing.zip"));
            info.UseShellExecute = false;
            using (Process child = Process.Start(info))
            {
                // An exit code of 0 within 20 seconds is the app's normal close after a successful
                // update.
                Assert.True(child.WaitForExit(20000));
                Assert.Equal(0, child.ExitCode);
            }

            // The marker is polled because the started program may run after the updater has
            // already exited.
            Assert.True(WaitFor(() => File.Exists("started")));
            Assert.Equal(exe, File.ReadAllBytes(NAME + ".exe"));
            Assert.Equal("new", File.ReadAllText(Path.Combine("sub", "readme.txt")));
            Assert.False(File.Exists("__build.zip"));
        }

        [Fact]
        public void AllMirrorsFailing()
        {
            Thread formThread = Thread.CurrentThread;
            bool otherThread = false;
            using (FormDownload form = Update("1", _mirror + "a.zip", "1", _mirror + "b.zip"))
            {
                // Records whether any log update came from a thread other than the one the form
                // was created on.
                form.Controls["tbxLog"].TextChanged += delegate { otherThread |= Thread.CurrentThread != formThread; };
                AssertFailed(form);
                Assert.False(otherThread);
                Assert.Contains("(404)", Show(form, "tbxLog"));
                // A failed update must leave the app folder empty, including no __build.zip.
                Assert.Empty(Directory.GetFileSystemEntries(_dir));
            }
        }

        [Fact]
        public void ShowsProgressThenRefusesFileThatIsNoZip()
        {
            // 10000 zero bytes, so the server holds after exactly 5000 of them.
            byte[] notZip = new byte[10000];
            _files["bad.zip"] = notZip;
            // The expected error text is taken from SharpZipLib itself for the same bytes, so the
            // log check does not depend on its wording.
            string unzipError = Assert.ThrowsAny<Exception>(() => new ZipInputStream(new MemoryStream(notZip)).GetNextEntry()).Message;
            // Reset makes Serve stop after the first half until the test sets the gate again.
            _gate.Reset();

            using (FormDownload form = Update("1", _mirror + "bad.zip"))
            {
                // 2步初始 + 收到一半内容时的95步的一半
                Assert.True(WaitFor(() => Show(form, "lblProgress") == "49%"));
                _gate.Set();
                AssertFailed(form);
                Assert.Contains(unzipError, Show(form, "tbxLog"));
            }
        }

        [Fact]
        public void RefusesEntryOutsideFolder()
        {
            // An entry name that climbs out of the extraction folder.
            _files["slip.zip"] = Zip(new Dictionary<string, byte[]> { { "../outside.txt", Encoding.UTF8.GetBytes("x") } });

            using (FormDownload form = Update("1", _mirror + "slip.zip"))
            {
                AssertFailed(form);
                Assert.Contains("../outside.txt", Show(form, "tbxLog"));
                // The check looks in _root, the parent of the app folder, where this entry would
                // have been written.
                Assert.False(File.Exists(Path.Combine(_root, "outside.txt")));
            }
        }
    }

    static class Program
    {
        /// <summary>
        /// 作为更新包里的主程序被启动时，留下记号
        /// </summary>
        static void Main()
        {
            // Created in the working directory of whoever starts it, which in the update test is
            // the app folder.
            File.Create("started").Close();
        }
    }
}
