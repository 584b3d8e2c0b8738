/*
 * Runs each accounting job end to end through the real MainForm, using Ui to open the window on
 * the test run's own data file, press buttons and keys, type into its private fields and answer
 * its modal dialogs. Each test then checks the database as reloaded from disk and the text that
 * the grids and labels show. Most tests start from freshly seeded data, so their numbers follow
 * from the seed, such as its three journal entries that make the next entry #4. Tests that need
 * other starting data save it with StorageEngine first and pass fresh: false so that Run keeps
 * that file. Every Answer is queued before the click that opens its dialog, because that click
 * returns only once the dialog closes.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelteTia;
using SelteTia.Stubs;
using Xunit;

namespace MineRel.Tests
{
    /// <summary>One test a job of ../shared/jobs.md, each through the real MainForm.</summary>
    public class JobTests
    {
        [Fact]
        public void Job01_Start_SeedsThenLoadsSavedFile_AndReplacesUnreadableFile()
        {
            // Run deletes the data file first, so the window opens on seeded data and these KPI
            // figures are the seed's totals: net profit 140,000,000 is revenue 240,000,000 less
            // expense 100,000,000.
            Ui.Run(form =>
            {
                Assert.Equal(3, Ui.Saved.JournalEntries.Count);
                Assert.Equal("5,140,000,000 ریال", Ui.Field<Label>(form, "kpiCashVal").Text);
                Assert.Equal("240,000,000 ریال", Ui.Field<Label>(form, "kpiRevVal").Text);
                Assert.Equal("100,000,000 ریال", Ui.Field<Label>(form, "kpiExpVal").Text);
                Assert.Equal("140,000,000 ریال", Ui.Field<Label>(form, "kpiNetVal").Text);
                // The recent-entries grid lists entries newest first, so the three seeded entries
                // read #3, #2, #1.
                Assert.Equal(new[] { "#3", "#2", "#1" }, Ui.Rows(form, "recentEntriesGrid").Select(r => r[0]));
                Panel chart = Ui.Field<Panel>(form, "chartPanel");
                // DrawToBitmap paints the panel into the bitmap, so the chart can be checked pixel
                // by pixel; the using block disposes the bitmap afterwards.
                using (Bitmap shot = new Bitmap(chart.Width, chart.Height))
                {
                    chart.DrawToBitmap(shot, new Rectangle(Point.Empty, chart.Size));
                    // The assets bar, the tallest, and the summary box to the right of the bars.
                    Assert.Equal(Color.FromArgb(13, 148, 136).ToArgb(), shot.GetPixel(95, chart.Height - 50).ToArgb());
                    Assert.Equal(Color.FromArgb(248, 250, 252).ToArgb(), shot.GetPixel(chart.Width - 40, chart.Height - 40).ToArgb());
                }
            });

            // A change made between two starts is still there on the next one.
            LocalDatabase db = Ui.Saved;
            // Removes the third seeded entry and saves. The next run keeps this file, so its zero
            // expense shows both that this entry held the whole 100,000,000 expense and that the
            // form read the saved file instead of seeding again.
            db.JournalEntries.RemoveAt(2);
            StorageEngine.Save(db);
            Ui.Run(form =>
            {
                Assert.Equal("0 ریال", Ui.Field<Label>(form, "kpiExpVal").Text);
                Assert.Equal(2, Ui.Rows(form, "recentEntriesGrid").Count);
            }, fresh: false);

            // Writes a truncated XML document that cannot be read back as a LocalDatabase.
            File.WriteAllText(Ui.DbFile, "<LocalDatabase><Accounts>broken");
            // With the file unreadable, the start falls back to seeded data, which brings back the
            // 100,000,000 expense and the third entry.
            Ui.Run(form => Assert.Equal("100,000,000 ریال", Ui.Field<Label>(form, "kpiExpVal").Text), fresh: false);
            Assert.Equal(3, Ui.Saved.JournalEntries.Count);
            // The unreadable file is kept beside the new one, not overwritten.
            string kept = Directory.GetFiles(Path.GetDirectoryName(Ui.DbFile), "calsaza_local_db.xml.*.bad").Single();
            // Single fails if the folder holds more than one .bad file, and Run deletes only the
            // data file, so any such file stays for the rest of the test run.
            Assert.Equal("<LocalDatabase><Accounts>broken", File.ReadAllText(kept));
        }

        [Fact]
        public void Job02_ManualVoucher_PostsTwoLineEntryNumberedMaxPlusOne()
        {
            Ui.Run(form =>
            {
                // xdotool sends F4 through the X server to the focused main window, whose key
                // handling opens the voucher tab at index 1.
                Ui.Key("F4");
                Assert.Equal(1, Ui.Field<TabControl>(form, "mainTabs").SelectedIndex);
                // Picker indexes 0 and 14 give accounts 1100 and 3100, as the saved lines show.
                Ui.Field<ComboBox>(form, "jAcc1").SelectedIndex = 0;
                Ui.Field<ComboBox>(form, "jAcc2").SelectedIndex = 14;
                // The debit uses ASCII group commas and the credit below uses Persian digits with
                // the Arabic thousands separator. Both must parse to the same 12,500,000 for the
                // entry to be saved with equal sides.
                Ui.Type(form, "jDeb1", "12,500,000");
                // Typed on a Persian keyboard.
                Ui.Type(form, "jCred2", "۱۲٬۵۰۰٬۰۰۰");
                // Queued before the click, because the click blocks until the success message
                // closes; with no label given, the answer presses the message's first visible
                // button.
                Ui.Answer();
                Ui.Click(form, "ثبت قطعی سند دوبل در دفترکل");
                Assert.Equal(new[] { "ثبت موفق" }, Ui.Dialogs);

                JournalEntryRecord entry = Ui.Saved.JournalEntries.Last();
                // Numbered one past the highest seeded entry number, 3.
                Assert.Equal(4, entry.EntryNo);
                Assert.Equal("MANUAL", entry.PostingKind);
                Assert.Equal(new[] { "1100", "3100" }, entry.Lines.Select(l => l.AccountCode));
                Assert.Equal("صندوق و تنخواه ریالی", entry.Lines[0].AccountName);
                Assert.Equal(new[] { 12500000L, 0L }, entry.Lines.Select(l => l.Debit));
                Assert.Equal(new[] { 0L, 12500000L }, entry.Lines.Select(l => l.Credit));
                // The journal grid shows the newest entry's two lines at the top, both labelled
                // #4.
                Assert.Equal(new[] { "#4", "#4" }, Ui.Rows(form, "journalGrid").Take(2).Select(r => r[0]));
            });
        }

        [Fact]
        public void Job03_DefineAccount_AppearsInChartPickersAndTrialBalance()
        {
            Ui.Run(form =>
            {
                // The define-account button is on tab 1, the same tab that F4 opens.
                Ui.Tab(form, 1);
                // The dialog's boxes come back in depth-first control order, so boxes[0] is the
                // code and boxes[1] the name. After filling them, the answer presses the button
                // whose text holds the given label.
                Ui.Answer("ثبت حساب", dlg =>
                {
                    TextBox[] boxes = Ui.All<TextBox>(dlg).ToArray();
                    boxes[0].Text = "6100";
                    boxes[1].Text = "هزینه آموزش";
                    Ui.All<ComboBox>(dlg).Single().SelectedItem = "EXPENSE";
                });
                Ui.Click(form, "تعریف سرفصل حساب جدید");

                // Read back from disk, so this shows the account was saved and not only added to a
                // grid.
                AccountRecord acc = Ui.Saved.Accounts.Single(a => a.Code == "6100");
                Assert.Equal("هزینه آموزش", acc.Name);
                Assert.Equal("EXPENSE", acc.Type);
                Assert.Contains(Ui.Rows(form, "accountsGrid"), r => r[0] == "6100" && r[1] == "هزینه آموزش");
                // The trial balance and both voucher pickers are rebuilt once the account is
                // saved; the pickers list each account as its code, a dash, then its name.
                Assert.Contains(Ui.Rows(form, "trialBalanceGrid"), r => r[0] == "6100");
                Assert.Contains("6100 — هزینه آموزش", Ui.Field<ComboBox>(form, "jAcc1").Items.Cast<string>());
                Assert.Contains("6100 — هزینه آموزش", Ui.Field<ComboBox>(form, "jAcc2").Items.Cast<string>());
            });
        }

        [Fact]
        public void Job04_SalesInvoice_PostsLinkedEntryAndLowersStock()
        {
            Ui.Run(form =>
            {
                // F2 opens the invoice tab, index 2.
                Ui.Key("F2");
                Assert.Equal(2, Ui.Field<TabControl>(form, "mainTabs").SelectedIndex);
                // Choosing the item fills the price box with its sale price, 1,050,000,000.
                Ui.Field<ComboBox>(form, "invItemBox").SelectedItem = "سرور اختصاصی رک‌مونت G10";
                Assert.Equal("1050000000", Ui.Field<TextBox>(form, "invPriceBox").Text);
                // The quantity is typed in Persian digits and parses as 2, so the total is 2 ×
                // 1,050,000,000 = 2,100,000,000.
                Ui.Type(form, "invQtyBox", "۲");
                Ui.Answer();
                Ui.Click(form, "ثبت قطعی فاکتور + صدور سند خودکار");
                Assert.Equal(new[] { "ثبت فاکتور" }, Ui.Dialogs);

                LocalDatabase db = Ui.Saved;
                InvoiceRecord inv = db.Invoices.Last();
                // Invoice number 2 follows the seeded invoices, and the linked entry is #4, one
                // past the three seeded entries.
                Assert.Equal(2, inv.InvoiceNo);
                Assert.Equal("SALES", inv.Kind);
                Assert.Equal(2100000000L, inv.TotalAmount);
                Assert.Equal(4, inv.LinkedJournalNo);
                JournalEntryRecord entry = db.JournalEntries.Single(j => j.EntryNo == 4);
                // A sale debits 1300 and credits 4100 with the full total.
                Assert.Equal(new[] { "1300", "4100" }, entry.Lines.Select(l => l.AccountCode));
                Assert.Equal(2100000000L, entry.Lines[0].Debit);
                Assert.Equal(2100000000L, entry.Lines[1].Credit);
                // GDS-01's stock drops by the 2 sold, to 6.
                Assert.Equal(6m, db.InventoryItems.Single(i => i.Code == "GDS-01").Quantity);
                // The invoices grid lists the newest invoice first, and its column 7 holds the
                // linked entry number.
                Assert.Equal("#4", Ui.Rows(form, "invoicesGrid")[0][7]);
                Assert.Equal("6", Ui.Rows(form, "inventoryGrid").Single(r => r[0] == "GDS-01")[4]);
            });
        }

        [Fact]
        public void Job05_DefineInventoryItem_AddsGoodsAtCostPlusTwentyPercent()
        {
            Ui.Run(form =>
            {
                // The new-item button is on tab 2.
                Ui.Tab(form, 2);
                // The boxes in order are code, name, quantity 4 and unit cost 100,000,000. No kind
                // is chosen, and the item is saved as GOODS.
                Ui.Answer("ثبت در انبار", dlg =>
                {
                    TextBox[] boxes = Ui.All<TextBox>(dlg).ToArray();
                    boxes[0].Text = "GDS-09";
                    boxes[1].Text = "روتر مرکزی";
                    boxes[2].Text = "4";
                    boxes[3].Text = "100000000";
                });
                Ui.Click(form, "تعریف کالا / خدمت جدید در انبار");

                InventoryItemRecord item = Ui.Saved.InventoryItems.Single(i => i.Code == "GDS-09");
                Assert.Equal("GOODS", item.Kind);
                Assert.Equal(4m, item.Quantity);
                Assert.Equal(100000000L, item.UnitCost);
                // The sale price is cost plus 20 percent: 100,000,000 × 1.2 = 120,000,000.
                Assert.Equal(120000000L, item.SalePrice);
                // Column 6 of the inventory grid shows that price with group separators.
                Assert.Contains(Ui.Rows(form, "inventoryGrid"), r => r[0] == "GDS-09" && r[6] == "120,000,000");
                // The invoice item picker is refilled and now offers the new item.
                Assert.Contains("روتر مرکزی", Ui.Field<ComboBox>(form, "invItemBox").Items.Cast<string>());
            });
        }

        [Fact]
        public void Job06_RegisterReceivedCheque_Posts1400Against1300()
        {
            Ui.Run(form =>
            {
                // Tab 3 is the cheque tab.
                Ui.Tab(form, 3);
                // The kind picker is left at its starting choice, which saves a RECEIVED cheque.
                Ui.Type(form, "chqNoBox", "555001");
                Ui.Type(form, "chqAmtBox", "120000000");
                // No answer is queued, so registering a cheque must not open a modal dialog; if it
                // did, this click would never return and Run would time out.
                Ui.Click(form, "ثبت چک و صدور سند انتظامی/اسناد");

                LocalDatabase db = Ui.Saved;
                ChequeRecord chq = db.Cheques.Last();
                Assert.Equal("555001", chq.ChequeNo);
                Assert.Equal("RECEIVED", chq.Kind);
                Assert.Equal("IN_PROGRESS", chq.Status);
                JournalEntryRecord entry = db.JournalEntries.Last();
                // A received cheque debits 1400 and credits 1300 with 120,000,000.
                Assert.Equal(new[] { "1400", "1300" }, entry.Lines.Select(l => l.AccountCode));
                Assert.Equal(new[] { 120000000L, 0L }, entry.Lines.Select(l => l.Debit));
                Assert.Contains(Ui.Rows(form, "chequesGrid"), r => r[0] == "555001" && r[5] == "120,000,000");
            });
        }

        [Fact]
        public void Job07_ClearCheque_MarksClearedAndPostsBankEntry()
        {
            Ui.Run(form =>
            {
                Ui.Tab(form, 3);
                DataGridView grid = Ui.Field<DataGridView>(form, "chequesGrid");
                // Row 0 is the seeded data's only cheque, for 185,000,000, and the clear button
                // works on the row of the grid's current cell.
                grid.CurrentCell = grid.Rows[0].Cells[0];
                Ui.Answer();
                Ui.Click(form, "وصول چک انتخاب‌شده در بانک");
                Assert.Equal(new[] { "وصول چک" }, Ui.Dialogs);

                LocalDatabase db = Ui.Saved;
                Assert.Equal("CLEARED", db.Cheques.Single().Status);
                JournalEntryRecord entry = db.JournalEntries.Last();
                Assert.Equal("CHEQUE_CLEARED", entry.PostingKind);
                // Clearing a received cheque moves its amount from 1400 into 1200.
                Assert.Equal(new[] { "1200", "1400" }, entry.Lines.Select(l => l.AccountCode));
                Assert.Equal(185000000L, entry.Lines[0].Debit);
                Assert.Equal(185000000L, entry.Lines[1].Credit);
                // Column 6 of the cheques grid is the status.
                Assert.Equal("CLEARED", Ui.Rows(form, "chequesGrid")[0][6]);
            });
        }

        [Fact]
        public void Job08_Reports_ShowTrialBalanceAndSummaryLine()
        {
            Ui.Run(form =>
            {
                // Tab 4 holds the reports.
                Ui.Tab(form, 4);
                // One row for each of the 23 seeded accounts.
                Assert.Equal(23, Ui.Rows(form, "trialBalanceGrid").Count);
                // The last three columns are the debit total, the credit total and their
                // difference: 2,740,000,000 − 100,000,000 = 2,640,000,000.
                Assert.Equal(new[] { "1200", "بانک ملت - حساب جاری مرکزی", "ASSET", "IRR", "2,740,000,000", "100,000,000", "2,640,000,000" },
                    Ui.Rows(form, "trialBalanceGrid").Single(r => r[0] == "1200"));
                string summary = Ui.Field<Label>(form, "reportSummaryLabel").Text;
                // The debit and credit totals match, so the summary marks the ledger balanced, and
                // its net profit agrees with the dashboard's 140,000,000.
                Assert.Contains("جمع کل گردش بدهکار: 5,340,000,000 ریال", summary);
                Assert.Contains("جمع کل گردش بستانکار: 5,340,000,000 ریال", summary);
                Assert.Contains("۱۰۰٪ متوازن ✓", summary);
                Assert.Contains("سود خالص: 140,000,000 ریال", summary);
            });
        }

        [Fact]
        public void Job09_PayrollRun_PostsGrossAgainstNetAndDeductions()
        {
            Ui.Run(form =>
            {
                // Tab 5 holds both payroll and fixed assets.
                Ui.Tab(form, 5);
                Ui.Type(form, "payGrossBox", "350000000");
                // Deductions of 35,000,000 leave a net pay of 350,000,000 − 35,000,000 =
                // 315,000,000.
                Ui.Type(form, "payDedBox", "35000000");
                Ui.Answer();
                Ui.Click(form, "ثبت لیست حقوق و سند دفترکل");
                Assert.Equal(new[] { "حقوق و دستمزد" }, Ui.Dialogs);

                LocalDatabase db = Ui.Saved;
                // Single works here because the seed holds no payroll.
                PayrollRecord pay = db.Payrolls.Single();
                Assert.Equal(315000000L, pay.NetAmount);
                Assert.Equal(4, pay.LinkedJournalNo);
                JournalEntryRecord entry = db.JournalEntries.Single(j => j.EntryNo == 4);
                // Gross pay is debited to 5100, while net pay to 2120 and deductions to 2130 are
                // credited, so each side of the entry totals 350,000,000.
                Assert.Equal(new[] { "5100", "2120", "2130" }, entry.Lines.Select(l => l.AccountCode));
                Assert.Equal(350000000L, entry.Lines[0].Debit);
                Assert.Equal(new[] { 0L, 315000000L, 35000000L }, entry.Lines.Select(l => l.Credit));
                // Column 5 of the payroll grid is the net amount.
                Assert.Equal("315,000,000", Ui.Rows(form, "payrollGrid").Single()[5]);
            });
        }

        [Fact]
        public void Job10_RegisterFixedAsset_AddsAssetWithNoDepreciation()
        {
            Ui.Run(form =>
            {
                Ui.Tab(form, 5);
                Ui.Type(form, "astCodeBox", "AST-102");
                Ui.Type(form, "astCostBox", "960000000");
                Ui.Type(form, "astSalvageBox", "60000000");
                Ui.Type(form, "astLifeBox", "36");
                // No answer is queued, so registering an asset must open no modal dialog.
                Ui.Click(form, "ثبت دارایی ثابت");

                FixedAssetRecord ast = Ui.Saved.FixedAssets.Single(a => a.Code == "AST-102");
                Assert.Equal(960000000L, ast.AcquisitionCost);
                Assert.Equal(60000000L, ast.SalvageValue);
                Assert.Equal(36, ast.UsefulLifeMonths);
                Assert.Equal(0L, ast.AccumulatedDepreciation);
                // Column 6 of the assets grid reads 960,000,000 while nothing has been
                // depreciated.
                Assert.Equal("960,000,000", Ui.Rows(form, "assetsGrid").Single(r => r[0] == "AST-102")[6]);
            });
        }

        [Fact]
        public void Job11_MonthlyDepreciation_PostsOneEntryForAllAssets()
        {
            Ui.Run(form =>
            {
                Ui.Tab(form, 5);
                // Clicks without typing, so the asset is built from the boxes' starting values,
                // which give the 25,000,000 monthly charge below; no dialog is queued for it.
                Ui.Click(form, "ثبت دارایی ثابت");
                Ui.Answer();
                Ui.Click(form, "ثبت سند استهلاک ماه جاری");
                Assert.Equal(new[] { "ثبت استهلاک" }, Ui.Dialogs);

                LocalDatabase db = Ui.Saved;
                // 18,000,000 for the seeded asset and (960,000,000 - 60,000,000) / 36 for the new one.
                JournalEntryRecord entry = db.JournalEntries.Last();
                Assert.Equal("DEPRECIATION", entry.PostingKind);
                Assert.Equal(new[] { "5400", "1890" }, entry.Lines.Select(l => l.AccountCode));
                // Both assets share one entry: 18,000,000 + 25,000,000 = 43,000,000, debited to
                // 5400 and credited to 1890.
                Assert.Equal(43000000L, entry.Lines[0].Debit);
                Assert.Equal(43000000L, entry.Lines[1].Credit);
                // The seeded asset rises from 18,000,000 to 36,000,000, and the new one holds one
                // month, 900,000,000 / 36 = 25,000,000.
                Assert.Equal(new[] { 36000000L, 25000000L }, db.FixedAssets.Select(a => a.AccumulatedDepreciation));
                // Row 1 is the new asset, and column 5 is its accumulated depreciation.
                Assert.Equal("25,000,000", Ui.Rows(form, "assetsGrid")[1][5]);
            });
        }

        [Fact]
        public void Job12_PersonalTransaction_MovesWalletBalanceInItsCurrency()
        {
            Ui.Run(form =>
            {
                // F3 opens the personal tab, index 6.
                Ui.Key("F3");
                Assert.Equal(6, Ui.Field<TabControl>(form, "mainTabs").SelectedIndex);
                // Kind index 1 saves an INCOME transaction.
                Ui.Field<ComboBox>(form, "pKindBox").SelectedIndex = 1;
                // The transaction takes its currency, RUB, from this wallet.
                Ui.Field<ComboBox>(form, "pWalletBox").SelectedItem = "کارت روبلی (Sberbank)";
                Ui.Type(form, "pAmtBox", "5000");
                Ui.Click(form, "ثبت فوری در کیف‌پول شخصی");

                PersonalTxRecord tx = Ui.Saved.PersonalTransactions.Last();
                Assert.Equal("INCOME", tx.Kind);
                Assert.Equal("RUB", tx.Currency);
                Assert.Equal(5000L, tx.Amount);
                // 145,000 opening + 5,000 income - 12,500 seeded expense.
                Assert.Equal("137,500", Ui.Rows(form, "walletsGrid").Single(r => r[0] == "کارت روبلی (Sberbank)")[5]);
            });
        }

        [Fact]
        public void Job13_AddPersonalWallet_WithOpeningBalance()
        {
            Ui.Run(form =>
            {
                // The add-wallet button is on tab 6.
                Ui.Tab(form, 6);
                // The boxes in order are the name and the opening balance, and the dialog's single
                // picker sets the currency.
                Ui.Answer("افزودن کیف‌پول", dlg =>
                {
                    TextBox[] boxes = Ui.All<TextBox>(dlg).ToArray();
                    boxes[0].Text = "کیف‌پول یورو";
                    boxes[1].Text = "3000";
                    Ui.All<ComboBox>(dlg).Single().SelectedItem = "EUR";
                });
                Ui.Click(form, "افزودن کارت / کیف‌پول جدید");

                PersonalWalletRecord w = Ui.Saved.PersonalWallets.Single(x => x.Name == "کیف‌پول یورو");
                Assert.Equal("EUR", w.Currency);
                Assert.Equal(3000L, w.OpeningBalance);
                // The new wallet is the last grid row and has no movements, so its closing column
                // equals its 3,000 opening balance.
                Assert.Equal(new[] { "کیف‌پول یورو", "EUR", "3,000", "0", "0", "3,000" }, Ui.Rows(form, "walletsGrid").Last());
                // The transaction wallet picker is refilled and now includes the new wallet.
                Assert.Contains("کیف‌پول یورو", Ui.Field<ComboBox>(form, "pWalletBox").Items.Cast<string>());
            });
        }

        [Fact]
        public void Job14_CloudSync_AgainstHealthServer_RecordsLastSyncAt()
        {
            // FreePort only probes a port and then releases it, so the health server below can
            // bind to it.
            string port = Ui.FreePort();
            HttpListener server = HealthServer.Start(port);
            // Serve loops forever; as a background thread it does not keep the test process alive.
            new Thread(() => HealthServer.Serve(server)) { IsBackground = true }.Start();
            // A seeded file holding the server's address is saved first, and Run keeps it because
            // fresh is false, so the sync reads this address; a fresh run would delete the file.
            LocalDatabase db = StorageEngine.CreateSeededDatabase();
            db.CloudServerUrl = "http://127.0.0.1:" + port;
            StorageEngine.Save(db);
            Ui.Run(form =>
            {
                Ui.Answer();
                // F5 starts the cloud sync. A success message here shows that the request reached
                // the health server.
                Ui.Key("F5");
                Assert.Equal(new[] { "همگام‌سازی ابری موفق" }, Ui.Dialogs);
                // LastSyncAt is saved beginning with today's date in yyyy-MM-dd form.
                Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), Ui.Saved.LastSyncAt);
                Assert.StartsWith("● همگام‌سازی ابری موفق", Ui.Field<Label>(form, "syncBadge").Text);
            }, fresh: false);
        }

        [Fact]
        public void Job15_LocalBackup_CopiesDatabaseFileToPickedPath()
        {
            // OwnFile deletes any earlier file at this path, so the comparison below reads only
            // what this run wrote.
            string path = Ui.OwnFile("backup.vazinbak");
            Ui.Run(form =>
            {
                // Queues two answers: the path goes into the save dialog's file-name box, and then
                // the message after the save is dismissed.
                Ui.SaveAs(path);
                Ui.Click(form, "پشتیبان‌گیری محلی");
                Assert.Equal(new[] { "Save As", "پشتیبان‌گیری محلی" }, Ui.Dialogs);
                // The backup is a byte-for-byte copy of the data file.
                Assert.Equal(File.ReadAllBytes(Ui.DbFile), File.ReadAllBytes(path));
            });
        }

        [Fact]
        public void Job16_CsvExport_WritesTrialBalanceAsUtf8WithOneMark()
        {
            string path = Ui.OwnFile("trial.csv");
            Ui.Run(form =>
            {
                // Registering a cheque with the boxes' starting values gives account 1400 a
                // 120,000,000 movement for the export to show.
                Ui.Tab(form, 3);
                Ui.Click(form, "ثبت چک و صدور سند انتظامی/اسناد");
                Ui.SaveAs(path);
                Ui.Click(form, "خروجی اکسل (CSV)");
                Assert.Equal(new[] { "Save As", "خروجی اکسل" }, Ui.Dialogs);
            });
            byte[] bytes = File.ReadAllBytes(path);
            byte[] header = Encoding.UTF8.GetBytes("کد حساب,");
            // The file must start with the UTF-8 mark EF BB BF exactly once, followed directly by
            // the header's first cell; a second mark would push the header back three bytes.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }.Concat(header), bytes.Take(3 + header.Length));
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            // The header plus one line for each of the 23 accounts; reading with UTF8 drops the
            // mark.
            Assert.Equal(24, lines.Length);
            // Amounts are written as plain numbers with no group separators, and the account name
            // is quoted.
            Assert.Contains("1400,\"اسناد دریافتنی (چک‌های نزد صندوق)\",ASSET,IRR,120000000,0,120000000", lines);
        }

        [Fact]
        public void Job17_OfficialPrint_PreviewRendersTrialBalancePage()
        {
            Ui.Run(form =>
            {
                // Answers the preview by printing its document again through a new
                // PreviewPrintController, which keeps each rendered page as an image.
                Ui.Answer(dlg =>
                {
                    PrintDocument doc = ((PrintPreviewDialog)dlg).Document;
                    PreviewPrintController preview = new PreviewPrintController();
                    doc.PrintController = preview;
                    doc.Print();
                    // Single requires the whole trial balance to fit on one page.
                    PreviewPageInfo page = preview.GetPreviewPageInfo().Single();
                    using (Bitmap image = new Bitmap(page.Image))
                    {
                        // The title, then one line for each of the 23 accounts, 24 hundredths of an inch apart.
                        double scale = image.Height / (double)page.PhysicalSize.Height;
                        // PhysicalSize is measured in hundredths of an inch, so scale turns those
                        // units into image pixels. A row counts as inked when any pixel from 80 to
                        // 379 hundredths across is below half brightness.
                        Func<int, bool> inked = y => Enumerable.Range(80, 300).Any(x => image.GetPixel((int)(x * scale), (int)(y * scale)).GetBrightness() < 0.5f);
                        Assert.True(Enumerable.Range(50, 20).Any(inked), "no title");
                        // The last account's line starts at 90 + 22 × 24 = 618 hundredths, and
                        // nothing may be printed from 90 + 23 × 24 = 642 down to 841.
                        Assert.True(Enumerable.Range(90 + 22 * 24, 20).Any(inked), "no line for the last account");
                        Assert.False(Enumerable.Range(90 + 23 * 24, 200).Any(inked), "a line past the last account");
                    }
                    // The answer presses no button, so it has to close the preview itself, or the
                    // Ctrl+P handling would not return.
                    dlg.Close();
                });
                // Ctrl+P opens the print preview, and exactly one dialog is answered.
                Ui.Key("ctrl+p");
                Assert.Single(Ui.Dialogs);
            });
        }
    }
}
