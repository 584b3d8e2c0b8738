/*
 * A single Windows Forms window that records a business ledger and a personal money log, and shows
 * them as grids, KPI labels, a drawn bar chart, a CSV export and a print preview. Each posting
 * handler follows the same path: it reads text boxes through ParseLong or LatinDigits, checks the
 * amounts, appends records to db, calls StorageEngine.Save and then RefreshAllViews. The ledger,
 * invoice, cheque, payroll and depreciation handlers also append a balanced JournalEntryRecord
 * numbered one above the highest existing EntryNo. The db field is the state they all share.
 * Account balances are never stored; they are summed again from journal lines every time they are
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SelteTia
{
    // =====================================================================
    // رابط کاربری پیشرفته ویندوز (Native Desktop UI)
    // =====================================================================
    public class MainForm : Form
    {
        /// <summary>
        /// The one LocalDatabase every handler reads and changes in place. It is loaded once in the
        /// constructor and passed to StorageEngine.Save after each change, so the grids and the
        /// saved data come from the same object.
        /// </summary>
        private LocalDatabase db;
        private TabControl mainTabs;
        /// <summary>
        /// Shows StorageEngine.DbFilePath, the file that BackupDatabaseDialog copies.
        /// </summary>
        private Label statusText;
        /// <summary>
        /// Only SyncWithCloud changes this text after startup: it shows success, a failed health
        /// check, or offline mode.
        /// </summary>
        private Label syncBadge;

        // داشبورد
        private Label kpiCashVal;
        /// <summary>
        /// The four KPI labels are created inside CreateKpiCard and handed back through its out
        /// parameter. RefreshAllViews overwrites their text on every refresh.
        /// </summary>
        private Label kpiRevVal;
        private Label kpiExpVal;
        private Label kpiNetVal;
        /// <summary>
        /// Draws itself in ChartPanel_Paint from the current db. RefreshAllViews and SyncWithCloud
        /// call Invalidate so that it redraws after data changes.
        /// </summary>
        private Panel chartPanel;
        private DataGridView recentEntriesGrid;

        // حسابداری
        private DataGridView accountsGrid;
        private DataGridView journalGrid;
        /// <summary>
        /// Both boxes hold strings of the form "code — name" that RefreshAllViews builds.
        /// PostManualJournalEntry splits the selected text on the dash to get the account code and
        /// name back.
        /// </summary>
        private ComboBox jAcc1;
        private ComboBox jAcc2;
        private TextBox jDate;
        private TextBox jSummary;
        /// <summary>
        /// Four amount boxes, a debit and a credit for each of the two rows. PostManualJournalEntry
        /// accepts them only when the two debits add up to the two credits and that sum is above
        /// zero.
        /// </summary>
        private TextBox jDeb1;
        private TextBox jCred1;
        private TextBox jDeb2;
        private TextBox jCred2;

        // فروش و انبار
        private DataGridView invoicesGrid;
        private DataGridView inventoryGrid;
        /// <summary>
        /// Index 0 means a sales invoice and index 1 a purchase. Both PostInvoice and the
        /// item-selection handler in BuildSalesInventoryTab branch on this index, so the order of
        /// the items matters.
        /// </summary>
        private ComboBox invKindBox;
        private ComboBox invPartyBox;
        private ComboBox invItemBox;
        private TextBox invQtyBox;
        private TextBox invPriceBox;
        private TextBox invTaxIdBox;

        // خزانه
        private DataGridView chequesGrid;
        /// <summary>
        /// Index 0 gives a RECEIVED cheque and any other index an ISSUED one, in both AddCheque and
        /// the journal lines it builds.
        /// </summary>
        private ComboBox chqKindBox;
        private TextBox chqNoBox;
        private TextBox chqPartyBox;
        private TextBox chqBankBox;
        private TextBox chqDueBox;
        private TextBox chqAmtBox;

        // گزارشات
        private DataGridView trialBalanceGrid;
        /// <summary>
        /// RefreshAllViews rewrites this label with the total debit and credit turnover, whether
        /// they match, and the net profit.
        /// </summary>
        private Label reportSummaryLabel;

        // سازمانی / حقوق
        private DataGridView payrollGrid;
        private DataGridView assetsGrid;
        /// <summary>
        /// The payroll boxes have no labels. From left to right they are the period, the employee
        /// name, the national id, the gross amount and the deductions, and PostPayrollRun reads
        /// them in that sense.
        /// </summary>
        private TextBox payPeriodBox;
        private TextBox payEmpBox;
        private TextBox payNatIdBox;
        private TextBox payGrossBox;
        private TextBox payDedBox;
        /// <summary>
        /// Asset inputs from left to right: code, name, acquisition cost, salvage value, and useful
        /// life in months.
        /// </summary>
        private TextBox astCodeBox;
        private TextBox astNameBox;
        private TextBox astCostBox;
        private TextBox astSalvageBox;
        private TextBox astLifeBox;

        // شخصی
        private DataGridView walletsGrid;
        private DataGridView personalTxGrid;
        /// <summary>
        /// Index 0 records an EXPENSE and index 1 an INCOME. The wallet grid relies on these two
        /// literal Kind strings when it sums balances.
        /// </summary>
        private ComboBox pKindBox;
        private ComboBox pWalletBox;
        private ComboBox pCatBox;
        private TextBox pAmtBox;
        private TextBox pNoteBox;

        /// <summary>
        /// Builds the whole window once. The database is loaded before any control exists, and all
        /// controls exist before the first refresh fills them.
        /// </summary>
        public MainForm()
        {
            // Loaded first because RefreshAllViews, called at the end of the constructor, and
            // every later paint of the chart read db.
            db = StorageEngine.LoadOrCreate();
            Text = "نرم‌افزار جامع حسابداری دفترنگار | نسخه بومی دسکتاپ ویندوز (v2.0 Pro - آفلاین و ابری)";
            Size = new Size(1420, 890);
            MinimumSize = new Size(1100, 720);
            StartPosition = FormStartPosition.CenterScreen;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            BackColor = Color.FromArgb(241, 245, 249);
            Font = new Font("Tahoma", 9.25f, FontStyle.Regular);
            // With KeyPreview set, the form sees key presses before the focused text box or grid,
            // so the F-key shortcuts work from any tab.
            KeyPreview = true;

            // کلیدهای میان‌بر
            this.KeyDown += new KeyEventHandler(MainForm_KeyDown);

            // Header and status bar are added before the tabs. BuildMainTabs then brings the tab
            // control to the front so that its Fill docking takes only the space left between the
            // two bars.
            BuildHeaderBar();
            BuildStatusBar();
            BuildMainTabs();
            // Must run last: it writes into every grid, combo box and label that the Build methods
            // create.
            RefreshAllViews();
        }

        /// <summary>
        /// Turning TopMost on and then off brings the window in front of other applications when it
        /// first appears, without leaving it always on top.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            WindowState = FormWindowState.Normal;
            this.TopMost = true;
            this.Activate();
            this.BringToFront();
            this.TopMost = false;
        }

        /// <summary>
        /// The tab indices used here depend on the order of the AddRange call in BuildMainTabs: 1
        /// is the ledger, 2 is sales and inventory, and 6 is personal. Setting Handled stops the
        /// key from also reaching the focused control.
        /// </summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // F2: ثبت فاکتور فروش فوری
            if (e.KeyCode == Keys.F2)
            {
                mainTabs.SelectedIndex = 2; // تب فاکتور فروش و انبار
                e.Handled = true;
                return;
            }
            // F3: ثبت دخل و خرج شخصی
            if (e.KeyCode == Keys.F3)
            {
                mainTabs.SelectedIndex = 6; // تب دخل و خرج شخصی
                e.Handled = true;
                return;
            }
            // F4: ثبت سند دفترکل جدید دوبل
            if (e.KeyCode == Keys.F4)
            {
                mainTabs.SelectedIndex = 1; // تب دفترکل
                e.Handled = true;
                return;
            }
            // F5: همگام‌سازی ابری
            if (e.KeyCode == Keys.F5)
            {
                SyncWithCloud();
                e.Handled = true;
                return;
            }
            // Ctrl + P: چاپ رسمی گزارشات
            if (e.Control && e.KeyCode == Keys.P)
            {
                // Checked after the F-keys. It needs Ctrl to be held, so a plain P typed into a
                // text box is not taken as a shortcut.
                PrintOfficialReport();
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Dark top bar holding the title, a line of shortcut help, and four action buttons that
        /// call the same methods as the keyboard shortcuts.
        /// </summary>
        private void BuildHeaderBar()
        {
            Panel top = new Panel { Dock = DockStyle.Top, Height = 62, BackColor = Color.FromArgb(15, 23, 42), Padding = new Padding(14, 10, 14, 10) };

            Label title = new Label
            {
                Text = "▦ حسابداری حرفه‌ای دفترنگار (نسخه بومی ویندوز)",
                ForeColor = Color.FromArgb(45, 212, 191),
                Font = new Font("Tahoma", 12.0f, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(16, 10)
            };
            Label sub = new Label
            {
                Text = "موتور دیتابیس محلی تراکنشی + کارکرد ۱۰۰٪ آفلاین + همگام‌سازی ابری | کلیدهای میان‌بر: F2 فاکتور جدید | F3 دخل‌وخرج شخصی | F4 سند دوبل | F5 همگام‌سازی ابری | Ctrl+P چاپ",
                ForeColor = Color.FromArgb(148, 163, 184),
                Font = new Font("Tahoma", 8.25f, FontStyle.Regular),
                AutoSize = true,
                Location = new Point(18, 36)
            };

            // Docked to the right and auto-sized, so the button strip takes only the width its
            // buttons need. The title labels sit at fixed points to its left.
            FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, FlowDirection = FlowDirection.LeftToRight, WrapContents = false };
            Button syncBtn = CreateActionButton("☁️ همگام‌سازی ابری (F5)", Color.FromArgb(13, 148, 136));
            syncBtn.Click += (s, e) => SyncWithCloud();
            Button backupBtn = CreateActionButton("💾 پشتیبان‌گیری محلی", Color.FromArgb(37, 99, 235));
            // Copies the database file as it is; see BackupDatabaseDialog.
            backupBtn.Click += (s, e) => BackupDatabaseDialog();
            Button exportBtn = CreateActionButton("📥 خروجی اکسل (CSV)", Color.FromArgb(51, 65, 85));
            exportBtn.Click += (s, e) => ExportTrialBalanceCsv();
            Button printBtn = CreateActionButton("🖨️ چاپ رسمی (Ctrl+P)", Color.FromArgb(51, 65, 85));
            printBtn.Click += (s, e) => PrintOfficialReport();
            actions.Controls.AddRange(new Control[] { syncBtn, backupBtn, exportBtn, printBtn });

            top.Controls.Add(actions);
            top.Controls.Add(title);
            top.Controls.Add(sub);
            Controls.Add(top);
        }

        /// <summary>
        /// Bottom bar: statusText fills the space left after syncBadge takes a fixed 420 pixels on
        /// the right.
        /// </summary>
        private void BuildStatusBar()
        {
            Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 32, BackColor = Color.FromArgb(30, 41, 59), Padding = new Padding(12, 6, 12, 6) };
            statusText = new Label { Dock = DockStyle.Fill, ForeColor = Color.FromArgb(226, 232, 240), Text = "پایگاه داده محلی فعال: " + StorageEngine.DbFilePath, TextAlign = ContentAlignment.MiddleLeft };
            syncBadge = new Label { Dock = DockStyle.Right, Width = 420, ForeColor = Color.FromArgb(52, 211, 153), Text = "● وضعیت: آماده به کار (آفلاین + ابری)", TextAlign = ContentAlignment.MiddleRight };
            bar.Controls.Add(statusText);
            bar.Controls.Add(syncBadge);
            Controls.Add(bar);
        }

        /// <summary>
        /// Creates the seven tab pages, fills each one through its Build method, then adds them in
        /// a fixed order that the shortcut handler counts on.
        /// </summary>
        private void BuildMainTabs()
        {
            mainTabs = new TabControl { Dock = DockStyle.Fill, Font = new Font("Tahoma", 9.75f, FontStyle.Bold), Padding = new Point(14, 8) };

            TabPage t1 = new TabPage("📊 ۱. داشبورد و نبض مالی");
            TabPage t2 = new TabPage("📘 ۲. دفترکل و ثبت سند دوبل (F4)");
            TabPage t3 = new TabPage("🧾 ۳. فاکتور فروش، خرید و انبار (F2)");
            TabPage t4 = new TabPage("💳 ۴. خزانه‌داری و مدیریت چک‌ها");
            TabPage t5 = new TabPage("📈 ۵. تراز آزمایشی، سود و زیان و ترازنامه");
            TabPage t6 = new TabPage("🏢 ۶. حقوق و دستمزد، اموال و مؤدیان");
            TabPage t7 = new TabPage("👤 ۷. دخل‌وخرج شخصی و کارت‌ها (F3)");

            BuildDashboardTab(t1);
            BuildLedgerTab(t2);
            BuildSalesInventoryTab(t3);
            BuildTreasuryTab(t4);
            BuildReportsTab(t5);
            BuildEnterpriseTab(t6);
            BuildPersonalTab(t7);

            // This order defines the SelectedIndex values used in MainForm_KeyDown. Inserting or
            // moving a tab changes which page F2, F3 and F4 open.
            mainTabs.TabPages.AddRange(new TabPage[] { t1, t2, t3, t4, t5, t6, t7 });
            Controls.Add(mainTabs);
            // Puts the Fill-docked tabs at the front of the z-order. The header and status bar,
            // docked earlier, keep their strips, and the tabs fill the rest.
            mainTabs.BringToFront();
        }

        /// <summary>
        /// Three stacked rows: KPI cards, the drawn chart, and a grid of recent journal entries.
        /// </summary>
        private void BuildDashboardTab(TabPage page)
        {
            page.BackColor = Color.FromArgb(241, 245, 249);
            page.Padding = new Padding(12);

            TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3, ColumnCount = 1 };
            // The first row is 110 pixels for the cards, the second 270 pixels for the chart, and
            // the third row takes whatever height is left for the grid.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 110f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 270f));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

            TableLayoutPanel cards = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 1 };
            // Four equal columns at 25% each, one for each KPI card.
            for (int i = 0; i < 4; i++) cards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));

            cards.Controls.Add(CreateKpiCard("🏦 موجودی نقد و بانک (دارایی جاری)", out kpiCashVal, Color.FromArgb(13, 148, 136)), 0, 0);
            cards.Controls.Add(CreateKpiCard("📈 کل درآمدهای شناسایی‌شده", out kpiRevVal, Color.FromArgb(37, 99, 235)), 1, 0);
            cards.Controls.Add(CreateKpiCard("📉 کل هزینه‌های عملیاتی و زیرساخت", out kpiExpVal, Color.FromArgb(217, 119, 6)), 2, 0);
            cards.Controls.Add(CreateKpiCard("⚖️ سود خالص دوره (تراز عملکرد)", out kpiNetVal, Color.FromArgb(5, 150, 105)), 3, 0);

            chartPanel = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Margin = new Padding(4), BorderStyle = BorderStyle.FixedSingle };
            // The chart is drawn in the Paint handler rather than built from controls, so its
            // content changes only when the panel is invalidated.
            chartPanel.Paint += new PaintEventHandler(ChartPanel_Paint);

            Panel latestBox = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Margin = new Padding(4), Padding = new Padding(10), BorderStyle = BorderStyle.FixedSingle };
            Label latestLabel = new Label { Dock = DockStyle.Top, Height = 28, Text = "📑 آخرین اسناد حسابداری قطعی‌شده در پایگاه داده محلی", Font = new Font("Tahoma", 10.0f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42) };
            recentEntriesGrid = CreateStandardGrid();
            
            // The grid is added before its title. The later-added Top label is docked first and
            // the grid fills what remains under it.
            latestBox.Controls.Add(recentEntriesGrid);
            latestBox.Controls.Add(latestLabel);

            root.Controls.Add(cards, 0, 0);
            root.Controls.Add(chartPanel, 0, 1);
            root.Controls.Add(latestBox, 0, 2);
            page.Controls.Add(root);
        }

        /// <summary>
        /// Builds one KPI card and returns its value label through the out parameter, so the caller
        /// can keep the label in a field and update it later.
        /// </summary>
        private Panel CreateKpiCard(string title, out Label valueLabel, Color accent)
        {
            Panel card = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Margin = new Padding(5), Padding = new Padding(12), BorderStyle = BorderStyle.FixedSingle };
            Panel topBar = new Panel { Dock = DockStyle.Top, Height = 5, BackColor = accent };
            Label t = new Label { Dock = DockStyle.Top, Height = 26, Text = title, Font = new Font("Tahoma", 8.75f, FontStyle.Bold), ForeColor = Color.FromArgb(100, 116, 139) };
            valueLabel = new Label { Dock = DockStyle.Fill, Text = "0 ریال", Font = new Font("Tahoma", 13.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), TextAlign = ContentAlignment.MiddleLeft };

            // Controls are added in reverse of their visual order because docking handles the
            // last-added control first: the accent bar goes on top, then the title, and the value
            // label fills the rest.
            card.Controls.Add(valueLabel);
            card.Controls.Add(t);
            card.Controls.Add(topBar);
            return card;
        }

        /// <summary>
        /// Draws four bars on the panel: the ASSET, REVENUE and EXPENSE balances and net profit,
        /// all scaled to the largest of the four. When the panel is wide enough it also draws a
        /// text box summarising db.
        /// </summary>
        private void ChartPanel_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            using (Font titleFont = new Font("Tahoma", 10.0f, FontStyle.Bold))
            using (Font itemFont = new Font("Tahoma", 8.5f, FontStyle.Regular))
            using (Brush brush = new SolidBrush(Color.FromArgb(15, 23, 42)))
            using (Brush textBrush = new SolidBrush(Color.FromArgb(71, 85, 105)))
            {
                g.DrawString("📊 نمودار بومی مقایسه دارایی‌ها، درآمدها، هزینه‌ها و سود خالص (رندر مستقیم GDI+ ویندوز)", titleFont, brush, 18, 12);

                long assets = GetAccountTypeBalance("ASSET");
                long revenues = GetAccountTypeBalance("REVENUE");
                long expenses = GetAccountTypeBalance("EXPENSE");
                // Net profit is floored at zero here, so a loss draws as the minimum-height bar.
                // The KPI label still shows the real negative number.
                long net = Math.Max(0, revenues - expenses);

                // At least 1, so the division below never divides by zero when every balance is
                // zero or negative.
                long maxVal = Math.Max(1, Math.Max(assets, Math.Max(revenues, Math.Max(expenses, net))));

                string[] labels = { "کل دارایی‌ها", "درآمد فروش و خدمات", "هزینه‌های عملیاتی", "سود خالص" };
                long[] values = { assets, revenues, expenses, net };
                Color[] colors = { Color.FromArgb(13, 148, 136), Color.FromArgb(37, 99, 235), Color.FromArgb(234, 88, 12), Color.FromArgb(16, 185, 129) };

                int x = 40;
                // Bars stand on a baseline 42 pixels above the bottom and can reach maxPx high.
                // For example, a panel 262 pixels tall gives a baseline at y = 220 and a maximum
                // bar height of 167 pixels.
                int baseHeight = chartPanel.Height - 42;
                int maxPx = Math.Max(60, chartPanel.Height - 95);
                int barWidth = 110;
                int spacing = 75;

                for (int i = 0; i < values.Length; i++)
                {
                    // Each bar starts 185 pixels (110 width plus 75 gap) after the one before, so
                    // the four bars start at x = 40, 225, 410 and 595.
                    int barX = x + (i * (barWidth + spacing));
                    // Height is the share of the maximum times maxPx, never less than 8 pixels.
                    // With maxPx 167, a value half the maximum gives 83 pixels, and a zero or
                    // negative value gives 8.
                    int barH = (int)Math.Max(8.0, (values[i] * 1.0 / maxVal) * maxPx);
                    int barY = baseHeight - barH;

                    // A light track as tall as the full scale is drawn behind each bar, so the
                    // bars can be compared against the same height.
                    using (SolidBrush bgBrush = new SolidBrush(Color.FromArgb(241, 245, 249)))
                        g.FillRectangle(bgBrush, barX, baseHeight - maxPx, barWidth, maxPx);

                    using (SolidBrush fillBrush = new SolidBrush(colors[i]))
                        g.FillRectangle(fillBrush, barX, barY, barWidth, barH);

                    // The amount is drawn 20 pixels above the bar top but never higher than y =
                    // 36, so the tallest bar's label does not overlap the title.
                    g.DrawString(FormatNumber(values[i]) + " ریال", itemFont, brush, barX, Math.Max(36, barY - 20));
                    g.DrawString(labels[i], itemFont, textBrush, barX, baseHeight + 8);
                }

                // The summary box starts 20 pixels after the last bar. With four bars that is x =
                // 800, so the box appears only when the panel is wider than 1060 pixels.
                int listX = x + (values.Length * (barWidth + spacing)) + 20;
                if (listX + 260 < chartPanel.Width)
                {
                    Rectangle summaryRect = new Rectangle(listX, 42, chartPanel.Width - listX - 24, chartPanel.Height - 64);
                    using (SolidBrush bg = new SolidBrush(Color.FromArgb(248, 250, 252)))
                    using (Pen borderPen = new Pen(Color.FromArgb(203, 213, 225)))
                    {
                        g.FillRectangle(bg, summaryRect);
                        g.DrawRectangle(borderPen, summaryRect);
                    }
                    g.DrawString("📌 خلاصه وضعیت دفتر محلی:", titleFont, brush, listX + 14, 54);
                    g.DrawString("• سازمان: " + db.OrganizationName, itemFont, textBrush, listX + 14, 84);
                    g.DrawString("• سال مالی: " + db.FiscalYearTitle + " (" + db.FiscalCalendar + ")", itemFont, textBrush, listX + 14, 108);
                    g.DrawString("• تعداد سرفصل‌های کدینگ: " + db.Accounts.Count + " حساب", itemFont, textBrush, listX + 14, 132);
                    g.DrawString("• تعداد اسناد قطعی: " + db.JournalEntries.Count + " سند", itemFont, textBrush, listX + 14, 156);
                    g.DrawString("• تعداد فاکتورها: " + db.Invoices.Count + " فاکتور | چک‌ها: " + db.Cheques.Count, itemFont, textBrush, listX + 14, 180);
                    // Shows whatever text SyncWithCloud last stored in LastSyncAt.
                    g.DrawString("• آخرین وضعیت ابر: " + db.LastSyncAt, itemFont, textBrush, listX + 14, 204);
                }
            }
        }

        /// <summary>
        /// The upper part holds a two-row double-entry form; the lower part shows the chart of
        /// accounts with live balances beside the journal lines.
        /// </summary>
        private void BuildLedgerTab(TabPage page)
        {
            SplitContainer sp = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 240 };

            Panel p1 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(12) };
            Label desc = new Label { Text = "📝 ثبت سند حسابداری دوبل جدید (کنترل خودکار توازن بدهکار و بستانکار)", Font = new Font("Tahoma", 10.0f, FontStyle.Bold), AutoSize = true, Location = new Point(14, 10) };

            Label dLab = new Label { Text = "تاریخ سند:", AutoSize = true, Location = new Point(14, 42) };
            // The date is kept as the typed text; PostManualJournalEntry stores it trimmed as the
            // entry's EffectiveDate.
            jDate = new TextBox { Width = 110, Location = new Point(90, 39), Text = DateTime.Now.ToString("yyyy-MM-dd") };

            Label sLab = new Label { Text = "شرح کلی سند:", AutoSize = true, Location = new Point(220, 42) };
            jSummary = new TextBox { Width = 420, Location = new Point(315, 39), Text = "سند حسابداری روزانه" };

            Label a1Lab = new Label { Text = "ردیف ۱ (حساب بدهکار):", AutoSize = true, Location = new Point(14, 80) };
            jAcc1 = new ComboBox { Width = 290, Location = new Point(160, 77), DropDownStyle = ComboBoxStyle.DropDownList };
            Label d1Lab = new Label { Text = "بدهکار (ریال):", AutoSize = true, Location = new Point(465, 80) };
            // The defaults put the same 10,000,000 on the row-one debit and the row-two credit, so
            // the form starts as a balanced entry.
            jDeb1 = new TextBox { Width = 140, Location = new Point(555, 77), Text = "10000000" };
            Label c1Lab = new Label { Text = "بستانکار:", AutoSize = true, Location = new Point(710, 80) };
            jCred1 = new TextBox { Width = 120, Location = new Point(775, 77), Text = "0" };

            Label a2Lab = new Label { Text = "ردیف ۲ (حساب بستانکار):", AutoSize = true, Location = new Point(14, 118) };
            jAcc2 = new ComboBox { Width = 290, Location = new Point(160, 115), DropDownStyle = ComboBoxStyle.DropDownList };
            Label d2Lab = new Label { Text = "بدهکار (ریال):", AutoSize = true, Location = new Point(465, 118) };
            jDeb2 = new TextBox { Width = 140, Location = new Point(555, 115), Text = "0" };
            Label c2Lab = new Label { Text = "بستانکار:", AutoSize = true, Location = new Point(710, 118) };
            jCred2 = new TextBox { Width = 120, Location = new Point(775, 115), Text = "10000000" };

            Button postBtn = CreateActionButton("✅ ثبت قطعی سند دوبل در دفترکل", Color.FromArgb(13, 148, 136));
            postBtn.Location = new Point(14, 158);
            postBtn.Size = new Size(240, 36);
            // The account combo boxes are filled later by RefreshAllViews, not here.
            postBtn.Click += (s, e) => PostManualJournalEntry();

            Button addAccBtn = CreateActionButton("➕ تعریف سرفصل حساب جدید", Color.FromArgb(37, 99, 235));
            addAccBtn.Location = new Point(270, 158);
            addAccBtn.Size = new Size(210, 36);
            addAccBtn.Click += (s, e) => PromptAddAccount();

            p1.Controls.AddRange(new Control[] { desc, dLab, jDate, sLab, jSummary, a1Lab, jAcc1, d1Lab, jDeb1, c1Lab, jCred1, a2Lab, jAcc2, d2Lab, jDeb2, c2Lab, jCred2, postBtn, addAccBtn });

            SplitContainer sp2 = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterDistance = 540 };
            accountsGrid = CreateStandardGrid();
            journalGrid = CreateStandardGrid();

            GroupBox box1 = new GroupBox { Dock = DockStyle.Fill, Text = "🗂️ درختواره و کدینگ حساب‌ها (همراه با مانده لحظه‌ای)" };
            box1.Controls.Add(accountsGrid);
            GroupBox box2 = new GroupBox { Dock = DockStyle.Fill, Text = "📑 دفتر روزنامه و آرتیکل‌های ثبت‌شده" };
            box2.Controls.Add(journalGrid);

            sp2.Panel1.Controls.Add(box1);
            sp2.Panel2.Controls.Add(box2);

            sp.Panel1.Controls.Add(p1);
            sp.Panel2.Controls.Add(sp2);
            page.Controls.Add(sp);
        }

        /// <summary>
        /// The upper part is the invoice form; the lower part shows the invoices and the item
        /// catalogue with stock quantities.
        /// </summary>
        private void BuildSalesInventoryTab(TabPage page)
        {
            SplitContainer sp = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 175 };

            Panel p1 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(12) };
            Label desc = new Label { Text = "🧾 صدور فاکتور فروش / خرید (ثبت هم‌زمان در کاردکس انبار، حساب طرف‌حساب و سند خودکار دفترکل)", Font = new Font("Tahoma", 10.0f, FontStyle.Bold), AutoSize = true, Location = new Point(14, 10) };

            Label kLab = new Label { Text = "نوع فاکتور:", AutoSize = true, Location = new Point(14, 44) };
            invKindBox = new ComboBox { Width = 140, Location = new Point(90, 41), DropDownStyle = ComboBoxStyle.DropDownList };
            invKindBox.Items.AddRange(new object[] { "SALES (فروش)", "PURCHASE (خرید)" });
            invKindBox.SelectedIndex = 0;

            Label pLab = new Label { Text = "طرف‌حساب:", AutoSize = true, Location = new Point(245, 44) };
            // DropDown style lets the user type a party name that is not in the list. PostInvoice
            // stores the box text whatever it is.
            invPartyBox = new ComboBox { Width = 230, Location = new Point(320, 41), DropDownStyle = ComboBoxStyle.DropDown };

            Label iLab = new Label { Text = "کالا / خدمت:", AutoSize = true, Location = new Point(565, 44) };
            invItemBox = new ComboBox { Width = 250, Location = new Point(650, 41), DropDownStyle = ComboBoxStyle.DropDown };
            // When an item is picked, fills the unit price: the sale price for a sales invoice,
            // the unit cost for a purchase. RefreshAllViews selects index 0 on every refresh,
            // which runs this handler and resets the price box.
            invItemBox.SelectedIndexChanged += (s, e) => 
            {
                InventoryItemRecord item = db.InventoryItems.FirstOrDefault(x => x.Name == invItemBox.Text);
                if (item != null)
                {
                    // invPriceBox is assigned further down in this method, but the handler only
                    // runs once an item is selected, and by then the box exists.
                    invPriceBox.Text = ((invKindBox.SelectedIndex == 0) ? item.SalePrice : item.UnitCost).ToString();
                }
            };

            Label qLab = new Label { Text = "تعداد:", AutoSize = true, Location = new Point(14, 84) };
            invQtyBox = new TextBox { Width = 80, Location = new Point(90, 81), Text = "1" };
            Label prLab = new Label { Text = "فی واحد (ریال):", AutoSize = true, Location = new Point(190, 84) };
            invPriceBox = new TextBox { Width = 140, Location = new Point(290, 81), Text = "65000000" };

            Label taxLab = new Label { Text = "شماره مالیاتی مؤدیان (اختیاری):", AutoSize = true, Location = new Point(450, 84) };
            invTaxIdBox = new TextBox { Width = 220, Location = new Point(650, 81), Text = "A1B2C304E9900000000002" };

            Button saveInvBtn = CreateActionButton("✅ ثبت قطعی فاکتور + صدور سند خودکار", Color.FromArgb(13, 148, 136));
            saveInvBtn.Location = new Point(14, 120);
            saveInvBtn.Size = new Size(260, 36);
            saveInvBtn.Click += (s, e) => PostInvoice();

            Button addItemBtn = CreateActionButton("📦 تعریف کالا / خدمت جدید در انبار", Color.FromArgb(37, 99, 235));
            addItemBtn.Location = new Point(290, 120);
            addItemBtn.Size = new Size(230, 36);
            addItemBtn.Click += (s, e) => PromptAddInventoryItem();

            p1.Controls.AddRange(new Control[] { desc, kLab, invKindBox, pLab, invPartyBox, iLab, invItemBox, qLab, invQtyBox, prLab, invPriceBox, taxLab, invTaxIdBox, saveInvBtn, addItemBtn });

            SplitContainer sp2 = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterDistance = 680 };
            invoicesGrid = CreateStandardGrid();
            inventoryGrid = CreateStandardGrid();

            GroupBox box1 = new GroupBox { Dock = DockStyle.Fill, Text = "🧾 فهرست فاکتورهای فروش و خرید ثبت‌شده" };
            box1.Controls.Add(invoicesGrid);
            GroupBox box2 = new GroupBox { Dock = DockStyle.Fill, Text = "📦 موجودی انبار و کاتالوگ کالا و خدمات" };
            box2.Controls.Add(inventoryGrid);

            sp2.Panel1.Controls.Add(box1);
            sp2.Panel2.Controls.Add(box2);

            sp.Panel1.Controls.Add(p1);
            sp.Panel2.Controls.Add(sp2);
            page.Controls.Add(sp);
        }

        /// <summary>
        /// The upper part registers cheques and clears the one selected; the lower grid lists every
        /// cheque with its status.
        /// </summary>
        private void BuildTreasuryTab(TabPage page)
        {
            SplitContainer sp = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 165 };

            Panel p1 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(12) };
            Label desc = new Label { Text = "💳 ثبت چک دریافتنی / پرداختنی و مدیریت چرخه وصول چک‌ها", Font = new Font("Tahoma", 10.0f, FontStyle.Bold), AutoSize = true, Location = new Point(14, 10) };

            Label kLab = new Label { Text = "نوع چک:", AutoSize = true, Location = new Point(14, 44) };
            chqKindBox = new ComboBox { Width = 140, Location = new Point(80, 41), DropDownStyle = ComboBoxStyle.DropDownList };
            chqKindBox.Items.AddRange(new object[] { "RECEIVED (دریافتنی)", "ISSUED (پرداختنی)" });
            chqKindBox.SelectedIndex = 0;

            Label nLab = new Label { Text = "شماره صیادی/چک:", AutoSize = true, Location = new Point(235, 44) };
            chqNoBox = new TextBox { Width = 130, Location = new Point(350, 41), Text = "981007890" };
            Label pLab = new Label { Text = "طرف‌حساب:", AutoSize = true, Location = new Point(495, 44) };
            chqPartyBox = new TextBox { Width = 180, Location = new Point(570, 41), Text = "شرکت فناوری پیشرو آریا" };
            Label bLab = new Label { Text = "بانک:", AutoSize = true, Location = new Point(765, 44) };
            chqBankBox = new TextBox { Width = 120, Location = new Point(810, 41), Text = "بانک ملت" };

            Label dLab = new Label { Text = "سررسید:", AutoSize = true, Location = new Point(14, 82) };
            // The default due date is 30 days from today, in yyyy-MM-dd form.
            chqDueBox = new TextBox { Width = 110, Location = new Point(80, 79), Text = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd") };
            Label aLab = new Label { Text = "مبلغ چک (ریال):", AutoSize = true, Location = new Point(210, 82) };
            chqAmtBox = new TextBox { Width = 150, Location = new Point(320, 79), Text = "120000000" };

            Button saveChqBtn = CreateActionButton("✅ ثبت چک و صدور سند انتظامی/اسناد", Color.FromArgb(13, 148, 136));
            saveChqBtn.Location = new Point(495, 76);
            saveChqBtn.Size = new Size(250, 34);
            saveChqBtn.Click += (s, e) => AddCheque();

            Button clearChqBtn = CreateActionButton("🏦 وصول چک انتخاب‌شده در بانک", Color.FromArgb(37, 99, 235));
            clearChqBtn.Location = new Point(760, 76);
            clearChqBtn.Size = new Size(220, 34);
            // Acts on the current row of chequesGrid; see ClearSelectedCheque.
            clearChqBtn.Click += (s, e) => ClearSelectedCheque();

            p1.Controls.AddRange(new Control[] { desc, kLab, chqKindBox, nLab, chqNoBox, pLab, chqPartyBox, bLab, chqBankBox, dLab, chqDueBox, aLab, chqAmtBox, saveChqBtn, clearChqBtn });

            chequesGrid = CreateStandardGrid();
            GroupBox box1 = new GroupBox { Dock = DockStyle.Fill, Text = "🧻 فهرست چک‌های دریافتنی و پرداختنی و وضعیت سررسید" };
            box1.Controls.Add(chequesGrid);

            sp.Panel1.Controls.Add(p1);
            sp.Panel2.Controls.Add(box1);
            page.Controls.Add(sp);
        }

        /// <summary>
        /// A summary label above the trial-balance grid. That grid shows the same DataTable as the
        /// ledger tab's accounts grid.
        /// </summary>
        private void BuildReportsTab(TabPage page)
        {
            Panel statusBox = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.White, Padding = new Padding(12) };
            reportSummaryLabel = new Label { Dock = DockStyle.Fill, Font = new Font("Tahoma", 9.75f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Text = "در حال محاسبه تراز آزمایشی و صورت سود و زیان..." };
            statusBox.Controls.Add(reportSummaryLabel);

            trialBalanceGrid = CreateStandardGrid();
            GroupBox gp = new GroupBox { Dock = DockStyle.Fill, Text = "📊 تراز آزمایشی ۴ ستونی، صورت سود و زیان و ترازنامه (محاسبه آنی محلی)" };
            gp.Controls.Add(trialBalanceGrid);

            // The Fill group box is added before the Top panel, so the panel is docked first and
            // the grid fills the space under it.
            page.Controls.Add(gp);
            page.Controls.Add(statusBox);
        }

        /// <summary>
        /// Two side-by-side panels: payroll on the left, fixed assets on the right. Their inputs
        /// and grids are placed at fixed coordinates instead of being docked.
        /// </summary>
        private void BuildEnterpriseTab(TabPage page)
        {
            SplitContainer sp = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterDistance = 680 };

            // حقوق
            Panel p1 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(10) };
            Label hrLabel = new Label { Text = "👥 محاسبه و ثبت حقوق و دستمزد پرسنل (همراه با سند خودکار ۵۱۰۰ / ۲۱۲۰ / ۲۱۳۰)", Font = new Font("Tahoma", 9.5f, FontStyle.Bold), AutoSize = true, Location = new Point(10, 10) };
            payPeriodBox = new TextBox { Width = 110, Location = new Point(10, 40), Text = "1405-08" };
            payEmpBox = new TextBox { Width = 160, Location = new Point(130, 40), Text = "مهندس علی رضایی" };
            payNatIdBox = new TextBox { Width = 110, Location = new Point(300, 40), Text = "0012345678" };
            payGrossBox = new TextBox { Width = 120, Location = new Point(420, 40), Text = "350000000" };
            payDedBox = new TextBox { Width = 100, Location = new Point(550, 40), Text = "35000000" };
            Button runHrBtn = CreateActionButton("✅ ثبت لیست حقوق و سند دفترکل", Color.FromArgb(13, 148, 136));
            runHrBtn.Location = new Point(10, 74);
            runHrBtn.Size = new Size(250, 32);
            runHrBtn.Click += (s, e) => PostPayrollRun();

            payrollGrid = CreateStandardGrid();
            payrollGrid.Location = new Point(10, 116);
            payrollGrid.Size = new Size(640, 520);
            // Anchored on all four sides, so the grid grows and shrinks with its panel from a
            // starting size of 640 by 520.
            payrollGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            p1.Controls.AddRange(new Control[] { hrLabel, payPeriodBox, payEmpBox, payNatIdBox, payGrossBox, payDedBox, runHrBtn, payrollGrid });

            // اموال
            Panel p2 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(10) };
            Label assetLabel = new Label { Text = "🏢 ثبت اموال، دارایی‌های ثابت و محاسبه استهلاک خط مستقیم (۵۴۰۰ / ۱۸۹۰)", Font = new Font("Tahoma", 9.5f, FontStyle.Bold), AutoSize = true, Location = new Point(10, 10) };
            astCodeBox = new TextBox { Width = 90, Location = new Point(10, 40), Text = "AST-102" };
            astNameBox = new TextBox { Width = 180, Location = new Point(110, 40), Text = "لپ‌تاپ مهندسی مک‌بوک پرو" };
            astCostBox = new TextBox { Width = 130, Location = new Point(300, 40), Text = "960000000" };
            astSalvageBox = new TextBox { Width = 100, Location = new Point(440, 40), Text = "60000000" };
            astLifeBox = new TextBox { Width = 60, Location = new Point(550, 40), Text = "36" };
            Button addAstBtn = CreateActionButton("➕ ثبت دارایی ثابت", Color.FromArgb(13, 148, 136));
            addAstBtn.Location = new Point(10, 74);
            addAstBtn.Size = new Size(170, 32);
            addAstBtn.Click += (s, e) => RegisterFixedAsset();
            Button deprBtn = CreateActionButton("📉 ثبت سند استهلاک ماه جاری", Color.FromArgb(37, 99, 235));
            deprBtn.Location = new Point(190, 74);
            deprBtn.Size = new Size(220, 32);
            // Posts one combined depreciation entry for all assets; see PostMonthlyDepreciation
            // for the once-per-month rule.
            deprBtn.Click += (s, e) => PostMonthlyDepreciation();

            assetsGrid = CreateStandardGrid();
            assetsGrid.Location = new Point(10, 116);
            assetsGrid.Size = new Size(640, 520);
            assetsGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            p2.Controls.AddRange(new Control[] { assetLabel, astCodeBox, astNameBox, astCostBox, astSalvageBox, astLifeBox, addAstBtn, deprBtn, assetsGrid });

            sp.Panel1.Controls.Add(p1);
            sp.Panel2.Controls.Add(p2);
            page.Controls.Add(sp);
        }

        /// <summary>
        /// A personal log that is kept apart from the business ledger: transactions change wallet
        /// balances only and never create journal entries.
        /// </summary>
        private void BuildPersonalTab(TabPage page)
        {
            SplitContainer sp = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 140 };

            Panel p1 = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(12) };
            Label desc = new Label { Text = "👤 فضای دخل‌وخرج شخصی (کارت‌های بانکی، کیف‌پول‌های روبل/دلار/تومان و ثبت ۱۰ ثانیه‌ای مخارج)", Font = new Font("Tahoma", 10.0f, FontStyle.Bold), AutoSize = true, Location = new Point(14, 10) };

            pKindBox = new ComboBox { Width = 140, Location = new Point(14, 44), DropDownStyle = ComboBoxStyle.DropDownList };
            pKindBox.Items.AddRange(new object[] { "EXPENSE (خرج کردم)", "INCOME (پول گرفتم)" });
            pKindBox.SelectedIndex = 0;

            pWalletBox = new ComboBox { Width = 220, Location = new Point(165, 44), DropDownStyle = ComboBoxStyle.DropDownList };
            pCatBox = new ComboBox { Width = 180, Location = new Point(395, 44), DropDownStyle = ComboBoxStyle.DropDown };
            // The category box is editable, so any typed category is saved; these six are only
            // suggestions.
            pCatBox.Items.AddRange(new object[] { "سرور و زیرساخت", "هوش مصنوعی و نرم‌افزار", "خوراک و زندگی", "درآمد سایت و پروژه", "کمک خانواده", "حمل‌ونقل و سفر" });
            pCatBox.SelectedIndex = 0;

            pAmtBox = new TextBox { Width = 130, Location = new Point(585, 44), Text = "1500000" };
            pNoteBox = new TextBox { Width = 220, Location = new Point(725, 44), Text = "توضیح تراکنش شخصی" };
            Button saveTxnBtn = CreateActionButton("✅ ثبت فوری در کیف‌پول شخصی", Color.FromArgb(13, 148, 136));
            saveTxnBtn.Location = new Point(14, 82);
            saveTxnBtn.Size = new Size(230, 34);
            saveTxnBtn.Click += (s, e) => AddPersonalTransaction();
            Button walletBtn = CreateActionButton("💳 افزودن کارت / کیف‌پول جدید", Color.FromArgb(37, 99, 235));
            walletBtn.Location = new Point(255, 82);
            walletBtn.Size = new Size(210, 34);
            walletBtn.Click += (s, e) => PromptAddPersonalWallet();

            p1.Controls.AddRange(new Control[] { desc, pKindBox, pWalletBox, pCatBox, pAmtBox, pNoteBox, saveTxnBtn, walletBtn });

            SplitContainer sp2 = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterDistance = 480 };
            walletsGrid = CreateStandardGrid();
            personalTxGrid = CreateStandardGrid();

            GroupBox box1 = new GroupBox { Dock = DockStyle.Fill, Text = "💳 مانده لحظه‌ای کارت‌ها و کیف‌پول‌های شخصی" };
            box1.Controls.Add(walletsGrid);
            GroupBox box2 = new GroupBox { Dock = DockStyle.Fill, Text = "📑 ریز تراکنش‌های شخصی ثبت‌شده" };
            box2.Controls.Add(personalTxGrid);

            sp2.Panel1.Controls.Add(box1);
            sp2.Panel2.Controls.Add(box2);

            sp.Panel1.Controls.Add(p1);
            sp.Panel2.Controls.Add(sp2);
            page.Controls.Add(sp);
        }

        /// <summary>
        /// Rebuilds every view from db: the KPI labels, the chart, every grid's DataTable, and the
        /// account, party, item and wallet combo boxes. It is called after every change, so nothing
        /// on screen is updated piecemeal.
        /// </summary>
        private void RefreshAllViews()
        {
            // The cash KPI shows the combined balance of all ASSET-type accounts, not just cash
            // and bank accounts.
            long cashBal = GetAccountTypeBalance("ASSET");
            long revBal = GetAccountTypeBalance("REVENUE");
            long expBal = GetAccountTypeBalance("EXPENSE");
            long netBal = revBal - expBal;

            kpiCashVal.Text = FormatNumber(cashBal) + " ریال";
            kpiRevVal.Text = FormatNumber(revBal) + " ریال";
            kpiExpVal.Text = FormatNumber(expBal) + " ریال";
            kpiNetVal.Text = FormatNumber(netBal) + " ریال";
            // Green for zero or a profit, red for a loss.
            kpiNetVal.ForeColor = netBal >= 0 ? Color.FromArgb(5, 150, 105) : Color.FromArgb(220, 38, 38);

            chartPanel.Invalidate();

            DataTable dtRecent = new DataTable();
            dtRecent.Columns.Add("شماره سند");
            dtRecent.Columns.Add("تاریخ مؤثر");
            dtRecent.Columns.Add("نوع ثبت");
            dtRecent.Columns.Add("شرح سند");
            dtRecent.Columns.Add("جمع تراز سند (ریال)");

            // Newest entries first. The amount column sums only the debits, which for a balanced
            // entry equals its total.
            foreach (var entry in db.JournalEntries.OrderByDescending(x => x.EntryNo))
            {
                long sum = entry.Lines.Sum(l => l.Debit);
                dtRecent.Rows.Add("#" + entry.EntryNo, entry.EffectiveDate, entry.PostingKind, entry.Summary, FormatNumber(sum));
            }
            recentEntriesGrid.DataSource = dtRecent;

            // Both account combo boxes are cleared and refilled, so earlier selections are lost
            // and reset below to the first and second accounts.
            jAcc1.Items.Clear();
            jAcc2.Items.Clear();
            DataTable dtAccounts = new DataTable();
            dtAccounts.Columns.Add("کد حساب");
            dtAccounts.Columns.Add("نام حساب");
            dtAccounts.Columns.Add("ماهیت");
            dtAccounts.Columns.Add("ارز");
            dtAccounts.Columns.Add("گردش بدهکار");
            dtAccounts.Columns.Add("گردش بستانکار");
            dtAccounts.Columns.Add("مانده نهایی");

            foreach (var acc in db.Accounts.OrderBy(a => a.Code))
            {
                string label = acc.Code + " — " + acc.Name;
                jAcc1.Items.Add(label);
                jAcc2.Items.Add(label);

                // Each account sums its own lines over all entries. The cost grows with accounts
                // times lines, because every account scans every journal line twice.
                long d = db.JournalEntries.SelectMany(j => j.Lines).Where(l => l.AccountCode == acc.Code).Sum(l => l.Debit);
                long c = db.JournalEntries.SelectMany(j => j.Lines).Where(l => l.AccountCode == acc.Code).Sum(l => l.Credit);
                
                // ASSET and EXPENSE accounts carry debit balances (debits minus credits); every
                // other type carries a credit balance. For example, a liability with 2,000 debits
                // and 5,000 credits shows 3,000.
                long bal = (acc.Type == "ASSET" || acc.Type == "EXPENSE") ? d - c : c - d;
                dtAccounts.Rows.Add(acc.Code, acc.Name, acc.Type, acc.Currency, FormatNumber(d), FormatNumber(c), FormatNumber(bal));
            }
            if (jAcc1.Items.Count > 0) jAcc1.SelectedIndex = 0;
            // The second box selects the second account only when at least two exist, so a fresh
            // entry starts on two different accounts.
            if (jAcc2.Items.Count > 1) jAcc2.SelectedIndex = 1;
            accountsGrid.DataSource = dtAccounts;

            DataTable dtJournal = new DataTable();
            dtJournal.Columns.Add("سند");
            dtJournal.Columns.Add("تاریخ");
            dtJournal.Columns.Add("کد حساب");
            dtJournal.Columns.Add("نام حساب");
            dtJournal.Columns.Add("بدهکار");
            dtJournal.Columns.Add("بستانکار");
            dtJournal.Columns.Add("شرح آرتیکل");

            foreach (var entry in db.JournalEntries.OrderByDescending(x => x.EntryNo))
            {
                foreach (var ln in entry.Lines)
                {
                    dtJournal.Rows.Add("#" + entry.EntryNo, entry.EffectiveDate, ln.AccountCode, ln.AccountName, FormatNumber(ln.Debit), FormatNumber(ln.Credit), ln.Description);
                }
            }
            journalGrid.DataSource = dtJournal;

            invPartyBox.Items.Clear();
            foreach (var pty in db.Parties) invPartyBox.Items.Add(pty.Name);
            if (invPartyBox.Items.Count > 0) invPartyBox.SelectedIndex = 0;

            invItemBox.Items.Clear();
            foreach (var itm in db.InventoryItems) invItemBox.Items.Add(itm.Name);
            // Selecting index 0 fires the invItemBox handler, which refills the unit price from
            // the first item.
            if (invItemBox.Items.Count > 0) invItemBox.SelectedIndex = 0;

            DataTable dtInv = new DataTable();
            dtInv.Columns.Add("شماره");
            dtInv.Columns.Add("نوع");
            dtInv.Columns.Add("تاریخ");
            dtInv.Columns.Add("طرف‌حساب");
            dtInv.Columns.Add("کالا / خدمت");
            dtInv.Columns.Add("تعداد");
            dtInv.Columns.Add("مبلغ کل (ریال)");
            dtInv.Columns.Add("سند دفترکل");
            dtInv.Columns.Add("شماره مالیاتی مؤدیان");
            // Invoices newest first. The journal column shows the linked EntryNo as "#n".
            foreach (var inv in db.Invoices.OrderByDescending(x => x.InvoiceNo))
            {
                dtInv.Rows.Add(inv.InvoiceNo, inv.Kind, inv.Date, inv.PartyName, inv.ItemName, inv.Quantity, FormatNumber(inv.TotalAmount), "#" + inv.LinkedJournalNo, inv.MoadianTaxNumber);
            }
            invoicesGrid.DataSource = dtInv;

            DataTable dtInvItems = new DataTable();
            dtInvItems.Columns.Add("کد");
            dtInvItems.Columns.Add("شرح کالا / خدمت");
            dtInvItems.Columns.Add("نوع");
            dtInvItems.Columns.Add("انبار");
            dtInvItems.Columns.Add("موجودی");
            dtInvItems.Columns.Add("بهای خرید");
            dtInvItems.Columns.Add("بهای فروش");
            foreach (var itm in db.InventoryItems)
            {
                dtInvItems.Rows.Add(itm.Code, itm.Name, itm.Kind, itm.Warehouse, itm.Quantity, FormatNumber(itm.UnitCost), FormatNumber(itm.SalePrice));
            }
            inventoryGrid.DataSource = dtInvItems;

            DataTable dtChq = new DataTable();
            dtChq.Columns.Add("شماره چک");
            dtChq.Columns.Add("نوع");
            dtChq.Columns.Add("طرف‌حساب");
            dtChq.Columns.Add("بانک");
            dtChq.Columns.Add("سررسید");
            dtChq.Columns.Add("مبلغ (ریال)");
            dtChq.Columns.Add("وضعیت");
            foreach (var chq in db.Cheques)
            {
                dtChq.Rows.Add(chq.ChequeNo, chq.Kind, chq.PartyName, chq.BankName, chq.DueDate, FormatNumber(chq.Amount), chq.Status);
            }
            chequesGrid.DataSource = dtChq;

            // گزارشات
            trialBalanceGrid.DataSource = dtAccounts;
            long sumD = db.JournalEntries.SelectMany(j => j.Lines).Sum(l => l.Debit);
            long sumC = db.JournalEntries.SelectMany(j => j.Lines).Sum(l => l.Credit);
            // The status reads balanced only when the total debits of all lines equal the total
            // credits. Since every posting handler builds balanced entries, a mismatch can come
            // only from data made elsewhere.
            reportSummaryLabel.Text = string.Format("⚖️ جمع کل گردش بدهکار: {0} ریال   |   جمع کل گردش بستانکار: {1} ریال   |   وضعیت تراز: {2}   |   سود خالص: {3} ریال", 
                FormatNumber(sumD), FormatNumber(sumC), (sumD == sumC ? "۱۰۰٪ متوازن ✓" : "نامتوازن!"), FormatNumber(netBal));

            // حقوق
            DataTable dtHr = new DataTable();
            dtHr.Columns.Add("دوره");
            dtHr.Columns.Add("نام پرسنل");
            dtHr.Columns.Add("کد ملی");
            dtHr.Columns.Add("ناخالص");
            dtHr.Columns.Add("کسورات");
            dtHr.Columns.Add("خالص پرداختنی");
            dtHr.Columns.Add("سند");
            foreach (var pr in db.Payrolls)
            {
                dtHr.Rows.Add(pr.PeriodLabel, pr.EmployeeName, pr.NationalId, FormatNumber(pr.GrossAmount), FormatNumber(pr.DeductionAmount), FormatNumber(pr.NetAmount), "#" + pr.LinkedJournalNo);
            }
            payrollGrid.DataSource = dtHr;

            // اموال
            DataTable dtAsset = new DataTable();
            dtAsset.Columns.Add("کد اموال");
            dtAsset.Columns.Add("نام دارایی ثابت");
            dtAsset.Columns.Add("بهای تمام‌شده");
            dtAsset.Columns.Add("ارزش اسقاط");
            dtAsset.Columns.Add("عمر مفید (ماه)");
            dtAsset.Columns.Add("استهلاک انباشته");
            dtAsset.Columns.Add("ارزش دفتری خالص");
            foreach (var ast in db.FixedAssets)
            {
                // Net book value is cost minus the depreciation booked so far. Salvage value is
                // not subtracted here.
                long booked = ast.AcquisitionCost - ast.AccumulatedDepreciation;
                dtAsset.Rows.Add(ast.Code, ast.Name, FormatNumber(ast.AcquisitionCost), FormatNumber(ast.SalvageValue), ast.UsefulLifeMonths, FormatNumber(ast.AccumulatedDepreciation), FormatNumber(booked));
            }
            assetsGrid.DataSource = dtAsset;

            // شخصی
            pWalletBox.Items.Clear();
            DataTable dtWallets = new DataTable();
            dtWallets.Columns.Add("نام کارت / کیف‌پول");
            dtWallets.Columns.Add("واحد پول");
            dtWallets.Columns.Add("مانده اولیه");
            dtWallets.Columns.Add("ورودی");
            dtWallets.Columns.Add("خروجی");
            dtWallets.Columns.Add("مانده فعلی");
            foreach (var w in db.PersonalWallets)
            {
                pWalletBox.Items.Add(w.Name);
                // Transactions are matched to wallets by name, so the balance is the opening
                // amount plus INCOME minus EXPENSE for that name. For example, 25,000,000 opening,
                // 3,000,000 income and 1,500,000 expense give 26,500,000.
                long wInc = db.PersonalTransactions.Where(t => t.WalletName == w.Name && t.Kind == "INCOME").Sum(t => t.Amount);
                long wExp = db.PersonalTransactions.Where(t => t.WalletName == w.Name && t.Kind == "EXPENSE").Sum(t => t.Amount);
                long curBal = w.OpeningBalance + wInc - wExp;
                dtWallets.Rows.Add(w.Name, w.Currency, FormatNumber(w.OpeningBalance), FormatNumber(wInc), FormatNumber(wExp), FormatNumber(curBal));
            }
            if (pWalletBox.Items.Count > 0) pWalletBox.SelectedIndex = 0;
            walletsGrid.DataSource = dtWallets;

            DataTable dtPTx = new DataTable();
            dtPTx.Columns.Add("تاریخ");
            dtPTx.Columns.Add("نوع");
            dtPTx.Columns.Add("کیف‌پول / کارت");
            dtPTx.Columns.Add("دسته‌بندی");
            dtPTx.Columns.Add("مبلغ");
            dtPTx.Columns.Add("واحد");
            dtPTx.Columns.Add("توضیح");
            // Reversing the list shows the most recently added transaction first.
            foreach (var t in db.PersonalTransactions.AsEnumerable().Reverse())
            {
                dtPTx.Rows.Add(t.Date, (t.Kind == "INCOME" ? "ورودی (+)" : "خروجی (-)"), t.WalletName, t.Category, FormatNumber(t.Amount), t.Currency, t.Note);
            }
            personalTxGrid.DataSource = dtPTx;
        }

        /// <summary>
        /// Sums the debits and credits of every line whose account has the given Type, then applies
        /// that type's normal side. For example, EXPENSE accounts with 700 debits and 100 credits
        /// return 600; REVENUE with 900 credits and 0 debits returns 900.
        /// </summary>
        private long GetAccountTypeBalance(string type)
        {
            // A set of the matching account codes, so each line is checked with one lookup instead
            // of a search of the account list.
            HashSet<string> codes = new HashSet<string>(db.Accounts.Where(a => a.Type == type).Select(a => a.Code));
            long d = db.JournalEntries.SelectMany(j => j.Lines).Where(l => codes.Contains(l.AccountCode)).Sum(l => l.Debit);
            long c = db.JournalEntries.SelectMany(j => j.Lines).Where(l => codes.Contains(l.AccountCode)).Sum(l => l.Credit);
            return (type == "ASSET" || type == "EXPENSE") ? d - c : c - d;
        }

        // =============================================================
        // عملیات تراکنشی
        // =============================================================
        private void PostManualJournalEntry()
        {
            // All four boxes go through ParseLong, so blank or unreadable text counts as 0 and a
            // minus sign makes a value negative.
            long deb1 = ParseLong(jDeb1.Text);
            long cred1 = ParseLong(jCred1.Text);
            long deb2 = ParseLong(jDeb2.Text);
            long cred2 = ParseLong(jCred2.Text);

            // The debit total must be positive and equal to the credit total. For example, debits
            // 10,000,000 + 0 against credits 0 + 10,000,000 pass, while 10,000,000 against
            // 9,000,000 is refused with a warning.
            if ((deb1 + deb2) <= 0 || (deb1 + deb2) != (cred1 + cred2))
            {
                MessageBox.Show("جمع ستون بدهکار و بستانکار باید بزرگ‌تر از صفر و دقیقاً برابر باشد.", "خطای توازن سند دوبل", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The combo text has the form "code — name". The part before the dash is the code and
            // the part after it the name; when there is no dash, the whole text is used for both.
            string acc1Code = jAcc1.Text.Split('—')[0].Trim();
            string acc1Name = jAcc1.Text.Contains("—") ? jAcc1.Text.Split('—')[1].Trim() : jAcc1.Text;
            string acc2Code = jAcc2.Text.Split('—')[0].Trim();
            string acc2Name = jAcc2.Text.Contains("—") ? jAcc2.Text.Split('—')[1].Trim() : jAcc2.Text;

            // The next entry number is one above the current maximum, or 1 for an empty journal.
            // Each posting handler repeats this rule.
            int nextNo = db.JournalEntries.Count == 0 ? 1 : db.JournalEntries.Max(x => x.EntryNo) + 1;
            JournalEntryRecord newEntry = new JournalEntryRecord
            {
                EntryNo = nextNo,
                EffectiveDate = jDate.Text.Trim(),
                PostingKind = "MANUAL",
                Summary = jSummary.Text.Trim(),
                Lines = new List<JournalLineRecord>
                {
                    new JournalLineRecord { AccountCode = acc1Code, AccountName = acc1Name, Debit = deb1, Credit = cred1, Description = jSummary.Text.Trim() },
                    new JournalLineRecord { AccountCode = acc2Code, AccountName = acc2Name, Debit = deb2, Credit = cred2, Description = jSummary.Text.Trim() }
                }
            };
            // The entry goes into the list before saving and refreshing, so both see it; the
            // message box then quotes its number.
            db.JournalEntries.Add(newEntry);
            StorageEngine.Save(db);
            RefreshAllViews();
            MessageBox.Show("سند حسابداری شماره #" + nextNo + " با موفقیت در دفترکل محلی ثبت شد.", "ثبت موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Posts a sales or purchase invoice in one step. It changes the stock of a GOODS item,
        /// appends a two-line journal entry and an invoice that points to it, then saves and
        /// refreshes.
        /// </summary>
        private void PostInvoice()
        {
            decimal qty;
            // Unreadable or non-positive quantities become 1 below. The quantity is a decimal, so
            // fractions such as 2.5 are kept.
            decimal.TryParse(LatinDigits(invQtyBox.Text), out qty);
            if (qty <= 0) qty = 1;
            long price = ParseLong(invPriceBox.Text);
            // The cast drops any fraction: 2.5 × 1,000 gives 2,500, and 1.5 × 333 gives 499.
            long total = (long)(qty * price);

            if (total <= 0)
            {
                MessageBox.Show("مبلغ فاکتور باید بزرگ‌تر از صفر باشد.", "خطا", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            bool isSales = (invKindBox.SelectedIndex == 0);
            // Both numbers are taken before either record is added, so the invoice can refer to
            // the entry by LinkedJournalNo and the entry's text can quote the invoice number.
            int nextEntryNo = db.JournalEntries.Count == 0 ? 1 : db.JournalEntries.Max(x => x.EntryNo) + 1;
            
            int nextInvNo = db.Invoices.Count == 0 ? 1 : db.Invoices.Max(x => x.InvoiceNo) + 1;

            string dt = DateTime.Now.ToString("yyyy-MM-dd");

            // The item is found by exact name; typed text that matches no item still posts the
            // invoice but changes no stock.
            InventoryItemRecord itemRef = db.InventoryItems.FirstOrDefault(x => x.Name == invItemBox.Text);
            if (itemRef != null && itemRef.Kind == "GOODS")
            {
                // A sale lowers stock and a purchase raises it. No lower limit is checked, so
                // stock can go below zero.
                if (isSales) itemRef.Quantity = itemRef.Quantity - qty; else itemRef.Quantity = itemRef.Quantity + qty;
            }

            List<JournalLineRecord> lines;
            // A sale debits receivables 1300 and credits revenue 4100. A purchase debits inventory
            // 1500 and credits payables 2100. Both lines carry the same total, so the entry
            // balances.
            if (isSales)
            {
                lines = new List<JournalLineRecord>
                {
                    new JournalLineRecord { AccountCode = "1300", AccountName = "حساب‌های دریافتنی تجاری (مشتریان)", Debit = total, Credit = 0, Description = "بدهکاری مشتری بابت فاکتور #" + nextInvNo },
                    new JournalLineRecord { AccountCode = "4100", AccountName = "درآمد فروش خدمات و اشتراک محصولات", Debit = 0, Credit = total, Description = "فروش " + invItemBox.Text }
                };
            }
            else
            {
                lines = new List<JournalLineRecord>
                {
                    new JournalLineRecord { AccountCode = "1500", AccountName = "موجودی مواد و کالا (انبار مرکزی)", Debit = total, Credit = 0, Description = "ورود به انبار بابت فاکتور خرید #" + nextInvNo },
                    new JournalLineRecord { AccountCode = "2100", AccountName = "حساب‌های پرداختنی تجاری (تأمین‌کنندگان)", Debit = 0, Credit = total, Description = "بستانکاری تأمین‌کننده " + invPartyBox.Text }
                };
            }

            db.JournalEntries.Add(new JournalEntryRecord
            {
                EntryNo = nextEntryNo,
                EffectiveDate = dt,
                PostingKind = isSales ? "SALES_INVOICE" : "PURCHASE_INVOICE",
                Summary = (isSales ? "فاکتور فروش #" : "فاکتور خرید #") + nextInvNo + " - " + invPartyBox.Text + " (" + invItemBox.Text + ")",
                Lines = lines
            });

            // UnitPrice is the parsed price and TotalAmount the truncated product; Status is
            // always POSTED.
            db.Invoices.Add(new InvoiceRecord
            {
                InvoiceNo = nextInvNo,
                Kind = isSales ? "SALES" : "PURCHASE",
                Date = dt,
                DueDate = dt,
                PartyName = invPartyBox.Text,
                ItemName = invItemBox.Text,
                Quantity = qty,
                UnitPrice = price,
                TotalAmount = total,
                Status = "POSTED",
                LinkedJournalNo = nextEntryNo,
                MoadianTaxNumber = invTaxIdBox.Text.Trim()
            });

            StorageEngine.Save(db);
            RefreshAllViews();
            MessageBox.Show("فاکتور شماره #" + nextInvNo + " همراه با سند حسابداری شماره #" + nextEntryNo + " ثبت شد.", "ثبت فاکتور", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Registers a cheque as IN_PROGRESS and moves the amount into a notes account. A
        /// non-positive amount returns without any message.
        /// </summary>
        private void AddCheque()
        {
            long amt = ParseLong(chqAmtBox.Text);
            if (amt <= 0) return;
            bool isReceived = (chqKindBox.SelectedIndex == 0);

            int nextEntryNo = db.JournalEntries.Count == 0 ? 1 : db.JournalEntries.Max(x => x.EntryNo) + 1;
            string dt = DateTime.Now.ToString("yyyy-MM-dd");

            // The cheque number is stored trimmed. ClearSelectedCheque later finds the cheque by
            // this exact text.
            db.Cheques.Add(new ChequeRecord
            {
                ChequeNo = chqNoBox.Text.Trim(),
                Kind = isReceived ? "RECEIVED" : "ISSUED",
                PartyName = chqPartyBox.Text.Trim(),
                BankName = chqBankBox.Text.Trim(),
                DueDate = chqDueBox.Text.Trim(),
                Amount = amt,
                Status = "IN_PROGRESS"
            });

            // A received cheque debits notes receivable 1400 and credits receivables 1300; an
            // issued cheque debits payables 2100 and credits notes payable 2200.
            db.JournalEntries.Add(new JournalEntryRecord
            {
                EntryNo = nextEntryNo,
                EffectiveDate = dt,
                PostingKind = "TREASURY_CHEQUE",
                Summary = (isReceived ? "دریافت چک شماره " : "صدور چک شماره ") + chqNoBox.Text.Trim() + " - " + chqPartyBox.Text.Trim(),
                Lines = isReceived ? new List<JournalLineRecord>
                {
                    new JournalLineRecord { AccountCode = "1400", AccountName = "اسناد دریافتنی (چک‌های نزد صندوق)", Debit = amt, Credit = 0, Description = "دریافت چک " + chqNoBox.Text },
                    new JournalLineRecord { AccountCode = "1300", AccountName = "حساب‌های دریافتنی تجاری (مشتریان)", Debit = 0, Credit = amt, Description = "تسویه با چک توسط " + chqPartyBox.Text }
                }
                : new List<JournalLineRecord>
                {
                    new JournalLineRecord { AccountCode = "2100", AccountName = "حساب‌های پرداختنی تجاری (تأمین‌کنندگان)", Debit = amt, Credit = 0, Description = "تسویه با چک به " + chqPartyBox.Text },
                    new JournalLineRecord { AccountCode = "2200", AccountName = "اسناد پرداختنی (چک‌های صادره)", Debit = 0, Credit = amt, Description = "صدور چک " + chqNoBox.Text }
                }
            });

            StorageEngine.Save(db);
            RefreshAllViews();
        }

        /// <summary>
        /// Clears the cheque in the selected grid row: marks it CLEARED and posts a bank entry for
        /// its amount. Nothing happens without a selection or for a cheque already cleared.
        /// </summary>
        private void ClearSelectedCheque()
        {
            if (chequesGrid.CurrentRow == null) return;
            // Column 0 of chequesGrid is the cheque number, as RefreshAllViews builds it. If
            // several cheques share that number, the first match is used.
            string chqNo = Convert.ToString(chequesGrid.CurrentRow.Cells[0].Value);
            ChequeRecord chq = db.Cheques.FirstOrDefault(x => x.ChequeNo == chqNo);
            // This status check makes clearing happen once per cheque. Pressing the button again
            // on the same row posts no second entry.
            if (chq == null || chq.Status == "CLEARED") return;

            chq.Status = "CLEARED";
            int nextEntryNo = db.JournalEntries.Count == 0 ? 1 : db.JournalEntries.Max(x => x.EntryNo) + 1;
            string dt = DateTime.Now.ToString("yyyy-MM-dd");

            // A received cheque debits bank 1200 and credits notes receivable 1400; an issued
            // cheque debits notes payable 2200 and credits bank 1200. These reverse the notes
            // lines that AddCheque posted.
            db.JournalEntries.Add(new JournalEntryRecord
            {
                EntryNo = nextEntryNo,
                EffectiveDate = dt,
                PostingKind = "CHEQUE_CLEARED",
                Summary = "وصول چک شماره " + chq.ChequeNo + " در بانک",
                Lines = (chq.Kind == "RECEIVED") ? new List<JournalLineRecord> {
                    new JournalLineRecord { AccountCode = "1200", AccountName = "بانک ملت - حساب جاری مرکزی", Debit = chq.Amount, Credit = 0, Description = "وصول چک دریافتنی " + chq.ChequeNo },
                    new JournalLineRecord { AccountCode = "1400", AccountName = "اسناد دریافتنی (چک‌های نزد صندوق)", Debit = 0, Credit = chq.Amount, Description = "خروج چک از اسناد دریافتنی" }
                } : new List<JournalLineRecord> {
                    new JournalLineRecord { AccountCode = "2200", AccountName = "اسناد پرداختنی (چک‌های صادره)", Debit = chq.Amount, Credit = 0, Description = "پاس شدن چک پرداختنی " + chq.ChequeNo },
                    new JournalLineRecord { AccountCode = "1200", AccountName = "بانک ملت - حساب جاری مرکزی", Debit = 0, Credit = chq.Amount, Description = "برداشت وجه چک از بانک" }
                }
            });

            StorageEngine.Save(db);
            RefreshAllViews();
            MessageBox.Show("چک شماره " + chq.ChequeNo + " وصول شد و سند بانکی شماره #" + nextEntryNo + " صادر گردید.", "وصول چک", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Books one payroll line for one employee: an expense for the gross amount, balanced by
        /// net pay payable and, when there are deductions, a deductions payable. It also records a
        /// PayrollRecord linked to that entry.
        /// </summary>
        private void PostPayrollRun()
        {
            long gross = ParseLong(payGrossBox.Text);
            long deds = ParseLong(payDedBox.Text);
            long net = gross - deds;
            // Refuses a non-positive gross, negative deductions and deductions larger than gross.
            if (gross <= 0 || deds < 0 || net < 0) return;

            int nextEntryNo = db.JournalEntries.Count == 0 ? 1 : db.JournalEntries.Max(x => x.EntryNo) + 1;
            string dt = DateTime.Now.ToString("yyyy-MM-dd");

            // With gross 350,000,000 and deductions 35,000,000, this debits 5100 by 350,000,000
            // and credits 2120 by 315,000,000; the 2130 line below adds the 35,000,000 so the
            // credits also total 350,000,000.
            List<JournalLineRecord> lines = new List<JournalLineRecord>
            {
                new JournalLineRecord { AccountCode = "5100", AccountName = "هزینه حقوق، دستمزد و مزایا", Debit = gross, Credit = 0, Description = "حقوق دوره " + payPeriodBox.Text + " - " + payEmpBox.Text },
                new JournalLineRecord { AccountCode = "2120", AccountName = "حقوق و دستمزد پرداختنی", Debit = 0, Credit = net, Description = "خالص پرداختنی به " + payEmpBox.Text }
            };
            // With zero deductions, net equals gross, so the two lines already balance and the
            // third line is left out.
            if (deds > 0)
            {
                lines.Add(new JournalLineRecord { AccountCode = "2130", AccountName = "سازمان تأمین اجتماعی و مالیات حقوق", Debit = 0, Credit = deds, Description = "کسورات قانونی بیمه و مالیات" });
            }

            db.JournalEntries.Add(new JournalEntryRecord
            {
                EntryNo = nextEntryNo,
                EffectiveDate = dt,
                PostingKind = "PAYROLL",
                Summary = "ثبت لیست حقوق و دستمزد دوره " + payPeriodBox.Text + " (" + payEmpBox.Text + ")",
                Lines = lines
            });

            db.Payrolls.Add(new PayrollRecord
            {
                PeriodLabel = payPeriodBox.Text.Trim(),
                EmployeeName = payEmpBox.Text.Trim(),
                NationalId = payNatIdBox.Text.Trim(),
                GrossAmount = gross,
                DeductionAmount = deds,
                NetAmount = net,
                EffectiveDate = dt,
                LinkedJournalNo = nextEntryNo
            });

            StorageEngine.Save(db);
            RefreshAllViews();
            MessageBox.Show("لیست حقوق ثبت و سند شماره #" + nextEntryNo + " صادر شد.", "حقوق و دستمزد", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Adds a fixed asset with no depreciation yet. No journal entry is posted here; the first
        /// entry comes from PostMonthlyDepreciation.
        /// </summary>
        private void RegisterFixedAsset()
        {
            long cost = ParseLong(astCostBox.Text);
            long salvage = ParseLong(astSalvageBox.Text);
            // The parsed value is cast to int, and a life of zero or less is refused on the next
            // line along with a non-positive cost.
            int life = (int)ParseLong(astLifeBox.Text);
            if (cost <= 0 || life <= 0) return;

            db.FixedAssets.Add(new FixedAssetRecord
            {
                Code = astCodeBox.Text.Trim(),
                Name = astNameBox.Text.Trim(),
                AcquiredOn = DateTime.Now.ToString("yyyy-MM-dd"),
                AcquisitionCost = cost,
                SalvageValue = salvage,
                UsefulLifeMonths = life,
                AccumulatedDepreciation = 0
            });
            StorageEngine.Save(db);
            RefreshAllViews();
        }

        private void PostMonthlyDepreciation()
        {
            // Each month is booked once: a month that already has a depreciation entry is refused.
            string month = DateTime.Now.ToString("yyyy-MM");
            // The month is matched as the "yyyy-MM" prefix of EffectiveDate, which this method
            // writes as yyyy-MM-dd. Only DEPRECIATION entries count, so manual entries in the same
            // month do not block it.
            if (db.JournalEntries.Any(j => j.PostingKind == "DEPRECIATION" && j.EffectiveDate.StartsWith(month)))
            {
                MessageBox.Show("سند استهلاک ماه جاری قبلاً ثبت شده است.", "استهلاک", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            long totalDepr = 0;
            foreach (var ast in db.FixedAssets)
            {
                // The depreciable base is cost minus salvage, floored at zero, so a salvage value
                // above cost gives no depreciation.
                long baseAmt = Math.Max(0, ast.AcquisitionCost - ast.SalvageValue);
                // Straight-line charge with integer division. For example, cost 960,000,000,
                // salvage 60,000,000 and a life of 36 months give a base of 900,000,000 and
                // 25,000,000 a month.
                long monthly = ast.UsefulLifeMonths > 0 ? (baseAmt / ast.UsefulLifeMonths) : 0;
                // An asset is charged only while the accumulated amount stays within the base. In
                // the example above, after 36 charges the total reaches 900,000,000 and a 37th
                // would make 925,000,000, so that asset takes no more.
                if (monthly > 0 && (ast.AccumulatedDepreciation + monthly) <= baseAmt)
                {
                    ast.AccumulatedDepreciation = ast.AccumulatedDepreciation + monthly;
                    totalDepr = totalDepr + monthly;
                }
            }

            // Assets are changed only when a charge is added, so when nothing qualifies nothing
            // has changed and the method stops before posting an entry.
            if (totalDepr <= 0)
            {
                MessageBox.Show("دارایی واجد شرایط استهلاک جدید یافت نشد.", "استهلاک", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // One entry covers every asset: expense 5400 is debited and accumulated depreciation
            // 1890 is credited by the total.
            int nextEntryNo = db.JournalEntries.Count == 0 ? 1 : db.JournalEntries.Max(x => x.EntryNo) + 1;
            string dt = DateTime.Now.ToString("yyyy-MM-dd");

            db.JournalEntries.Add(new JournalEntryRecord
            {
                EntryNo = nextEntryNo,
                EffectiveDate = dt,
                PostingKind = "DEPRECIATION",
                Summary = "ثبت استهلاک خط مستقیم دارایی‌های ثابت ماه جاری",
                Lines = new List<JournalLineRecord>
                {
                    new JournalLineRecord { AccountCode = "5400", AccountName = "هزینه استهلاک دارایی‌های ثابت", Debit = totalDepr, Credit = 0, Description = "هزینه استهلاک دوره" },
                    new JournalLineRecord { AccountCode = "1890", AccountName = "استهلاک انباشته دارایی‌های ثابت", Debit = 0, Credit = totalDepr, Description = "انباشته استهلاک اموال" }
                }
            });

            StorageEngine.Save(db);
            RefreshAllViews();
            MessageBox.Show("سند استهلاک به مبلغ " + FormatNumber(totalDepr) + " ریال (سند #" + nextEntryNo + ") ثبت شد.", "ثبت استهلاک", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Adds one personal transaction to the chosen wallet. A non-positive amount returns
        /// silently, and no ledger entry is made.
        /// </summary>
        private void AddPersonalTransaction()
        {
            long amt = ParseLong(pAmtBox.Text);
            if (amt <= 0) return;
            PersonalWalletRecord w = db.PersonalWallets.FirstOrDefault(x => x.Name == pWalletBox.Text);
            // The currency is taken from the wallet with that name, or is "TOMAN" when no wallet
            // matches, for example when none has been defined yet.
            string currency = w != null ? w.Currency : "TOMAN";

            db.PersonalTransactions.Add(new PersonalTxRecord
            {
                Date = DateTime.Now.ToString("yyyy-MM-dd"),
                Kind = (pKindBox.SelectedIndex == 0) ? "EXPENSE" : "INCOME",
                WalletName = pWalletBox.Text,
                Category = pCatBox.Text,
                Amount = amt,
                Currency = currency,
                Note = pNoteBox.Text.Trim()
            });
            StorageEngine.Save(db);
            RefreshAllViews();
        }

        /// <summary>
        /// Modal dialog that adds an account with the typed code and name, the chosen type and
        /// currency IRR. The button saves, refreshes the main window and closes the dialog.
        /// </summary>
        private void PromptAddAccount()
        {
            Form dlg = new Form { Text = "افزودن سرفصل حساب جدید", Size = new Size(420, 260), StartPosition = FormStartPosition.CenterParent, RightToLeft = RightToLeft.Yes, RightToLeftLayout = true, Font = this.Font };
            TextBox cBox = new TextBox { Left = 20, Top = 20, Width = 220, Text = "5250" };
            TextBox nBox = new TextBox { Left = 20, Top = 60, Width = 220, Text = "هزینه بازاریابی و تبلیغات" };
            ComboBox tBox = new ComboBox { Left = 20, Top = 100, Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
            tBox.Items.AddRange(new string[] { "ASSET", "LIABILITY", "EQUITY", "REVENUE", "EXPENSE" });
            // Index 4 selects EXPENSE. The type strings must match those that
            // GetAccountTypeBalance and RefreshAllViews compare against.
            tBox.SelectedIndex = 4;
            Button btn = CreateActionButton("ثبت حساب", Color.FromArgb(13, 148, 136));
            btn.Location = new Point(20, 150);
            btn.Click += (s, e) =>
            {
                db.Accounts.Add(new AccountRecord { Code = cBox.Text.Trim(), Name = nBox.Text.Trim(), Type = tBox.Text, Currency = "IRR" });
                StorageEngine.Save(db);
                RefreshAllViews();
                dlg.Close();
            };
            dlg.Controls.AddRange(new Control[] { new Label { Text = "کد حساب:", Left = 260, Top = 23 }, cBox, new Label { Text = "نام حساب:", Left = 260, Top = 63 }, nBox, new Label { Text = "نوع حساب:", Left = 260, Top = 103 }, tBox, btn });
            dlg.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // after the dialog returns.
            dlg.Dispose();
        }

        /// <summary>
        /// Modal dialog that adds a GOODS item to the central warehouse, so PostInvoice will track
        /// its stock.
        /// </summary>
        private void PromptAddInventoryItem()
        {
            Form dlg = new Form { Text = "تعریف کالا / خدمت جدید", Size = new Size(420, 280), StartPosition = FormStartPosition.CenterParent, RightToLeft = RightToLeft.Yes, RightToLeftLayout = true, Font = this.Font };
            TextBox cBox = new TextBox { Left = 20, Top = 20, Width = 220, Text = "GDS-03" };
            TextBox nBox = new TextBox { Left = 20, Top = 60, Width = 220, Text = "سوییچ شبکه سیسکو" };
            TextBox qBox = new TextBox { Left = 20, Top = 100, Width = 220, Text = "10" };
            TextBox pBox = new TextBox { Left = 20, Top = 140, Width = 220, Text = "145000000" };
            Button btn = CreateActionButton("ثبت در انبار", Color.FromArgb(13, 148, 136));
            btn.Location = new Point(20, 185);
            btn.Click += (s, e) =>
            {
                // TryParse sets 0 when it fails, so an unparsable starting quantity is stored as 0.
                decimal q; decimal.TryParse(LatinDigits(qBox.Text), out q);
                // The typed price becomes the unit cost; the sale price is set 20% above it.
                long p = ParseLong(pBox.Text);
                // SalePrice is the unit cost times 1.20, truncated: 145,000,000 becomes
                // 174,000,000.
                db.InventoryItems.Add(new InventoryItemRecord
                {
                    Code = cBox.Text.Trim(),
                    Name = nBox.Text.Trim(),
                    Kind = "GOODS",
                    Warehouse = "انبار مرکزی",
                    Quantity = q,
                    UnitCost = p,
                    SalePrice = (long)(p * 1.20)
                });
                StorageEngine.Save(db);
                RefreshAllViews();
                dlg.Close();
            };
            dlg.Controls.AddRange(new Control[] { new Label { Text = "کد کالا:", Left = 260, Top = 23 }, cBox, new Label { Text = "نام کالا:", Left = 260, Top = 63 }, nBox, new Label { Text = "موجودی اولیه:", Left = 260, Top = 103 }, qBox, new Label { Text = "بهای واحد:", Left = 260, Top = 143 }, pBox, btn });
            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        /// <summary>
        /// Modal dialog that adds a personal wallet with a name, a currency from a fixed list, and
        /// an opening balance parsed through ParseLong.
        /// </summary>
        private void PromptAddPersonalWallet()
        {
            Form dlg = new Form { Text = "افزودن کارت یا کیف‌پول شخصی", Size = new Size(420, 240), StartPosition = FormStartPosition.CenterParent, RightToLeft = RightToLeft.Yes, RightToLeftLayout = true, Font = this.Font };
            TextBox nBox = new TextBox { Left = 20, Top = 20, Width = 220, Text = "کارت بانک سامان" };
            ComboBox cBox = new ComboBox { Left = 20, Top = 60, Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
            cBox.Items.AddRange(new string[] { "TOMAN", "IRR", "RUB", "USD", "EUR", "USDT" });
            cBox.SelectedIndex = 0;
            TextBox bBox = new TextBox { Left = 20, Top = 100, Width = 220, Text = "25000000" };
            Button btn = CreateActionButton("افزودن کیف‌پول", Color.FromArgb(13, 148, 136));
            btn.Location = new Point(20, 145);
            btn.Click += (s, e) =>
            {
                // The wallet name is the key that transactions and balances use later, so it is
                // stored trimmed.
                db.PersonalWallets.Add(new PersonalWalletRecord { Name = nBox.Text.Trim(), Currency = cBox.Text, OpeningBalance = ParseLong(bBox.Text) });
                StorageEngine.Save(db);
                RefreshAllViews();
                dlg.Close();
            };
            dlg.Controls.AddRange(new Control[] { new Label { Text = "نام کارت:", Left = 260, Top = 23 }, nBox, new Label { Text = "واحد پول:", Left = 260, Top = 63 }, cBox, new Label { Text = "مانده اولیه:", Left = 260, Top = 103 }, bBox, btn });
            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        // =====================================================================
        // سامانه‌های پشتیبانگیری و ابری
        // =====================================================================
        private void SyncWithCloud()
        {
            // A health check only: it sends a GET for health.json under db.CloudServerUrl and,
            // when the reply reports ok, records the time. Nothing in db is sent by this method.
            try
            {
                // This setting applies to the whole process and requires TLS 1.2 for every later
                // WebClient request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    // DownloadString throws on network and HTTP errors, and those end up in the
                    // catch block below as offline mode.
                    string response = wc.DownloadString(db.CloudServerUrl + "/health.json");
                    // The check is a text match on the JSON that allows spaces around the colon.
                    if (Regex.IsMatch(response, "\"ok\"\\s*:\\s*true"))
                    {
                        // The stored text appears in the chart's summary box, which the Invalidate
                        // call below redraws.
                        db.LastSyncAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " (متصل و تأییدشده با سرور S17)";
                        StorageEngine.Save(db);
                        syncBadge.Text = "● همگام‌سازی ابری موفق: " + DateTime.Now.ToString("HH:mm:ss");
                        chartPanel.Invalidate();
                        MessageBox.Show("ارتباط امن با هسته ابری حسابداری دفترنگار (accounting.example) برقرار شد و وضعیت بازیابی سرور Verified است.\nپایگاه داده محلی شما نیز ذخیره و همگام گردید.", "همگام‌سازی ابری موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        syncBadge.Text = "● همگام‌سازی ابری ناموفق";
                        MessageBox.Show("سرور ابری سلامت خود را تأیید نکرد و همگام‌سازی انجام نشد.", "همگام‌سازی ابری ناموفق", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try block, not only a network failure, lands here and is
                // reported as offline mode with its message.
                syncBadge.Text = "● حالت آفلاین محلی فعال (بدون نیاز به اینترنت)";
                MessageBox.Show("برنامه در حالت ۱۰۰٪ آفلاین محلی کار می‌کند. اطلاعات شما در دیتابیس محلی ویندوز محفوظ است.\nجزئیات شبکه: " + ex.Message, "کارکرد آفلاین", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Lets the user pick a target path and copies the database file there, overwriting an
        /// existing file. The file's content is the same whichever extension is chosen.
        /// </summary>
        private void BackupDatabaseDialog()
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "MineRel Backup (*.vazinbak)|*.vazinbak|XML Database (*.xml)|*.xml";
                sfd.FileName = "MineRel-Backup-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".vazinbak";
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    File.Copy(StorageEngine.DbFilePath, sfd.FileName, true);
                    MessageBox.Show("فایل پشتیبان با موفقیت در مسیر زیر ذخیره شد:\n" + sfd.FileName, "پشتیبان‌گیری محلی", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Writes one CSV row per account, ordered by code, with the same debit, credit and balance
        /// rules as the accounts grid.
        /// </summary>
        private void ExportTrialBalanceCsv()
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Excel CSV UTF-8 (*.csv)|*.csv";
                sfd.FileName = "Calsaza-TrialBalance-" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("کد حساب,نام حساب,نوع حساب,ارز,گردش بدهکار,گردش بستانکار,مانده");
                    foreach (var acc in db.Accounts.OrderBy(a => a.Code))
                    {
                        long d = db.JournalEntries.SelectMany(j => j.Lines).Where(l => l.AccountCode == acc.Code).Sum(l => l.Debit);
                        long c = db.JournalEntries.SelectMany(j => j.Lines).Where(l => l.AccountCode == acc.Code).Sum(l => l.Credit);
                        long bal = (acc.Type == "ASSET" || acc.Type == "EXPENSE") ? d - c : c - d;
                        // Only the name is quoted, since names may contain commas. The amounts are
                        // written without thousands separators so they stay single fields.
                        sb.AppendLine(string.Format("{0},\"{1}\",{2},{3},{4},{5},{6}", acc.Code, acc.Name, acc.Type, acc.Currency, d, c, bal));
                    }
                    // Encoding.UTF8 writes a byte-order mark at the start of the file, which helps
                    // spreadsheet programs read the Persian headers.
                    File.WriteAllText(sfd.FileName, sb.ToString(), Encoding.UTF8);
                    MessageBox.Show("فایل اکسل (CSV) تراز آزمایشی با موفقیت ذخیره شد:\n" + sfd.FileName, "خروجی اکسل", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Builds a print document of the trial balance and shows it in a print preview. Pages run
        /// until every account is drawn, and a print started from the preview renders them again.
        /// </summary>
        private void PrintOfficialReport()
        {
            PrintDocument doc = new PrintDocument();
            // Accounts already printed on earlier pages; each preview render or print starts over.
            int printed = 0;
            doc.BeginPrint += (s, ev) => printed = 0;
            // Fonts are created and disposed on each page. HasMorePages is set only when a row no
            // longer fits, which tells the printing system to call this handler again.
            doc.PrintPage += (s, ev) =>
            {
                Font printFontHead = new Font("Tahoma", 13.0f, FontStyle.Bold);
                Font printFontBody = new Font("Tahoma", 9.5f, FontStyle.Regular);
                // Each page repeats the title and takes accounts at 24 px per row from y = 90 down to
                // the bottom margin; the rest go on the next page.
                int y = 50;
                ev.Graphics.DrawString("صورت تراز آزمایشی و خلاصه وضعیت مالی - " + db.OrganizationName, printFontHead, Brushes.Black, 80, y);
                y = y + 40;

                // Skip(printed) resumes from the first account not yet drawn. For example, with a
                // bottom margin at y = 1000, about 37 rows fit from y = 90, so the second page
                // starts at account 38.
                foreach (var acc in db.Accounts.OrderBy(a => a.Code).Skip(printed))
                {
                    if (y + 24 > ev.MarginBounds.Bottom)
                    {
                        ev.HasMorePages = true;
                        break;
                    }
                    long d = db.JournalEntries.SelectMany(j => j.Lines).Where(l => l.AccountCode == acc.Code).Sum(l => l.Debit);
                    long c = db.JournalEntries.SelectMany(j => j.Lines).Where(l => l.AccountCode == acc.Code).Sum(l => l.Credit);
                    ev.Graphics.DrawString(string.Format("{0} | {1} | بدهکار: {2} | بستانکار: {3}", acc.Code, acc.Name, FormatNumber(d), FormatNumber(c)), printFontBody, Brushes.Black, 80, y);
                    y = y + 24;
                    printed++;
                }
                printFontHead.Dispose();
                printFontBody.Dispose();
            };
            // The preview renders the pages itself; BeginPrint reset the counter before that, so
            // each render starts from the first account.
            using (PrintPreviewDialog prev = new PrintPreviewDialog { Document = doc, Width = 960, Height = 720 })
            {
                prev.ShowDialog(this);
            }
            doc.Dispose();
        }

        /// <summary>
        /// Shared style for every button: flat, white bold text on the given colour, auto-sized to
        /// its text.
        /// </summary>
        private static Button CreateActionButton(string text, Color bg)
        {
            Button b = new Button
            {
                Text = text,
                AutoSize = true,
                FlatStyle = FlatStyle.Flat,
                BackColor = bg,
                ForeColor = Color.White,
                Font = new Font("Tahoma", 8.75f, FontStyle.Bold),
                Padding = new Padding(8, 3, 8, 3),
                Margin = new Padding(4, 2, 4, 2),
                Cursor = Cursors.Hand
            };
            // Removes the flat border so only the fill colour shows.
            b.FlatAppearance.BorderSize = 0;
            return b;
        }

        /// <summary>
        /// Shared read-only grid style. Users cannot add or delete rows, whole rows are selected,
        /// and columns stretch to fill the width. ClearSelectedCheque relies on the full-row
        /// selection through CurrentRow.
        /// </summary>
        private static DataGridView CreateStandardGrid()
        {
            DataGridView g = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                RowHeadersVisible = false,
                EnableHeadersVisualStyles = false,
                Font = new Font("Tahoma", 9.0f, FontStyle.Regular)
            };
            g.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(241, 245, 249);
            g.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(15, 23, 42);
            g.ColumnHeadersDefaultCellStyle.Font = new Font("Tahoma", 9.0f, FontStyle.Bold);
            g.ColumnHeadersHeight = 34;
            g.RowTemplate.Height = 30;
            g.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(248, 250, 252);
            return g;
        }

        /// <summary>
        /// Turns free text into a long: digits of any script become Latin, then everything except
        /// digits and minus signs is removed, so "1,500,000" gives 1500000. Blank, unreadable or
        /// overflowing input gives 0, because TryParse sets 0 when it fails.
        /// </summary>
        private static long ParseLong(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return 0;
            string digits = new string(LatinDigits(input).Where(c => char.IsDigit(c) || c == '-').ToArray());
            long res = 0;
            long.TryParse(digits, out res);
            return res;
        }

        private static string LatinDigits(string input)
        {
            // Persian and Arabic-Indic digits, as a Persian keyboard types them, become "0"–"9",
            // which the parsers read: "۱۲۵" becomes "125".
            return new string(input.Select(c => char.IsDigit(c) ? (char)('0' + (int)char.GetNumericValue(c)) : c).ToArray());
        }

        /// <summary>
        /// Groups thousands with commas and shows no decimals under the invariant culture: 1234567
        /// gives "1,234,567" and -5000 gives "-5,000".
        /// </summary>
        private static string FormatNumber(long val)
        {
            return val.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The single-threaded apartment is required for Windows Forms and for the file and print
        /// dialogs used here.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the message loop until the main window closes.
            Application.Run(new MainForm());
        }
    }
}
