/*
 * Runs a borderless window that installs or removes an add-on language pack for the game and shows
 * the result. At load the form locates the game directory, or takes a folder dropped on the
 * window, and checks whether every expected bundle already exists there. The install and restore
 * buttons start Run, which works on a background thread and posts every UI change back through Ui.
 * The directory and the busy flag are the state that gates both actions. Status text, colour and
 * progress live in fields that OnPaint draws, so changing them takes effect only once the form is
 * invalidated.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RobRunCN
{
    /// <summary>
    /// Main window. Everything except the buttons, the close and minimize labels, the site link and
    /// the footer label is drawn by hand in OnPaint.
    /// </summary>
    class MainForm : Form
    {
        const string OfficialSite = "https://community.example";
        readonly FlatBtn bInstall, bRestore, bGroup, bLive, bKook;
        readonly Label status;
        /// <summary>
        /// Log buffer that Say appends to. Nothing in this form shows it on screen.
        /// </summary>
        readonly System.Text.StringBuilder diag = new System.Text.StringBuilder();
        Bitmap logo;
        /// <summary>
        /// Status headline drawn in the bottom card. Callers change it through SetStatus, which
        /// also queues a repaint.
        /// </summary>
        string stateText = "准备就绪";
        string stateHint = "点击「一键汉化」开始 · 装好后从 Steam 启动游戏，进游戏默认就是中文";
        /// <summary>
        /// Stays as the default empty Color until the first SetStatus, and OnPaint falls back to
        /// the accent colour while it is empty.
        /// </summary>
        Color stateColor;
        /// <summary>
        /// Progress percentage for the bar in the bottom card. Values of zero or below, including
        /// the initial -1, draw no fill.
        /// </summary>
        int progress = -1;
        /// <summary>
        /// Null means no game directory is known, which keeps install and restore disabled.
        /// </summary>
        string gameDir;
        /// <summary>
        /// True while a worker thread is installing or removing. Run uses it to refuse a second
        /// concurrent start.
        /// </summary>
        bool busy;
        /// <summary>
        /// Cursor position in client coordinates when a drag began. MouseMove subtracts it so the
        /// grabbed point stays under the pointer.
        /// </summary>
        Point dragAt;
        bool dragging;

        public MainForm()
        {
            Text = "ROB RUN 简体中文汉化";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            // The hard-coded control bounds and OnPaint coordinates all assume this 980x720 client
            // area.
            ClientSize = new Size(980, 720);
            BackColor = Theme.Bg;
            DoubleBuffered = true;
            Font = Theme.UiFont(9f);

            bInstall = new FlatBtn { Text = "一键汉化", Accent = true };
            bInstall.SetBounds(28, 406, 258, 54);
            // true selects DoInstall and false selects DoUninstall. Both go through Run's busy,
            // directory and running-game checks.
            bInstall.Click += (s, e) => Run(true);

            bRestore = new FlatBtn { Text = "一键恢复原版" };
            bRestore.SetBounds(298, 406, 164, 54);
            bRestore.Click += (s, e) => Run(false);

            bGroup = new FlatBtn { Text = "加入 Q 群" };
            bGroup.SetBounds(474, 406, 140, 54);
            bGroup.Click += (s, e) => JoinGroup();

            bLive = new FlatBtn { Text = "B 站直播" };
            bLive.SetBounds(788, 406, 164, 54);
            bKook = new FlatBtn { Text = "加入 KOOK" };
            bKook.SetBounds(626, 406, 150, 54);
            bKook.Click += (s, e) => OpenUrl("https://kook.vip/AbCdEf");
            bLive.Click += (s, e) => OpenUrl("https://space.bilibili.com/10000000");

            status = new Label
            {
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Text = "ROB RUN 简体中文汉化工具 v1.0 · 不修改游戏任何原始文件",
                ForeColor = Theme.Dim,
                Font = Theme.UiFont(8.5f),
                BackColor = Color.Transparent
            };
            status.SetBounds(28, 656, 800, 22);

            Controls.Add(bInstall);
            Controls.Add(bRestore);
            Controls.Add(bGroup);
            Controls.Add(bKook);
            Controls.Add(bLive);
            Controls.Add(status);

            // With no border there is no title bar, so a press in the top 64 pixels starts a
            // manual window drag. Labels placed in that band take their own mouse events.
            MouseDown += (s, e) => { if (e.Y < 64) { dragging = true; dragAt = e.Location; } };
            MouseMove += (s, e) =>
            {
                if (dragging)
                {
                    // Example: grabbing at client (100, 20) and moving the pointer to screen (600,
                    // 300) places the window at (500, 280).
                    Point p = PointToScreen(e.Location);
                    Location = new Point(p.X - dragAt.X, p.Y - dragAt.Y);
                }
            };
            MouseUp += (s, e) => dragging = false;

            AddCloseButton();
            Load += (s, e) => Init();
            // A game folder dropped on the window is taken as the game directory.
            AllowDrop = true;
            DragEnter += (s, e) => { if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy; };
            // Only the first dropped path is used. ShowGame then re-runs the directory and install
            // checks on it.
            DragDrop += (s, e) => ShowGame(((string[])e.Data.GetData(DataFormats.FileDrop))[0]);
        }

        /// <summary>
        /// Builds the hand-drawn close and minimize glyphs and the site link that stand in for the
        /// missing title bar. Each one swaps colour on hover.
        /// </summary>
        void AddCloseButton()
        {
            var x = new Label
            {
                Text = "✕", AutoSize = false, TextAlign = ContentAlignment.MiddleCenter,
                Font = Theme.UiFont(11f), ForeColor = Theme.Dim, BackColor = Color.Transparent,
                Cursor = Cursors.Hand
            };
            x.SetBounds(940, 14, 28, 28);
            x.MouseEnter += (s, e) => x.ForeColor = Color.White;
            x.MouseLeave += (s, e) => x.ForeColor = Theme.Dim;
            x.Click += (s, e) => Close();
            Controls.Add(x);

            var dash = new Label
            {
                Text = "—", AutoSize = false, TextAlign = ContentAlignment.MiddleCenter,
                Font = Theme.UiFont(10f), ForeColor = Theme.Dim, BackColor = Color.Transparent,
                Cursor = Cursors.Hand
            };
            dash.SetBounds(906, 14, 28, 28);
            dash.MouseEnter += (s, e) => dash.ForeColor = Color.White;
            dash.MouseLeave += (s, e) => dash.ForeColor = Theme.Dim;
            dash.Click += (s, e) => WindowState = FormWindowState.Minimized;
            Controls.Add(dash);

            Label site = new Label
            {
                Text = "官网 community.example  ↗", AutoSize = false, TextAlign = ContentAlignment.MiddleRight,
                Font = Theme.UiFont(9f), ForeColor = Theme.Dim, BackColor = Color.Transparent,
                Cursor = Cursors.Hand
            };
            site.SetBounds(700, 18, 196, 26);
            site.MouseEnter += (s, e) => site.ForeColor = Theme.Accent;
            site.MouseLeave += (s, e) => site.ForeColor = Theme.Dim;
            site.Click += (s, e) => OpenUrl(OfficialSite);
            Controls.Add(site);
        }

        /// <summary>
        /// Paints the whole layout from top to bottom: background gradient, accent strip, logo,
        /// titles, info cards, then the status card. The status card reads stateText, stateHint,
        /// stateColor and progress, so any change to them appears on the next paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            using (LinearGradientBrush bg = new LinearGradientBrush(
                new Rectangle(0, 0, Width, 260), Theme.Bg, Theme.Bg2, LinearGradientMode.Vertical))
                g.FillRectangle(bg, 0, 0, Width, 260);
            using (SolidBrush b = new SolidBrush(Theme.Bg2))
                g.FillRectangle(b, 0, 260, Width, Height - 260);

            using (SolidBrush topbar = new SolidBrush(Theme.Accent))
                g.FillRectangle(topbar, 0, 0, Width, 3);

            if (logo != null)
                using (GraphicsPath lp = Theme.Round(new Rectangle(28, 16, 50, 50), 12))
                {
                    // The clip is saved and restored so that only the logo gets rounded corners.
                    // Later drawing would otherwise be cut to the 50x50 rounded square.
                    Region old = g.Clip;
                    g.SetClip(lp);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(logo, new Rectangle(28, 16, 50, 50));
                    g.Clip = old;
                }

            Theme.DrawText(g, "ROB RUN", Theme.UiFont(22f, FontStyle.Bold), Theme.Text, new Rectangle(92, 18, 300, 34), TextFormatFlags.Default);
            Theme.DrawText(g, "简体中文汉化", Theme.UiFont(13f), Theme.Accent, new Rectangle(92, 50, 400, 24), TextFormatFlags.Default);
            Theme.DrawText(g, "一键安装 · 不修改游戏原文件 · 随时完整还原", Theme.UiFont(8.5f), Theme.Dim, new Rectangle(258, 52, 500, 22), TextFormatFlags.Default);

            {
                // Feature card. A faint horizontal gradient and a 4-pixel accent stripe are each
                // clipped to the card's rounded outline before the clip is put back.
                Rectangle tr = new Rectangle(28, 92, 924, 102);
                using (GraphicsPath tp = Theme.Round(tr, 10))
                {
                    using (SolidBrush tb = new SolidBrush(Color.FromArgb(21, 26, 33)))
                        g.FillPath(tb, tp);
                    using (LinearGradientBrush tg = new LinearGradientBrush(
                        new Rectangle(tr.X, tr.Y, 420, tr.Height),
                        Color.FromArgb(30, Theme.Accent),
                        Color.FromArgb(0, Theme.Accent),
                        LinearGradientMode.Horizontal))
                    {
                        Region oldC = g.Clip;
                        g.SetClip(tp);
                        g.FillRectangle(tg, tr);
                        g.Clip = oldC;
                    }
                    using (Pen tpn = new Pen(Color.FromArgb(96, Theme.Accent)))
                        g.DrawPath(tpn, tp);
                    Region oldL = g.Clip;
                    g.SetClip(tp);
                    using (SolidBrush lb = new SolidBrush(Theme.Accent))
                        g.FillRectangle(lb, tr.X, tr.Y, 4, tr.Height);
                    g.Clip = oldL;
                }
                using (GraphicsPath badgePath = Theme.Round(new Rectangle(52, 107, 72, 19), 9))
                using (SolidBrush badgeBg = new SolidBrush(Theme.Accent))
                    g.FillPath(badgeBg, badgePath);
                Theme.DrawText(g, "功能说明", Theme.UiFont(7.8f, FontStyle.Bold), Color.FromArgb(16, 20, 16),
                    new Rectangle(52, 107, 72, 19), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                Theme.DrawText(g, "覆盖式汉化 · 不改动游戏任何文件", Theme.UiFont(12.5f, FontStyle.Bold), Theme.Text,
                    new Rectangle(134, 101, 780, 28), TextFormatFlags.Default);
                Theme.DrawText(g, "本软件只是在游戏上叠加了一层中文覆盖层：只在游戏目录里新增一份中文语言包，由游戏自己加载。",
                    Theme.UiFont(8.8f), Theme.Muted, new Rectangle(52, 141, 876, 20), TextFormatFlags.Default);
                Theme.DrawText(g, "不改动、不替换、不删除游戏的任何原始文件；卸载后原版分毫未动，随时可以完整还原。",
                    Theme.UiFont(8.8f), Theme.Muted, new Rectangle(52, 165, 876, 20), TextFormatFlags.Default);
            }

            DrawCard(g, new Rectangle(28, 204, 924, 112));
            Theme.DrawText(g, "【 ROB RUN 中文社区 】", Theme.UiFont(10.5f, FontStyle.Bold), Theme.Accent, new Rectangle(52, 220, 460, 22), TextFormatFlags.Default);
            Theme.DrawText(g, "开黑组队 · 攻略交流 · 汉化更新 · 一起玩", Theme.UiFont(8.8f), Theme.Text, new Rectangle(52, 242, 560, 20), TextFormatFlags.Default);
            {
                using (GraphicsPath fp = Theme.Round(new Rectangle(52, 264, 44, 18), 9))
                using (SolidBrush fb = new SolidBrush(Theme.Warm))
                    g.FillPath(fb, fp);
                Theme.DrawText(g, "福利", Theme.UiFont(7.5f, FontStyle.Bold), Color.FromArgb(26, 20, 8),
                    new Rectangle(52, 264, 44, 18), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            Theme.DrawText(g, "加入 Q 群免费提供游戏加速器 · 欧服专线加速，延迟更低更稳", Theme.UiFont(9f, FontStyle.Bold), Theme.Warm, new Rectangle(104, 262, 700, 20), TextFormatFlags.Default);
            Theme.DrawText(g, "Q 群  123456789", Theme.UiFont(9.5f, FontStyle.Bold), Theme.Text, new Rectangle(52, 290, 260, 22), TextFormatFlags.Default);
            Theme.DrawText(g, "Kook  888888888", Theme.UiFont(8.8f), Theme.Muted, new Rectangle(300, 291, 300, 20), TextFormatFlags.Default);
            Theme.DrawText(g, "community.example  官方社区", Theme.UiFont(8.8f), Theme.Muted, new Rectangle(620, 291, 300, 20), TextFormatFlags.Default);

            DrawCard(g, new Rectangle(28, 324, 924, 72));
            Theme.DrawText(g, "本软件完全免费", Theme.UiFont(10f, FontStyle.Bold), Theme.Warm, new Rectangle(52, 338, 300, 20), TextFormatFlags.Default);
            Theme.DrawText(g, "禁止任何形式的售卖、倒卖、捆绑收费。若你是付费买到的，请立即申请退款并向平台举报，我们从未授权任何人收费。",
                Theme.UiFont(8.6f), Theme.Muted, new Rectangle(52, 362, 876, 20), TextFormatFlags.Default);

            DrawCard(g, new Rectangle(28, 468, 924, 118));
            {
                // Before any SetStatus the dot uses the accent colour.
                Color dot = stateColor.IsEmpty ? Theme.Accent : stateColor;
                using (SolidBrush dotBg = new SolidBrush(dot))
                    g.FillEllipse(dotBg, new Rectangle(54, 522, 9, 9));
                Theme.DrawText(g, stateText, Theme.UiFont(13f, FontStyle.Bold), Theme.Text, new Rectangle(74, 508, 840, 32), TextFormatFlags.Default);
                Theme.DrawText(g, stateHint, Theme.UiFont(8.8f), Theme.Muted, new Rectangle(74, 542, 844, 20), TextFormatFlags.Default);
                Rectangle bar = new Rectangle(54, 568, 872, 4);
                using (GraphicsPath bp = Theme.Round(bar, 2))
                using (SolidBrush barBg = new SolidBrush(Color.FromArgb(33, 38, 48)))
                    g.FillPath(barBg, bp);
                // Only a positive progress value draws a fill. -1 after restore or after an error
                // leaves just the empty track.
                if (progress > 0)
                {
                    // The fill width scales 872 pixels by the percentage, with a floor of 2
                    // pixels. For example, 8 gives 69 pixels and 100 fills the whole track.
                    Rectangle fill = new Rectangle(bar.X, bar.Y, Math.Max(2, (int)(bar.Width * (progress / 100.0))), bar.Height);
                    using (GraphicsPath fp = Theme.Round(fill, 2))
                    using (SolidBrush fb = new SolidBrush(Theme.Accent))
                        g.FillPath(fb, fp);
                }
                Theme.DrawText(g, "免费软件 · 禁止任何形式的售卖 · 若你是付费买到的，请立即申请退款", Theme.UiFont(8.5f), Theme.Dim,
                    new Rectangle(28, 596, 924, 22), TextFormatFlags.Default);
                Theme.DrawText(g, "游戏加速器由「光年网游加速器」赞助 · 感谢支持", Theme.UiFont(8.5f), Color.FromArgb(196, Theme.Warm),
                    new Rectangle(28, 618, 924, 22), TextFormatFlags.Default);
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Draws one rounded card with a 10-pixel radius, a Theme.Card fill and a Theme.CardEdge
        /// outline.
        /// </summary>
        void DrawCard(Graphics g, Rectangle r)
        {
            using (GraphicsPath p = Theme.Round(r, 10))
            {
                using (SolidBrush b = new SolidBrush(Theme.Card)) g.FillPath(b, p);
                using (Pen pen = new Pen(Theme.CardEdge)) g.DrawPath(pen, p);
            }
        }

        /// <summary>
        /// Runs on Load, so the window handle exists before the logo sets Icon and before any
        /// status change calls Invalidate.
        /// </summary>
        void Init()
        {
            LoadLogo();
            Say("ROB RUN 简体中文汉化工具  v1.0");
            Say("");

            // Api.FindGame's result goes straight to ShowGame. A null result takes the not-found
            // branch there.
            ShowGame(Api.FindGame());
        }

        /// <summary>Shows the game directory that Init found or that was dropped on the window.</summary>
        void ShowGame(string dir)
        {
            gameDir = dir;
            // Without a game directory both actions are disabled, and ShowGame returns before any
            // install check.
            if (gameDir == null)
            {
                Say("[!] 没有自动找到游戏目录，请确认已通过 Steam 安装 ROB RUN。");
                SetStatus("未找到游戏目录", Theme.Bad);
                stateHint = "请确认已通过 Steam 安装 ROB RUN；或把游戏目录拖到窗口上再试。";
                bInstall.Enabled = false;
                bRestore.Enabled = false;
                return;
            }
            // Re-applying the busy state enables install and restore now that gameDir is set.
            Busy(busy);
            Say("游戏目录：" + gameDir);
            // Logs the language-pack directory derived from the game directory. Installed and
            // DoInstall derive it again on their own.
            string swd = Api.SwDir(gameDir);
            Say("语言包目录：" + swd);
            Say("");

            // stateHint is set directly, and Invalidate only queues a repaint, so the SetStatus
            // call right after it repaints with both new values.
            if (Installed())
            {
                Say("[状态] 已安装汉化。");
                stateHint = "已装好中文语言包 · 从 Steam 启动游戏，进游戏默认就是中文";
                SetStatus("已安装汉化", Theme.Ok);
            }
            else
            {
                Say("[状态] 当前为原版（未安装汉化）。");
                stateHint = "点击「一键汉化」开始 · 装好后从 Steam 启动游戏，进游戏默认就是中文";
                SetStatus("当前为原版", Theme.Dim);
            }
        }

        /// <summary>
        /// Loads the embedded logo and turns it into the window icon. Any failure is swallowed,
        /// which leaves logo null, and OnPaint then skips drawing it.
        /// </summary>
        void LoadLogo()
        {
            try
            {
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("RobRunCN.logo.png"))
                    if (s != null) logo = new Bitmap(s);
                if (logo != null) Icon = Icon.FromHandle(logo.GetHicon());
            }
            catch { }
        }

        /// <summary>
        /// Reports installed only when every name from Api.Bundles, mapped by ToZh0BundleName,
        /// exists in the language-pack directory. One missing file or any exception gives false. An
        /// empty Bundles list gives true.
        /// </summary>
        bool Installed()
        {
            try
            {
                string swd = Api.SwDir(gameDir);
                foreach (string b in Api.Bundles)
                    if (!File.Exists(Path.Combine(swd, Api.ToZh0BundleName(b)))) return false;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// These setters repaint because OnPaint draws the status fields. Say only appends to diag
        /// and queues no repaint.
        /// </summary>
        void SetStatus(string s, Color c) { stateText = s; stateColor = c; Invalidate(); }
        void SetProgress(int p) { progress = p; Invalidate(); }
        void Say(string s) { diag.AppendLine(s); }

        /// <summary>
        /// Runs the action at once on the UI thread. From the worker it posts the action with
        /// BeginInvoke and does not wait, so the worker goes on before the UI update happens.
        /// </summary>
        void Ui(Action a) { if (InvokeRequired) BeginInvoke(a); else a(); }

        /// <summary>
        /// Install and restore need both an idle state and a game directory. The group and live
        /// buttons need only an idle state.
        /// </summary>
        void Busy(bool on)
        {
            busy = on;
            bInstall.Enabled = !on && gameDir != null;
            bRestore.Enabled = !on && gameDir != null;
            bGroup.Enabled = !on;
            bLive.Enabled = !on;
            Cursor = on ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Refuses to start while busy, without a game directory, or while the game runs. Otherwise
        /// it marks the form busy and does the file work on a background thread, so the window
        /// keeps painting during the copies.
        /// </summary>
        void Run(bool install)
        {
            if (busy) return;
            if (gameDir == null)
            {
                MessageBox.Show("没有找到游戏目录。", "ROB RUN 汉化");
                return;
            }
            if (Api.GameRunning())
            {
                MessageBox.Show("检测到游戏正在运行，请先完全退出游戏再操作。", "ROB RUN 汉化", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Busy(true);
            // The worker touches no controls directly. Status, log, progress and dialogs all go
            // through Ui.
            var t = new System.Threading.Thread(delegate ()
            {
                try
                {
                    if (install) DoInstall(); else DoUninstall();
                }
                catch (Exception ex)
                {
                    bool elevate = false;
                    // A refused write when the process is not elevated offers to restart elevated
                    // with --install or --uninstall. The form closes only if the relaunch call
                    // reports success.
                    if (ex is UnauthorizedAccessException && !Api.IsElevated())
                    {
                        elevate = true;
                        Ui(() =>
                        {
                            SetStatus("需要管理员权限", Theme.Warm);
                            progress = -1; Invalidate();
                            var r = MessageBox.Show(
                                "写入游戏目录被系统拒绝了。\n\n" +
                                "点「是」：用管理员身份重新启动本程序（会弹一次系统确认），然后再点一次按钮就行。\n" +
                                "点「否」：先完全退出游戏再试。", "需要管理员权限",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                            if (r == DialogResult.Yes)
                            {
                                if (Api.RelaunchElevated(install ? "--install" : "--uninstall"))
                                    Close();
                                else
                                    MessageBox.Show("提权启动失败。请手动右键本程序 →「以管理员身份运行」。", "ROB RUN 汉化",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        });
                    }
                    // Every other failure, including a refused write while already elevated, gets
                    // a hint chosen by exception type plus the error dialog.
                    if (!elevate)
                    {
                        string hint = "";
                        // UnauthorizedAccessException is tested first. The else-if only adds the
                        // file-in-use hint for other IOException types.
                        if (ex is UnauthorizedAccessException)
                            hint = "\n\n没有写入权限。请先完全退出游戏；若仍失败，右键本程序「以管理员身份运行」，并检查杀毒软件是否拦截。";
                        else if (ex is IOException)
                            hint = "\n\n文件被占用，通常是游戏或 Steam 仍在运行，关闭后重试。";
                        Ui(() =>
                        {
                            Say("[错误] " + ex.Message + hint);
                            SetStatus("操作失败", Theme.Bad);
                            stateHint = "没有写入游戏目录 · 请完全退出游戏后重试；仍失败就右键本程序「以管理员身份运行」";
                            progress = -1; Invalidate();
                            MessageBox.Show(ex.Message + hint, "ROB RUN 汉化", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        });
                    }
                }
                finally
                {
                    // Busy(false) is posted after any error handler, so the buttons come back once
                    // the worker has finished or failed.
                    Ui(() => Busy(false));
                }
            });
            // As a background thread, the worker does not keep the process alive if the window
            // closes mid-operation.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Writes each language bundle into the language-pack directory, then writes a patched copy
        /// of catalog.bin and its hash file into Api.CacheDir. Exceptions go up to Run's handler,
        /// and a missing language-pack directory stops it before anything is written.
        /// </summary>
        void DoInstall()
        {
            string swd = Api.SwDir(gameDir);
            string adir = Api.AaDir(gameDir);
            if (!Directory.Exists(swd))
                throw new Exception("找不到语言包目录：" + swd);

            Ui(() => { SetStatus("正在写入语言包…", Theme.Warm); SetProgress(8); });

            // Api.Resources[i] must line up by index with Api.Bundles[i], because entry i is
            // written under the name derived from Bundles[i].
            for (int i = 0; i < Api.Bundles.Length; i++)
            {
                string name = Api.ToZh0BundleName(Api.Bundles[i]);
                // name, data and pg are declared inside the loop body, so each posted lambda keeps
                // its own iteration's value even though it runs later.
                Ui(() => Say($"释放 {name} …"));
                byte[] data = Api.Unpack(Api.Resources[i]);
                string dst = Path.Combine(swd, name);
                File.WriteAllBytes(dst, data);
                // A written length that differs from the unpacked length aborts the install with
                // an exception, and bundles written before that one stay in place.
                if (new FileInfo(dst).Length != data.Length)
                    throw new Exception("写入校验失败：" + name);
                Ui(() => Say($"  {data.Length:N0} 字节  sha256 {Api.HashHex(data).Substring(0, 16)}…"));
                // Progress starts at 12 and gains 24 per bundle: 36 after index 0 and 84 after
                // index 2. Registration then sets it to 88.
                int pg = 12 + (i + 1) * 24;
                Ui(() => SetProgress(pg));
            }

            Ui(() => { SetStatus("正在注册中文语言…", Theme.Warm); SetProgress(88); Say(""); Say("生成中文语言目录（只写游戏缓存目录，不动安装目录）…"); });
            string cat = Api.CatalogName(gameDir);
            string src = Path.Combine(adir, "catalog.bin");
            byte[] orig = File.ReadAllBytes(src);
            // catalog.bin is only read here. The patched copy goes to the cache directory under
            // the name from Api.CatalogName.
            byte[] patched = Api.PatchNames(orig);
            string cdir = Api.CacheDir();
            Directory.CreateDirectory(cdir);
            File.WriteAllBytes(Path.Combine(cdir, cat), patched);
            // Path.ChangeExtension replaces whatever extension the catalog name has with .hash.
            // The hash file with that name is taken from the language-pack directory.
            string hashSrc = Path.Combine(swd, Path.ChangeExtension(cat, ".hash"));
            string hashDst = Path.Combine(cdir, Path.ChangeExtension(cat, ".hash"));
            // Overwrite is true, so a hash left from an earlier install is replaced instead of
            // making the copy fail.
            File.Copy(hashSrc, hashDst, true);
            Ui(() =>
            {
                Say($"  {cat}  {patched.Length:N0} 字节");
                // This read runs later on the UI thread, after the worker has already copied the
                // hash file.
                Say($"  哈希 {File.ReadAllText(hashDst).Trim()}");
                Say("");
                Say("[完成] 汉化安装成功。");
                SetStatus("汉化已安装", Theme.Ok);
                stateHint = "已装好中文语言包 · 从 Steam 启动游戏，进游戏默认就是中文";
                progress = 100; Invalidate();
                MessageBox.Show(
                    "汉化装好了。\n\n现在从 Steam 启动游戏即可，进游戏默认就是中文，不用再去设置里切语言。\n\n（不要直接双击 ROB RUN.exe，那样会被反作弊拦住。）\n\n想还原就点「一键恢复原版」，游戏原文件从未被改动。",
                    "ROB RUN 汉化 · 完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
        }

        /// <summary>
        /// Deletes the bundles named by Api.Bundles, then sweeps any other *_zh0.bundle files and
        /// the catalog_ files in the cache directory. n counts only files actually deleted.
        /// </summary>
        void DoUninstall()
        {
            string swd = Api.SwDir(gameDir);
            Ui(() => { SetStatus("正在还原…", Theme.Warm); SetProgress(20); });
            int n = 0;
            foreach (string b in Api.Bundles)
            {
                string p = Path.Combine(swd, Api.ToZh0BundleName(b));
                if (File.Exists(p))
                {
                    File.Delete(p);
                    n++;
                    Ui(() => Say($"已删除 {Path.GetFileName(p)}"));
                }
            }
            try
            {
                // Errors in this sweep are ignored. Files already deleted in the loop above are no
                // longer found, so they are not counted twice.
                foreach (string p in Directory.GetFiles(swd, "*_zh0.bundle"))
                {
                    File.Delete(p);
                    n++;
                }
            }
            catch { }
            // 清掉游戏缓存目录里的中文 catalog
            {
                // The whole cache cleanup is skipped when the cache directory does not exist. Any
                // error inside it is swallowed, and uninstall still reports completion.
                string cdir = Api.CacheDir();
                if (Directory.Exists(cdir))
                {
                    try
                    {
                        foreach (string p in Directory.GetFiles(cdir))
                            if (Path.GetFileName(p).StartsWith("catalog_")) File.Delete(p);
                        // The directory itself is removed only when no files or subdirectories
                        // remain.
                        if (Directory.GetFiles(cdir).Length == 0 && Directory.GetDirectories(cdir).Length == 0)
                            Directory.Delete(cdir);
                        Ui(() => Say("已清理语言缓存目录"));
                    }
                    catch { }
                }
                // The completion message is posted whether or not the cache directory existed.
                Ui(() =>
                {
                    Say("");
                    Say($"[完成] 已恢复原版，共删除 {n} 个汉化文件。");
                    SetStatus("已恢复原版", Theme.Dim);
                    stateHint = "游戏已回到官方原版 · 原文件从未被修改";
                    progress = -1; Invalidate();
                    MessageBox.Show("已恢复官方原版。\n\n直接启动游戏即为原版，汉化文件已全部删除。",
                        "ROB RUN 汉化 · 已还原", MessageBoxButtons.OK, MessageBoxIcon.Information);
                });
            }
        }

        /// <summary>
        /// Puts the group number on the clipboard and shows the community details. A clipboard
        /// error is ignored, and the dialog still appears.
        /// </summary>
        void JoinGroup()
        {
            try { Clipboard.SetText("123456789"); } catch { }
            MessageBox.Show(
                "ROB RUN 官方中文社区 · community.example\r\n\r\nQ 群：123456789（已复制到剪贴板）\r\nKook：888888888\r\n官网：https://community.example\r\n\r\n开黑组队、攻略交流、汉化更新都在群里，欢迎一起来玩。",
                "加入我们", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Opens the address through the shell. UseShellExecute must be true on .NET Core and
        /// later, where it defaults to false. The plain Process.Start call is a second try, and its
        /// failure is shown in a message box.
        /// </summary>
        void OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
                try { Process.Start(url); }
                catch (Exception ex) { MessageBox.Show("打开链接失败：" + ex.Message); }
            }
        }
    }
}
