/*
 * The tests fill two MySQL tables, host a new Expense in a shown form, drive it through its child
 * controls found by name, and compare the list view, chart, message boxes and database with what
 * they expect. Each helper statement opens its own connection and closes it, so a test sees only
 * what Expense itself leaves committed or open. Connections() is read before and after an action
 * so that an extra count means the control kept a connection. ClickAdd depends on a UI timer
 * firing inside the modal message loop that a message box runs during the click.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace WindowsFormsApp.Tests
{
    /// <summary>
    /// Drives the real Expense in a Form, as Program shows it, against the `acount` database,
    /// whose two tables each test empties first.
    /// </summary>
    public class ExpenseTests : IDisposable
    {
        /// <summary>
        /// Read once for every test; it throws during type initialisation if the configuration has
        /// no `acount` entry.
        /// </summary>
        private static readonly string Connection = ConfigurationManager.ConnectionStrings["acount"].ConnectionString;
        /// <summary>
        /// Dates are built on the current year so that rows land either in the year the chart
        /// covers or, with Year - 1, outside it.
        /// </summary>
        private static readonly int Year = DateTime.Today.Year;
        private readonly Form form = new Form();
        private Expense expense;

        public ExpenseTests()
        {
            // xUnit builds a new instance for each test, so both tables are emptied before every
            // test.
            Sql("DELETE FROM `tiêu`");
            Sql("DELETE FROM `tài khoản ngân hàng`");
        }

        public void Dispose()
        {
            // Disposing the form also disposes the Expense added to it in Open.
            form.Dispose();
        }

        [Fact]
        public void Start_ShowsCategoriesAccountsAndTheFirstAccountsExpenses()
        {
            AddAccount("A1", 1000);
            AddAccount("A2", 500);
            AddRow(100, new DateTime(Year, 1, 5), "Ăn uống", "A1");
            AddRow(30, new DateTime(Year, 3, 20), "Du lịch", "A1");
            AddRow(40, new DateTime(Year, 3, 10), "Mua sắm", "A1");
            // The amount is expected back as whole units with group separators in the current
            // culture: 1500000.6 shows as 1,500,001 under en-US.
            AddRow(1500000.6m, new DateTime(Year - 1, 12, 31), "Tiền khác", "A1");
            AddRow(70, new DateTime(Year, 2, 1), "Đi chơi", "A2");

            Open();

            ComboBox type = Find<ComboBox>("cbType");
            Assert.Equal(7, type.Items.Count);
            Assert.Equal("Ăn uống", type.Text);
            Assert.Equal(new object[] { "A1", "A2" }, Find<ComboBox>("cbSource").Items.Cast<object>());
            // Only A1's rows are expected, newest date first, each as day/month/year, category,
            // account and amount with the VNĐ suffix.
            Assert.Equal(new[]
            {
                $"20/03/{Year}|Du lịch|A1|30 VNĐ",
                $"10/03/{Year}|Mua sắm|A1|40 VNĐ",
                $"05/01/{Year}|Ăn uống|A1|100 VNĐ",
                $"31/12/{Year - 1}|Tiền khác|A1|{1500001:N0} VNĐ",
            }, ListRows());
            // Expected as month=total for A1 in the current year: January 100, March 30 + 40 = 70;
            // the last-year row and A2's February row are left out.
            Assert.Equal(new[] { "1=100", "3=70" }, ChartPoints());
        }

        [Fact]
        public void ChoosingAnotherAccount_ReloadsListAndChart()
        {
            AddAccount("A1", 1000);
            AddAccount("A2", 500);
            AddRow(100, new DateTime(Year, 1, 5), "Ăn uống", "A1");
            AddRow(70, new DateTime(Year, 2, 1), "Đi chơi", "A2");
            Open();
            // Counted after loading, so the equality below shows that reloading for another
            // account kept no connection open.
            int connections = Connections();

            // Setting SelectedIndex raises the change event at once, so the reload is finished
            // when the next line runs.
            Find<ComboBox>("cbSource").SelectedIndex = 1;

            Assert.Equal(new[] { $"01/02/{Year}|Đi chơi|A2|70 VNĐ" }, ListRows());
            Assert.Equal(new[] { "2=70" }, ChartPoints());
            Assert.Equal(connections, Connections());
        }

        [Fact]
        public void AddingAnExpense_LowersTheBalanceSavesItAndReloadsTheViews()
        {
            AddAccount("A1", 1000);
            Open();
            // Index 2 is the third category, which the saved row below expects to be Du lịch.
            Find<ComboBox>("cbType").SelectedIndex = 2;
            Find<DateTimePicker>("dtp").Value = new DateTime(Year, 2, 14);
            Find<TextBox>("tbMoney").Text = "250";

            Assert.Equal(new[] { "Thành công" }, ClickAdd());

            Assert.Equal(750m, Balance("A1"));
            // MySQL renders the amount with two decimals and the date as year-month-day in this
            // concatenation.
            Assert.Equal(new[] { $"250.00|{Year}-02-14|Du lịch|A1" }, SavedRows());
            Assert.Equal("", Find<TextBox>("tbMoney").Text);
            Assert.Equal(new[] { $"14/02/{Year}|Du lịch|A1|250 VNĐ" }, ListRows());
            Assert.Equal(new[] { "2=250" }, ChartPoints());
        }

        [Theory]
        [InlineData("abc", "A1", "Số tiền nhập vào không hợp lệ!")]
        [InlineData("0", "A1", "Số tiền nhập vào không hợp lệ!")]
        [InlineData("100", "999", "Tài khoản không tồn tại")]
        [InlineData("1001", "A1", "Số dư không đủ")]
        public void Add_RefusesWithItsMessageAndLeavesTheDatabaseUnchanged(string amount, string account, string message)
        {
            AddAccount("A1", 1000);
            Open();
            // In the unknown-account case "999" is not among the items, so it is only typed text.
            Find<ComboBox>("cbSource").Text = account;
            Find<TextBox>("tbMoney").Text = amount;
            // Counted after the inputs are set, so a refused add must release any connection it
            // opened.
            int connections = Connections();

            // The 1001 case is one over the balance of 1000; the test at the end shows 1000 itself
            // is accepted.
            Assert.Equal(new[] { message }, ClickAdd());

            Assert.Equal(1000m, Balance("A1"));
            Assert.Empty(SavedRows());
            Assert.Equal(connections, Connections());
        }

        [Fact]
        public void Add_KeepsTheBalanceWhenTheExpenseCannotBeSaved()
        {
            AddAccount("A1", 1000);
            Open();
            // The test relies on `Loại` refusing a 51-character value, so saving fails with a
            // MySqlException that leaves PerformClick and ClickAdd, and the balance must still be
            // 1000.
            Find<ComboBox>("cbType").Text = new string('x', 51);
            Find<TextBox>("tbMoney").Text = "250";

            Assert.Throws<MySqlException>(() => ClickAdd());

            Assert.Equal(1000m, Balance("A1"));
            Assert.Empty(SavedRows());
        }

        [Fact]
        public void Add_WaitsForAnotherClientsChargeOnTheSameAccount()
        {
            AddAccount("A1", 1000);
            Open();
            Find<TextBox>("tbMoney").Text = "250";
            using (MySqlConnection other = new MySqlConnection(Connection))
            {
                other.Open();
                // The uncommitted update holds A1's row lock on another connection until the
                // delayed commit below.
                MySqlTransaction charge = other.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand("UPDATE `tài khoản ngân hàng` SET `Số dư`=`Số dư`-@p0 WHERE `Số tài khoản`=@p1", other);
                cmd.Parameters.AddWithValue("@p0", 100);
                cmd.Parameters.AddWithValue("@p1", "A1");
                cmd.ExecuteNonQuery();
                // The commit runs on a thread-pool thread after 500 ms while the UI thread is
                // inside the click.
                Task commit = Task.Delay(500).ContinueWith(t => charge.Commit());

                Assert.Equal(new[] { "Thành công" }, ClickAdd());
                // Waiting makes sure the commit has finished, and surfaces its exception, before
                // the connection is disposed.
                commit.Wait();
            }

            // 1000 - 100 - 250 = 650 only if the add waited for the other charge and used the
            // committed balance; reading 1000 first would leave 750.
            Assert.Equal(650m, Balance("A1"));
        }

        [Fact]
        public void Add_AcceptsAnAmountEqualToTheBalance()
        {
            AddAccount("A1", 1000);
            Open();
            Find<TextBox>("tbMoney").Text = "1000";

            Assert.Equal(new[] { "Thành công" }, ClickAdd());

            // 1000 - 1000 = 0.
            Assert.Equal(0m, Balance("A1"));
            Assert.Single(SavedRows());
        }

        private void Open()
        {
            expense = new Expense();
            form.ClientSize = expense.Size;
            form.Controls.Add(expense);
            form.Show();
            // Processes the messages queued by showing the form so the control has finished
            // anything it does on display before the assertions read it.
            Application.DoEvents();
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches nested controls too; Single throws when the name is missing or used twice.
            return (T)expense.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Clicks the add button; a timer closes each message box it shows and returns their texts.
        /// </summary>
        private List<string> ClickAdd()
        {
            List<string> messages = new List<string>();
            // A Windows Forms timer ticks on the UI thread, so it fires inside the message box's
            // modal loop; if no box appears the list stays empty, and disposing the timer stops it
            // once the click returns.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The open forms are copied first because closing a dialog changes
                    // Application.OpenForms while it is being enumerated.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        messages.Add(MessageOf(dialog));
                        dialog.Close();
                    }
                };
                timer.Start();
                Find<Button>("btnAdd").PerformClick();
            }
            return messages;
        }

        /// <summary>
        /// Mono's message box draws its text itself, so it is read from the box's own string fields.
        /// </summary>
        private static string MessageOf(Form dialog)
        {
            // First throws if the dialog has no non-empty string field.
            return dialog.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(string))
                .Select(f => (string)f.GetValue(dialog))
                .First(text => !string.IsNullOrEmpty(text));
        }

        private IEnumerable<string> ListRows()
        {
            // The first sub-item holds the item's own text, so each row is its columns joined by
            // "|".
            return Find<ListView>("lv").Items.Cast<ListViewItem>()
                .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
        }

        private IEnumerable<string> ChartPoints()
        {
            // Expects exactly one series; each point is written as X=Y in the current culture.
            return Find<Chart>("chart").Series.Single().Points.Select(p => $"{p.XValue}={p.YValues[0]}");
        }

        private static void AddAccount(string number, decimal balance)
        {
            Sql("INSERT INTO `tài khoản ngân hàng` (`Số tài khoản`, `Số dư`) VALUES (@p0, @p1)", number, balance);
        }

        private static void AddRow(decimal amount, DateTime day, string type, string account)
        {
            Sql("INSERT INTO `tiêu` (`Số tiền`, `Ngày chi`, `Loại`, `Tài khoản`) VALUES (@p0, @p1, @p2, @p3)", amount, day, type, account);
        }

        private static decimal Balance(string number)
        {
            // Sql converts values with the invariant culture, so the decimal point is always "."
            // here, as in 750.00.
            return decimal.Parse(Sql("SELECT `Số dư` FROM `tài khoản ngân hàng` WHERE `Số tài khoản`=@p0", number).Single(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Counts the server's connections once the pools have closed their idle ones, so only
        /// connections still held open are counted.
        /// </summary>
        private static int Connections()
        {
            MySqlConnection.ClearAllPools();
            // The count includes this query's own connection, so only a comparison between two
            // calls means anything.
            return int.Parse(Sql("SELECT COUNT(*) FROM information_schema.PROCESSLIST").Single());
        }

        private static List<string> SavedRows()
        {
            // CONCAT_WS skips NULL values, so a null column would drop its field rather than leave
            // an empty one.
            return Sql("SELECT CONCAT_WS('|', `Số tiền`, `Ngày chi`, `Loại`, `Tài khoản`) FROM `tiêu`");
        }

        /// <summary>
        /// Runs SQL with its values as parameters @p0, @p1, ... and returns the first column's texts.
        /// </summary>
        private static List<string> Sql(string text, params object[] values)
        {
            List<string> rows = new List<string>();
            using (MySqlConnection con = new MySqlConnection(Connection))
            {
                con.Open();
                MySqlCommand cmd = new MySqlCommand(text, con);
                for (int i = 0; i < values.Length; i++)
                {
                    // AddWithValue takes the parameter's type from the CLR value, so decimals and
                    // DateTimes reach MySQL as such.
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                // Inserts and deletes go through ExecuteReader as well; they return no rows, so
                // the list comes back empty.
                using (MySqlDataReader read = cmd.ExecuteReader())
                {
                    while (read.Read())
                    {
                        rows.Add(Convert.ToString(read.GetValue(0), CultureInfo.InvariantCulture));
                    }
                }
            }
            return rows;
        }
    }
}
