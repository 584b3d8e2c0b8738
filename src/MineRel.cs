/*
 * Defines the local bookkeeping store that is saved as XML, with the static routines that load,
 * save and seed it. LocalDatabase holds organization settings and one list per record kind. The
 * record classes are plain sets of fields, linked to each other only by matching strings and
 * numbers such as account codes, party and wallet names, and journal entry numbers. LoadOrCreate
 * is the entry point: it reads the XML file if it can, and otherwise builds sample data with
 * CreateSeededDatabase and writes it through Save. Save serializes the whole object each time, so
 * callers change the lists in memory and then save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SelteTia
{
    /// <summary>
    /// Root object for XmlSerializer: each public field becomes an XML element. A field missing
    /// from a stored file keeps its initializer value after loading, so a list absent from the file
    /// comes back empty rather than null.
    /// </summary>
    [Serializable]
    public class LocalDatabase
    {
        public string OrganizationName = "سازمان مرکزی سپهر";
        public string BaseCurrency = "IRR";
        public string FiscalYearTitle = "سال مالی ۱۴۰۵";
        public string FiscalCalendar = "JALALI";
        public string CloudServerUrl = "https://accounting.example";
        public string CloudApiKey = "";
        public string MoadianMemoryId = "A1B2C3";
        public string MoadianEconomicCode = "411111111111";
        /// <summary>
        /// Held as display text, not as a date value, so nothing here parses or compares it.
        /// </summary>
        public string LastSyncAt = "هنوز همگام‌سازی نشده (حالت محلی فعال)";

        /// <summary>
        /// Journal lines point at these accounts by Code and also keep their own copy of the Name,
        /// so renaming an account here leaves stored lines unchanged.
        /// </summary>
        public List<AccountRecord> Accounts = new List<AccountRecord>();
        public List<JournalEntryRecord> JournalEntries = new List<JournalEntryRecord>();
        public List<PartyRecord> Parties = new List<PartyRecord>();
        public List<InventoryItemRecord> InventoryItems = new List<InventoryItemRecord>();
        public List<InvoiceRecord> Invoices = new List<InvoiceRecord>();
        public List<ChequeRecord> Cheques = new List<ChequeRecord>();
        public List<PayrollRecord> Payrolls = new List<PayrollRecord>();
        public List<FixedAssetRecord> FixedAssets = new List<FixedAssetRecord>();
        public List<PersonalWalletRecord> PersonalWallets = new List<PersonalWalletRecord>();
        public List<PersonalTxRecord> PersonalTransactions = new List<PersonalTxRecord>();
    }

    /// <summary>
    /// The seed uses the Type tags ASSET, LIABILITY, EQUITY, REVENUE and EXPENSE; nothing here
    /// checks the value, and Currency is free text as well.
    /// </summary>
    [Serializable]
    public class AccountRecord
    {
        public string Code = "";
        public string Name = "";
        public string Type = "ASSET";
        public string Currency = "IRR";
    }

    /// <summary>
    /// One side of a journal entry. Each seeded line fills either Debit or Credit and leaves the
    /// other at zero. Amounts are whole numbers held in long.
    /// </summary>
    [Serializable]
    public class JournalLineRecord
    {
        public string AccountCode = "";
        public string AccountName = "";
        public long Debit = 0;
        public long Credit = 0;
        public string Description = "";
        public string Currency = "IRR";
    }

    /// <summary>
    /// Other records point at an entry through EntryNo, as the LinkedJournalNo fields of
    /// InvoiceRecord and PayrollRecord do. In the seed the debit and credit totals of each entry
    /// match. For example, the opening entry debits 2500000000 + 350000000 + 950000000 + 1200000000
    /// = 5000000000, against a single credit of 5000000000.
    /// </summary>
    [Serializable]
    public class JournalEntryRecord
    {
        public int EntryNo = 1;
        public string EffectiveDate = "";
        public string PostingKind = "MANUAL";
        public string Summary = "";
        public List<JournalLineRecord> Lines = new List<JournalLineRecord>();
    }

    /// <summary>
    /// Balance is signed. The seed gives one customer a positive value and one supplier a negative
    /// value, while the other two parties hold zero.
    /// </summary>
    [Serializable]
    public class PartyRecord
    {
        public string Code = "";
        public string Name = "";
        public string Kind = "CUSTOMER";
        public string Phone = "";
        public long Balance = 0;
    }

    /// <summary>
    /// Quantity is decimal so it can hold fractional amounts, while costs and prices are long. The
    /// seeded service items use quantity 1 and zero unit cost.
    /// </summary>
    [Serializable]
    public class InventoryItemRecord
    {
        public string Code = "";
        public string Name = "";
        public string Kind = "GOODS";
        public string Warehouse = "انبار مرکزی";
        public decimal Quantity = 0;
        public long UnitCost = 0;
        public long SalePrice = 0;
    }

    /// <summary>
    /// PartyName and ItemName store display names rather than codes, so an invoice links to
    /// PartyRecord and InventoryItemRecord only by matching text.
    /// </summary>
    [Serializable]
    public class InvoiceRecord
    {
        public int InvoiceNo = 1;
        public string Kind = "SALES";
        public string Date = "";
        public string DueDate = "";
        public string PartyName = "";
        public string ItemName = "";
        public decimal Quantity = 1;
        public long UnitPrice = 0;
        /// <summary>
        /// Stored rather than computed. In the seed it equals Quantity times UnitPrice: 1 ×
        /// 240000000 = 240000000.
        /// </summary>
        public long TotalAmount = 0;
        public string Status = "POSTED";
        /// <summary>
        /// Defaults to 0, a number no seeded entry uses. The seeded invoice sets 2, the EntryNo of
        /// its sales entry.
        /// </summary>
        public int LinkedJournalNo = 0;
        /// <summary>
        /// The seeded value begins with the same six characters as LocalDatabase.MoadianMemoryId.
        /// </summary>
        public string MoadianTaxNumber = "";
    }

    [Serializable]
    public class ChequeRecord
    {
        public string ChequeNo = "";
        public string Kind = "RECEIVED";
        public string PartyName = "";
        public string BankName = "";
        public string DueDate = "";
        /// <summary>
        /// The seeded cheque's 185000000 is the same figure as the first customer's Balance; the
        /// two fields are not tied together by code.
        /// </summary>
        public long Amount = 0;
        public string Status = "IN_PROGRESS";
    }

    [Serializable]
    public class PayrollRecord
    {
        public string PeriodLabel = "";
        public string EmployeeName = "";
        public string NationalId = "";
        public string EffectiveDate = "";
        public long GrossAmount = 0;
        public long DeductionAmount = 0;
        /// <summary>
        /// Stored on its own and not derived here from GrossAmount and DeductionAmount, so anything
        /// that sets one must keep the others consistent.
        /// </summary>
        public long NetAmount = 0;
        public int LinkedJournalNo = 0;
    }

    [Serializable]
    public class FixedAssetRecord
    {
        public string Code = "";
        public string Name = "";
        public string AcquiredOn = "";
        public int UsefulLifeMonths = 60;
        public long AcquisitionCost = 0;
        public long SalvageValue = 0;
        /// <summary>
        /// The seeded 18000000 is one month of straight-line depreciation: (1200000000 − 120000000)
        /// / 60 months = 18000000.
        /// </summary>
        public long AccumulatedDepreciation = 0;
    }

    /// <summary>
    /// Transactions find their wallet by matching PersonalTxRecord.WalletName against Name, so
    /// renaming a wallet separates it from its existing transactions.
    /// </summary>
    [Serializable]
    public class PersonalWalletRecord
    {
        public string Name = "";
        public string Currency = "TOMAN";
        public long OpeningBalance = 0;
    }

    /// <summary>
    /// Seeded amounts are all positive, and Kind marks income or expense.
    /// </summary>
    [Serializable]
    public class PersonalTxRecord
    {
        public string Date = "";
        public string Kind = "EXPENSE";
        public string WalletName = "";
        public string Category = "";
        public long Amount = 0;
        public string Currency = "TOMAN";
        public string Note = "";
    }

    public static class StorageEngine
    {
        /// <summary>
        /// Both paths are set once, when the class is first used. The store lives in a MineRel
        /// folder under the user's local application data folder.
        /// </summary>
        public static readonly string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MineRel");
        public static readonly string DbFilePath = Path.Combine(DataDir, "calsaza_local_db.xml");

        /// <summary>
        /// Returns the stored database when the file reads without error. When the file is missing,
        /// or any step throws, it seeds a new database, saves it and returns it. Either way, a
        /// first run and an unreadable file both leave a fresh sample file on disk.
        /// </summary>
        public static LocalDatabase LoadOrCreate()
        {
            // Any exception from creating the folder, opening the file or deserializing it drops
            // through to the seeding below, so an unreadable file is replaced by the sample data
            // after it is renamed aside.
            try
            {
                // Created first so that the later Save also works on a first run. The call does
                // nothing if the folder already exists.
                Directory.CreateDirectory(DataDir);
                if (File.Exists(DbFilePath))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(LocalDatabase));
                    // Opened read-only, and the using block closes the stream before the result is
                    // returned.
                    using (FileStream fs = new FileStream(DbFilePath, FileMode.Open, FileAccess.Read))
                    {
                        return (LocalDatabase)ser.Deserialize(fs);
                    }
                }
            }
            catch
            {
                // The unreadable file keeps its records under a new name instead of being overwritten.
                if (File.Exists(DbFilePath))
                {
                    // The suffix comes from local time in the pattern yyyyMMdd-HHmmss. Once the
                    // file is moved away, Save below writes a new file under the original name
                    // without deleting anything.
                    File.Move(DbFilePath, DbFilePath + "." + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".bad");
                }
            }

            // Reached on a first run, after a failed load, or when the file is absent. The seeded
            // object is written at once so that the next start finds a readable file.
            LocalDatabase db = CreateSeededDatabase();
            Save(db);
            return db;
        }

        /// <summary>
        /// Writes the whole database to a temporary file first, and only then replaces the real
        /// file, so a failure during serialization leaves the previous file as it was. Exceptions
        /// are not caught here and reach the caller.
        /// </summary>
        public static void Save(LocalDatabase db)
        {
            Directory.CreateDirectory(DataDir);
            XmlSerializer ser = new XmlSerializer(typeof(LocalDatabase));
            // FileMode.Create truncates any temp file left over from an earlier run.
            string tempPath = DbFilePath + ".tmp";
            using (FileStream fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(fs, db);
            }
            // File.Move with two paths throws if the target exists, so the old file is deleted
            // before the temp file takes its name.
            if (File.Exists(DbFilePath))
            {
                File.Delete(DbFilePath);
            }
            File.Move(tempPath, DbFilePath);
        }

        /// <summary>
        /// Builds a sample data set in memory without touching disk. The records refer to each
        /// other through copied codes, names and numbers, so changing one seed value, such as an
        /// account name, party name or entry number, means changing every copy of it.
        /// </summary>
        public static LocalDatabase CreateSeededDatabase()
        {
            // Starts from the field initializers, so the organization settings keep their defaults
            // and only the lists are filled below.
            LocalDatabase db = new LocalDatabase();
            // A custom format string uses the current culture's calendar. On a machine whose
            // culture uses a non-Gregorian calendar, the year written here differs, and the same
            // applies to the cheque due date computed further down.
            string today = DateTime.Now.ToString("yyyy-MM-dd");

            // 1. Comprehensive IFRS Accounts
            db.Accounts.AddRange(new AccountRecord[]
            {
                // Assets (دارایی‌ها)
                new AccountRecord() { Code = "1100", Name = "صندوق و تنخواه ریالی", Type = "ASSET", Currency = "IRR" },
                new AccountRecord() { Code = "1200", Name = "بانک ملت - حساب جاری مرکزی", Type = "ASSET", Currency = "IRR" },
                new AccountRecord() { Code = "1210", Name = "حساب بانکی روبلی (Sberbank RUB)", Type = "ASSET", Currency = "RUB" },
                new AccountRecord() { Code = "1220", Name = "کیف‌پول ارزی دلار / تتر (USD/USDT)", Type = "ASSET", Currency = "USD" },
                new AccountRecord() { Code = "1300", Name = "حساب‌های دریافتنی تجاری (مشتریان)", Type = "ASSET", Currency = "IRR" },
                new AccountRecord() { Code = "1400", Name = "اسناد دریافتنی (چک‌های نزد صندوق)", Type = "ASSET", Currency = "IRR" },
                new AccountRecord() { Code = "1500", Name = "موجودی مواد و کالا (انبار مرکزی)", Type = "ASSET", Currency = "IRR" },
                new AccountRecord() { Code = "1800", Name = "دارایی‌های ثابت مشهود (اموال و تجهیزات)", Type = "ASSET", Currency = "IRR" },
                new AccountRecord() { Code = "1890", Name = "استهلاک انباشته دارایی‌های ثابت", Type = "ASSET", Currency = "IRR" },
                
                // Liabilities (بدهی‌ها)
                new AccountRecord() { Code = "2100", Name = "حساب‌های پرداختنی تجاری (تأمین‌کنندگان)", Type = "LIABILITY", Currency = "IRR" },
                new AccountRecord() { Code = "2120", Name = "حقوق و دستمزد پرداختنی", Type = "LIABILITY", Currency = "IRR" },
                new AccountRecord() { Code = "2130", Name = "سازمان تأمین اجتماعی و مالیات حقوق", Type = "LIABILITY", Currency = "IRR" },
                new AccountRecord() { Code = "2200", Name = "اسناد پرداختنی (چک‌های صادره)", Type = "LIABILITY", Currency = "IRR" },
                new AccountRecord() { Code = "2400", Name = "پیش‌دریافت و درآمد انتقالی اشتراک‌ها", Type = "LIABILITY", Currency = "IRR" },
                
                // Equity & Revenue & Expenses
                new AccountRecord() { Code = "3100", Name = "سرمایه اولیه و اندوخته قانونی", Type = "EQUITY", Currency = "IRR" },
                new AccountRecord() { Code = "4100", Name = "درآمد فروش خدمات و اشتراک محصولات", Type = "REVENUE", Currency = "IRR" },
                new AccountRecord() { Code = "4200", Name = "درآمد فروش کالا", Type = "REVENUE", Currency = "IRR" },
                new AccountRecord() { Code = "4300", Name = "سود تسعیر ارز", Type = "REVENUE", Currency = "IRR" },
                new AccountRecord() { Code = "5100", Name = "هزینه حقوق، دستمزد و مزایا", Type = "EXPENSE", Currency = "IRR" },
                new AccountRecord() { Code = "5200", Name = "هزینه سرور، دیتاسنتر و زیرساخت ابری", Type = "EXPENSE", Currency = "IRR" },
                new AccountRecord() { Code = "5210", Name = "هزینه سرویس‌های هوش مصنوعی و نرم‌افزار", Type = "EXPENSE", Currency = "IRR" },
                new AccountRecord() { Code = "5300", Name = "بهای تمام‌شده کالای فروش‌رفته", Type = "EXPENSE", Currency = "IRR" },
                new AccountRecord() { Code = "5400", Name = "هزینه استهلاک دارایی‌های ثابت", Type = "EXPENSE", Currency = "IRR" }
            });

            // 2. Initial Parties
            db.Parties.AddRange(new PartyRecord[]
            {
                new PartyRecord() { Code = "CUS-101", Name = "شرکت فناوری پیشرو آریا", Kind = "CUSTOMER", Phone = "021-88990011", Balance = 185000000 },
                new PartyRecord() { Code = "CUS-102", Name = "مجموعه بازرگانی پارس آنلاین", Kind = "CUSTOMER", Phone = "021-44556677", Balance = 0 },
                new PartyRecord() { Code = "SUP-201", Name = "دیتاسنتر و زیرساخت ابری (Vultr / Hetzner)", Kind = "SUPPLIER", Phone = "+49-9831", Balance = -45000000 },
                new PartyRecord() { Code = "SUP-202", Name = "تأمین تجهیزات شبکه تهران", Kind = "SUPPLIER", Phone = "021-66778899", Balance = 0 }
            });

            // 3. Inventory Items
            db.InventoryItems.AddRange(new InventoryItemRecord[]
            {
                new InventoryItemRecord() { Code = "SRV-01", Name = "اشتراک سالانه سامانه سازمانی سپهر", Kind = "SERVICE", Warehouse = "خدمات ابری", Quantity = 1, UnitCost = 0, SalePrice = 240000000 },
                new InventoryItemRecord() { Code = "SRV-02", Name = "پشتیبانی فنی و نگهداری سرور (ماهانه)", Kind = "SERVICE", Warehouse = "خدمات ابری", Quantity = 1, UnitCost = 0, SalePrice = 65000000 },
                new InventoryItemRecord() { Code = "GDS-01", Name = "سرور اختصاصی رک‌مونت G10", Kind = "GOODS", Warehouse = "انبار مرکزی", Quantity = 8, UnitCost = 850000000, SalePrice = 1050000000 },
                new InventoryItemRecord() { Code = "GDS-02", Name = "فایروال سخت‌افزاری سازمانی", Kind = "GOODS", Warehouse = "انبار مرکزی", Quantity = 15, UnitCost = 180000000, SalePrice = 235000000 }
            });

            // 4. General Journal Entries (Double-Entry)
            // Opening Balance
            db.JournalEntries.Add(new JournalEntryRecord()
            {
                EntryNo = 1,
                EffectiveDate = today,
                PostingKind = "OPENING_BALANCE",
                Summary = "سند افتتاحیه دفتر مرکزی و موجودی اولیه بانک و سرمایه",
                Lines = new List<JournalLineRecord>()
                {
                    new JournalLineRecord() { AccountCode = "1200", AccountName = "بانک ملت - حساب جاری مرکزی", Debit = 2500000000, Credit = 0, Description = "موجودی اولیه بانک" },
                    new JournalLineRecord() { AccountCode = "1100", AccountName = "صندوق و تنخواه ریالی", Debit = 350000000, Credit = 0, Description = "موجودی اولیه تنخواه" },
                    new JournalLineRecord() { AccountCode = "1500", AccountName = "موجودی مواد و کالا (انبار مرکزی)", Debit = 950000000, Credit = 0, Description = "موجودی اولیه انبار" },
                    new JournalLineRecord() { AccountCode = "1800", AccountName = "دارایی‌های ثابت مشهود (اموال و تجهیزات)", Debit = 1200000000, Credit = 0, Description = "تجهیزات و سرورهای سازمان" },
                    new JournalLineRecord() { AccountCode = "3100", AccountName = "سرمایه اولیه و اندوخته قانونی", Debit = 0, Credit = 5000000000, Description = "سرمایه ثبت‌شده اولیه" }
                }
            });

            // Sales Invoice Journal
            db.JournalEntries.Add(new JournalEntryRecord()
            {
                EntryNo = 2,
                EffectiveDate = today,
                PostingKind = "SALES_INVOICE",
                Summary = "فاکتور فروش شماره ۱ به شرکت فناوری پیشرو آریا",
                Lines = new List<JournalLineRecord>()
                {
                    new JournalLineRecord() { AccountCode = "1200", AccountName = "بانک ملت - حساب جاری مرکزی", Debit = 240000000, Credit = 0, Description = "وصول وجه فاکتور فروش #1" },
                    new JournalLineRecord() { AccountCode = "4100", AccountName = "درآمد فروش خدمات و اشتراک محصولات", Debit = 0, Credit = 240000000, Description = "فروش اشتراک سالانه سامانه سازمانی سپهر" }
                }
            });

            // Expense Journal
            db.JournalEntries.Add(new JournalEntryRecord()
            {
                EntryNo = 3,
                EffectiveDate = today,
                PostingKind = "EXPENSE",
                Summary = "پرداخت هزینه سرورهای ابری و سرویس‌های هوش مصنوعی",
                Lines = new List<JournalLineRecord>()
                {
                    new JournalLineRecord() { AccountCode = "5200", AccountName = "هزینه سرور، دیتاسنتر و زیرساخت ابری", Debit = 68000000, Credit = 0, Description = "تمدید سرورهای ابری" },
                    new JournalLineRecord() { AccountCode = "5210", AccountName = "هزینه سرویس‌های هوش مصنوعی و نرم‌افزار", Debit = 32000000, Credit = 0, Description = "پرداخت API هوش مصنوعی" },
                    new JournalLineRecord() { AccountCode = "1200", AccountName = "بانک ملت - حساب جاری مرکزی", Debit = 0, Credit = 100000000, Description = "پرداخت از بانک ملت" }
                }
            });

            // 5. Sample Invoices
            db.Invoices.Add(new InvoiceRecord()
            {
                InvoiceNo = 1,
                Kind = "SALES",
                Date = today,
                DueDate = today,
                PartyName = "شرکت فناوری پیشرو آریا",
                ItemName = "اشتراک سالانه سامانه سازمانی سپهر",
                Quantity = 1,
                UnitPrice = 240000000,
                TotalAmount = 240000000,
                Status = "POSTED",
                LinkedJournalNo = 2,
                MoadianTaxNumber = "A1B2C304E9900000000001"
            });

            // 6. Sample Cheques
            db.Cheques.AddRange(new ChequeRecord[]
            {
                new ChequeRecord() { ChequeNo = "981004521", Kind = "RECEIVED", PartyName = "شرکت فناوری پیشرو آریا", BankName = "بانک سامان", DueDate = DateTime.Now.AddDays(15).ToString("yyyy-MM-dd"), Amount = 185000000, Status = "IN_PROGRESS" }
            });

            // 7. Fixed Assets with Depreciation
            db.FixedAssets.Add(new FixedAssetRecord()
            {
                Code = "AST-101",
                Name = "کلاستر سرور پردازشی رک مرکزی",
                AcquiredOn = today,
                AcquisitionCost = 1200000000,
                SalvageValue = 120000000,
                UsefulLifeMonths = 60,
                AccumulatedDepreciation = 18000000
            });

            // 8. Personal Wallets & Transactions
            db.PersonalWallets.AddRange(new PersonalWalletRecord[]
            {
                new PersonalWalletRecord() { Name = "کارت بانک ملت (شخصی)", Currency = "TOMAN", OpeningBalance = 85000000 },
                new PersonalWalletRecord() { Name = "کارت روبلی (Sberbank)", Currency = "RUB", OpeningBalance = 145000 },
                new PersonalWalletRecord() { Name = "کیف‌پول تتر / دلار", Currency = "USDT", OpeningBalance = 2400 }
            });

            // Each seeded transaction names an existing wallet and repeats that wallet's currency.
            // A transaction keeps its own Currency field and does not read it from the wallet.
            db.PersonalTransactions.AddRange(new PersonalTxRecord[]
            {
                new PersonalTxRecord() { Date = today, Kind = "INCOME", WalletName = "کارت بانک ملت (شخصی)", Category = "درآمد پروژه‌ها و سایت", Amount = 42000000, Currency = "TOMAN", Note = "تسویه درگاه پرداخت" },
                new PersonalTxRecord() { Date = today, Kind = "EXPENSE", WalletName = "کارت بانک ملت (شخصی)", Category = "سرور و زیرساخت", Amount = 9500000, Currency = "TOMAN", Note = "تمدید سرورها" },
                new PersonalTxRecord() { Date = today, Kind = "EXPENSE", WalletName = "کارت روبلی (Sberbank)", Category = "زندگی و خوراک", Amount = 12500, Currency = "RUB", Note = "خرید روزانه" }
            });

            // Returned without being saved. LoadOrCreate writes it with Save straight after.
            return db;
        }
    }
}
