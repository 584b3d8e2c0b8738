/*
 * Checks the refusals and edge cases that the jobs rest on, through the real MainForm. Each bad
 * input must leave the data file byte for byte as it was, comparing the bytes before and after the
 * action, while each valid variant must post the expected lines. A click with no queued answer
 * must not open a modal dialog, since an unanswered dialog keeps the click from returning until
 * Run times out. The depreciation and cloud-sync cases save their own starting file and run with
 * fresh: false so that Run keeps it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelteTia;
using Xunit;

namespace MineRel.Tests
{
    /// <summary>The rules and error paths that the jobs rest on, through the real MainForm.</summary>
    public class RuleTests
    {
        [Fact]
        public void Voucher_UnequalOrZeroDebitAndCredit_IsRefusedWithWarning_AndNothingSaved()
        {
            Ui.Run(form =>
            {
                // The bytes are read after the window has opened, so they include anything saved
                // at start.
                byte[] before = File.ReadAllBytes(Ui.DbFile);
                Ui.Tab(form, 1);
                // 10,000,000 against 9,000,000 is unbalanced.
                Ui.Type(form, "jDeb1", "10000000");
                Ui.Type(form, "jCred2", "9000000");
                // Each refused click opens a warning, so each needs its own answer queued before
                // it.
                Ui.Answer();
                Ui.Click(form, "ثبت قطعی سند دوبل در دفترکل");
                // Zero on both sides balances, but the voucher is refused as well.
                Ui.Type(form, "jDeb1", "0");
                Ui.Type(form, "jCred2", "0");
                Ui.Answer();
                Ui.Click(form, "ثبت قطعی سند دوبل در دفترکل");

                Assert.Equal(new[] { "خطای توازن سند دوبل", "خطای توازن سند دوبل" }, Ui.Dialogs);
                Assert.Equal(before, File.ReadAllBytes(Ui.DbFile));
                // The recent-entries grid still holds only the three seeded entries.
                Assert.Equal(3, Ui.Rows(form, "recentEntriesGrid").Count);
            });
        }

        [Fact]
        public void Invoice_ZeroTotalIsRefused_PurchaseRaisesGoodsStock_ServiceStockStays()
        {
            Ui.Run(form =>
            {
                Ui.Tab(form, 2);
                byte[] before = File.ReadAllBytes(Ui.DbFile);
                // A zero price makes the total zero, which is refused with an error message.
                Ui.Type(form, "invPriceBox", "0");
                Ui.Answer();
                Ui.Click(form, "ثبت قطعی فاکتور + صدور سند خودکار");
                Assert.Equal(new[] { "خطا" }, Ui.Dialogs);
                Assert.Equal(before, File.ReadAllBytes(Ui.DbFile));

                // A purchase fills in the unit cost, raises the stock and posts 1500 / 2100.
                Ui.Field<ComboBox>(form, "invKindBox").SelectedIndex = 1;
                // With kind index 1, PURCHASE, choosing the item fills the price box with its unit
                // cost, 180,000,000, instead of its sale price.
                Ui.Field<ComboBox>(form, "invItemBox").SelectedItem = "فایروال سخت‌افزاری سازمانی";
                Assert.Equal("180000000", Ui.Field<TextBox>(form, "invPriceBox").Text);
                Ui.Type(form, "invQtyBox", "5");
                Ui.Answer();
                Ui.Click(form, "ثبت قطعی فاکتور + صدور سند خودکار");
                LocalDatabase db = Ui.Saved;
                // GDS-02's stock rises by the 5 bought, to 20.
                Assert.Equal(20m, db.InventoryItems.Single(i => i.Code == "GDS-02").Quantity);
                Assert.Equal("PURCHASE", db.Invoices.Last().Kind);
                Assert.Equal(new[] { "1500", "2100" }, db.JournalEntries.Last().Lines.Select(l => l.AccountCode));
                // The credit to 2100 is 5 × 180,000,000 = 900,000,000.
                Assert.Equal(900000000L, db.JournalEntries.Last().Lines[1].Credit);

                // A service sold leaves its stock as it was.
                Ui.Field<ComboBox>(form, "invKindBox").SelectedIndex = 0;
                Ui.Field<ComboBox>(form, "invItemBox").SelectedItem = "اشتراک سالانه سامانه سازمانی سپهر";
                // The price is typed here rather than taken from the item.
                Ui.Type(form, "invPriceBox", "240000000");
                Ui.Type(form, "invQtyBox", "1");
                Ui.Answer();
                Ui.Click(form, "ثبت قطعی فاکتور + صدور سند خودکار");
                db = Ui.Saved;
                // SRV-01's quantity stays at 1 after 1 is sold.
                Assert.Equal(1m, db.InventoryItems.Single(i => i.Code == "SRV-01").Quantity);
                Assert.Equal(240000000L, db.Invoices.Last().TotalAmount);
            });
        }

        [Fact]
        public void Cheque_IssuedPosts2100Against2200_ZeroAmountDoesNothing_ClearedIsNotClearedTwice()
        {
            Ui.Run(form =>
            {
                Ui.Tab(form, 3);
                byte[] before = File.ReadAllBytes(Ui.DbFile);
                // A zero amount is dropped without any message, since no answer is queued, and the
                // file stays the same.
                Ui.Type(form, "chqAmtBox", "0");
                Ui.Click(form, "ثبت چک و صدور سند انتظامی/اسناد");
                Assert.Equal(before, File.ReadAllBytes(Ui.DbFile));

                // Kind index 1 saves an ISSUED cheque.
                Ui.Field<ComboBox>(form, "chqKindBox").SelectedIndex = 1;
                Ui.Type(form, "chqNoBox", "777002");
                Ui.Type(form, "chqAmtBox", "50000000");
                Ui.Click(form, "ثبت چک و صدور سند انتظامی/اسناد");
                LocalDatabase db = Ui.Saved;
                Assert.Equal("ISSUED", db.Cheques.Last().Kind);
                // An issued cheque debits 2100 and credits 2200.
                Assert.Equal(new[] { "2100", "2200" }, db.JournalEntries.Last().Lines.Select(l => l.AccountCode));
                Assert.Equal(50000000L, db.JournalEntries.Last().Lines[0].Debit);

                // Clearing the issued cheque pays it from the bank, once.
                DataGridView grid = Ui.Field<DataGridView>(form, "chequesGrid");
                // Row 1 is the cheque just issued, and row 0 the seeded one.
                grid.CurrentCell = grid.Rows[1].Cells[0];
                Ui.Answer();
                Ui.Click(form, "وصول چک انتخاب‌شده در بانک");
                // Clearing an issued cheque debits 2200 and credits the bank account 1200.
                Assert.Equal(new[] { "2200", "1200" }, Ui.Saved.JournalEntries.Last().Lines.Select(l => l.AccountCode));
                before = File.ReadAllBytes(Ui.DbFile);
                grid.CurrentCell = grid.Rows[1].Cells[0];
                // A second clear on the now-cleared row must open no dialog and save nothing, so
                // Dialogs still holds only the first clear's message.
                Ui.Click(form, "وصول چک انتخاب‌شده در بانک");
                Assert.Equal(new[] { "وصول چک" }, Ui.Dialogs);
                Assert.Equal(before, File.ReadAllBytes(Ui.DbFile));
            });
        }

        [Fact]
        public void Payroll_DeductionsAboveGrossAreRefused_NoDeductionsMeansNo2130Line()
        {
            Ui.Run(form =>
            {
                Ui.Tab(form, 5);
                byte[] before = File.ReadAllBytes(Ui.DbFile);
                Ui.Type(form, "payGrossBox", "100000000");
                // Deductions one more than gross are refused without a modal dialog, as no answer
                // is queued.
                Ui.Type(form, "payDedBox", "100000001");
                Ui.Click(form, "ثبت لیست حقوق و سند دفترکل");
                Assert.Equal(before, File.ReadAllBytes(Ui.DbFile));

                // Zero deductions are accepted, and the whole gross of 100,000,000 becomes the
                // net.
                Ui.Type(form, "payDedBox", "0");
                Ui.Answer();
                Ui.Click(form, "ثبت لیست حقوق و سند دفترکل");
                LocalDatabase db = Ui.Saved;
                Assert.Equal(100000000L, db.Payrolls.Single().NetAmount);
                // With nothing deducted, the entry has no 2130 line.
                Assert.Equal(new[] { "5100", "2120" }, db.JournalEntries.Last().Lines.Select(l => l.AccountCode));
                Assert.Equal(100000000L, db.JournalEntries.Last().Lines[1].Credit);
            });
        }

        [Fact]
        public void FixedAsset_ZeroCostOrLifeIsRefused()
        {
            Ui.Run(form =>
            {
                Ui.Tab(form, 5);
                byte[] before = File.ReadAllBytes(Ui.DbFile);
                // Zero cost, and then zero life, are each refused without a dialog.
                Ui.Type(form, "astCostBox", "0");
                Ui.Click(form, "ثبت دارایی ثابت");
                Ui.Type(form, "astCostBox", "960000000");
                Ui.Type(form, "astLifeBox", "0");
                Ui.Click(form, "ثبت دارایی ثابت");
                Assert.Equal(before, File.ReadAllBytes(Ui.DbFile));
                // Only the seeded asset remains in the grid.
                Assert.Single(Ui.Rows(form, "assetsGrid"));
            });
        }

        [Fact]
        public void Depreciation_NeverPastCostLessSalvage_AndSaysSoWhenNoAssetIsEligible()
        {
            // Replaces the seed's only asset, so this asset alone decides whether anything is
            // eligible.
            LocalDatabase db = StorageEngine.CreateSeededDatabase();
            // 100 over 3 months is 33 a month: at 99 a fourth month would pass the base.
            db.FixedAssets[0] = new FixedAssetRecord { Code = "AST-900", AcquisitionCost = 110, SalvageValue = 10, UsefulLifeMonths = 3, AccumulatedDepreciation = 99 };
            StorageEngine.Save(db);
            Ui.Run(form =>
            {
                Ui.Tab(form, 5);
                byte[] before = File.ReadAllBytes(Ui.DbFile);
                // When no asset is eligible, a message is still shown and answered here, but
                // nothing is saved.
                Ui.Answer();
                Ui.Click(form, "ثبت سند استهلاک ماه جاری");
                Assert.Equal(new[] { "استهلاک" }, Ui.Dialogs);
                Assert.Equal(before, File.ReadAllBytes(Ui.DbFile));
            }, fresh: false);

            // At 66 the third month still fits (99).
            db.FixedAssets[0].AccumulatedDepreciation = 66;
            StorageEngine.Save(db);
            Ui.Run(form =>
            {
                Ui.Tab(form, 5);
                Ui.Answer();
                Ui.Click(form, "ثبت سند استهلاک ماه جاری");
                Assert.Equal(new[] { "ثبت استهلاک" }, Ui.Dialogs);
                Assert.Equal(99L, Ui.Saved.FixedAssets.Single().AccumulatedDepreciation);
                // The entry carries exactly one month, 33.
                Assert.Equal(33L, Ui.Saved.JournalEntries.Last().Lines[0].Debit);
            }, fresh: false);
        }

        [Fact]
        public void CloudSync_UnreachableServer_ShowsOfflineMessage_AndLeavesLastSyncAt()
        {
            LocalDatabase db = StorageEngine.CreateSeededDatabase();
            // Nothing listens on this port, so the connection fails.
            db.CloudServerUrl = "http://127.0.0.1:" + Ui.FreePort();
            StorageEngine.Save(db);
            byte[] before = File.ReadAllBytes(Ui.DbFile);
            Ui.Run(form =>
            {
                Ui.Answer();
                // Clicks the header button rather than pressing F5.
                Ui.Click(form, "همگام‌سازی ابری (F5)");
                Assert.Equal(new[] { "کارکرد آفلاین" }, Ui.Dialogs);
                Assert.Equal("● حالت آفلاین محلی فعال (بدون نیاز به اینترنت)", Ui.Field<Label>(form, "syncBadge").Text);
            }, fresh: false);
            // Checked after the window closes: the failed sync wrote nothing, so LastSyncAt is
            // unchanged.
            Assert.Equal(before, File.ReadAllBytes(Ui.DbFile));
        }
    }
}
