/*
 * Records expenses against bank accounts stored in MySQL and shows them for one account at a time.
 * On load it fills the category and account lists. Choosing an account refreshes that account's
 * expense list, newest first, and a chart of this year's monthly totals. Adding an expense checks
 * the amount, deducts it from the account's balance and inserts the expense row in one
 * transaction, then refreshes both views. Each handler opens its own connection and passes it,
 * already open, to the two loaders.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace WindowsFormsApp
{
    public class Expense : UserControl
    {
        private Panel panel2;
        private Panel panel1;
        private Label label5;
        private DateTimePicker dtp;
        private ComboBox cbSource;
        private Label label4;
        private Label label3;
        private TextBox tbMoney;
        private Label label2;
        private Label label1;
        private ComboBox cbType;
        private Chart chart;
        private Button btnAdd;
        private ListView lv;
        private ColumnHeader Ngày;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private IContainer components = null;

        public Expense()
        {
            InitializeComponent();
           
        }

        private void cbSource_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Takes the amount, date, category and account from the form. The amount is checked before
        /// any transaction starts, so a bad entry changes nothing in the database.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            using MySqlConnection con = new MySqlConnection(ConfigurationManager.ConnectionStrings["acount"].ConnectionString);
            con.Open();
          

            decimal Amount;
          

            DateTime Day = dtp.Value;
            
            string Type = cbType.Text;

         


            string account_number = cbSource.Text;

            // Rejects text that doesn't parse and any amount of zero or less. For example, "50000"
            // passes, while "0", "-5" and "abc" show the error and return.
            if (!decimal.TryParse(tbMoney.Text, out Amount) || Amount <= 0)
            {
                MessageBox.Show("Số tiền nhập vào không hợp lệ!");
                return;
            }



            decimal currentBalance;
            // The account row stays locked from this read until the commit, and neither write is
            // kept unless both succeed.
            MySqlTransaction tran = con.BeginTransaction();
            MySqlCommand cmdBalance = new MySqlCommand("Select `Số tài khoản`,`Số dư` from `tài khoản ngân hàng` where `Số tài khoản`=@stk for update", con);
            cmdBalance.Parameters.AddWithValue("@stk", account_number);

            using (MySqlDataReader reader = cmdBalance.ExecuteReader())
            {
                if (reader.Read())
                {
                    // Column 1 of the query is the balance. With a balance of 100000 and an amount
                    // of 30000, the new balance is 70000; an amount of 150000 stops here with the
                    // insufficient-funds message.
                    currentBalance = reader.GetDecimal(1);
                    if (currentBalance < Amount) {
                        MessageBox.Show("Số dư không đủ");
                        return;
                            }
                    currentBalance -= Amount;
                }
                else
                {
                    MessageBox.Show("Tài khoản không tồn tại");
                    return;
                }
            }
            // Writes the balance computed in C# rather than subtracting in SQL, which relies on
            // the row lock taken by the earlier read.
            MySqlCommand cmdUpdate = new MySqlCommand("Update `tài khoản ngân hàng` set `Số dư`=@new_money  Where `Số tài khoản`=@stk", con);
            cmdUpdate.Parameters.AddWithValue("@new_money", currentBalance);
            cmdUpdate.Parameters.AddWithValue("@stk", account_number);
            cmdUpdate.ExecuteNonQuery();


            MySqlCommand cmd = new MySqlCommand("INSERT INTO `tiêu` (`Số tiền`, `Ngày chi`, `Loại`, `Tài khoản`) VALUES (@SoTien, @NgayThem, @Loai, @TaiKhoan)", con);
            cmd.Parameters.AddWithValue("@SoTien", Amount);
            // The stored date is the picker's full value, including the time of day.
            cmd.Parameters.AddWithValue("@NgayThem", Day);
            cmd.Parameters.AddWithValue("@Loai", Type);
            cmd.Parameters.AddWithValue("@TaiKhoan", account_number);
            cmd.ExecuteNonQuery();
            tran.Commit();

            tbMoney.Clear();

            MessageBox.Show("Thành công");
            // Reuses the still-open connection, so the refreshed list and chart include the new
            // row.
            ListViewLoad(con,account_number);
            ChartLoad(con,account_number);
       

        }
        /// <summary>
        /// Refills the list with every expense of the given account, newest date first.
        /// </summary>
        void ListViewLoad(MySqlConnection con,string stk)
        {
            lv.Items.Clear();
            MySqlCommand cmd = new MySqlCommand("Select * from `tiêu` where `Tài khoản`=@stk order by `Ngày chi` desc", con);
            cmd.Parameters.AddWithValue("@stk", stk);
                
            using (MySqlDataReader read = cmd.ExecuteReader())
            {
                while (read.Read())
                {
                    // Columns are read by position from SELECT *, so this relies on the expense
                    // table's column order being amount, date, category, account.
                    decimal SoTien = read.GetDecimal(0);
                    DateTime Ngay = read.GetDateTime(1);

                   string Loai = read.GetString(2);
                    string TaiKhoan = read.GetString(3);

                   
                    // The date becomes the row's first cell, followed by category, account and
                    // amount, matching the header order set in InitializeComponent.
                    ListViewItem item = new ListViewItem(Ngay.ToString("dd/MM/yyyy"));
                item.SubItems.Add(Loai);
                item.SubItems.Add(TaiKhoan);
                // N0 rounds to whole units with the current culture's group separator, so 1500000
                // shows as 1,500,000 VNĐ under an English culture.
                item.SubItems.Add(SoTien.ToString("N0") + " VNĐ");
                lv.Items.Add(item);
                }
            }
        }
       /// <summary>
       /// Rebuilds the chart with one point per month of the current year that has expenses for the
       /// account. Months without expenses get no point, so spending only in March and May gives
       /// points at X=3 and X=5.
       /// </summary>
       void ChartLoad(MySqlConnection con,string stk)
        {
            // Clearing also removes the series defined in InitializeComponent, so only the series
            // added below is drawn.
            chart.Series.Clear();
            MySqlCommand cmd = new MySqlCommand("Select Sum(`Số tiền`),Month(`Ngày chi`) from `tiêu` where Year(`Ngày chi`)= Year(curdate()) and `Tài khoản`=@stk " +
                " group by month(`Ngày chi`) order by month(`Ngày chi`)", con);
            cmd.Parameters.AddWithValue("@stk", stk);
            decimal sum;
            Series sr = chart.Series.Add("Số tiền chi tiêu trong mỗi tháng");
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    sum = reader.GetDecimal(0);
                    int thang = reader.GetInt32(1);
                    sr.Points.AddXY(thang, sum);
                }

            }
        }

        private void panel2_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// The category list is fixed, and the account list is read from the bank account table.
        /// </summary>
        private void Expense_Load(object sender, EventArgs e)
        {
            string[] thu = { "Ăn uống", "Đi chơi", "Du lịch", "Mua sắm", "Tiền vặt", "Tiền riêng tư", "Tiền khác" };
            cbType.Items.AddRange(thu);
            cbType.SelectedIndex = 0;


            using MySqlConnection con = new MySqlConnection(ConfigurationManager.ConnectionStrings["acount"].ConnectionString);          
                con.Open();
                MySqlCommand cmd = new MySqlCommand("SELECT * FROM `tài khoản ngân hàng`", con);
                MySqlDataReader read = cmd.ExecuteReader();
                while (read.Read())
                {
                    string account_number = read.GetString(read.GetOrdinal("Số tài khoản"));
                
                    cbSource.Items.Add(account_number);
                   
                }
                read.Close();
            


                // Selecting the first account raises SelectedIndexChanged, which loads the list
                // and chart; with no accounts, both stay empty.
                if (cbSource.Items.Count > 0)
                {
                    cbSource.SelectedIndex = 0;
                }
        }


        
        /// <summary>
        /// Opens a fresh connection on every selection change, and the using declaration closes it
        /// when the handler returns.
        /// </summary>
        private void cbSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            string search_account = cbSource.Text;
            using MySqlConnection con = new MySqlConnection(ConfigurationManager.ConnectionStrings["acount"].ConnectionString);
            con.Open();
            ListViewLoad(con, search_account);
            ChartLoad(con, search_account);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the expense list and chart in the top panel and the entry fields and Add button
        /// in the bottom panel, and wires the Load, Click and SelectedIndexChanged handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ColumnHeader columnHeader2;
            ListViewGroup listViewGroup1 = new ListViewGroup("ListViewGroup", HorizontalAlignment.Left);
            ListViewGroup listViewGroup2 = new ListViewGroup("ListViewGroup", HorizontalAlignment.Left);
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series series1 = new Series();
            this.panel2 = new Panel();
            this.lv = new ListView();
            this.Ngày = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.chart = new Chart();
            this.panel1 = new Panel();
            this.btnAdd = new Button();
            this.label5 = new Label();
            this.dtp = new DateTimePicker();
            this.cbSource = new ComboBox();
            this.label4 = new Label();
            this.label3 = new Label();
            this.tbMoney = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.cbType = new ComboBox();
            columnHeader2 = new ColumnHeader();
            this.panel2.SuspendLayout();
            ((ISupportInitialize)(this.chart)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // columnHeader2
            // 
            columnHeader2.Text = "Loại";
            columnHeader2.Width = 74;
            // 
            // panel2
            // 
            this.panel2.BackColor = SystemColors.WindowFrame;
            this.panel2.Controls.Add(this.lv);
            this.panel2.Controls.Add(this.chart);
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(911, 398);
            this.panel2.TabIndex = 7;
            this.panel2.Paint += new PaintEventHandler(this.panel2_Paint);
            // 
            // lv
            // 
            this.lv.Columns.AddRange(new ColumnHeader[] {
            this.Ngày,
            columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            listViewGroup1.Header = "ListViewGroup";
            listViewGroup1.Name = "chio tieu";
            listViewGroup2.Header = "ListViewGroup";
            listViewGroup2.Name = "asdfasd";
            this.lv.Groups.AddRange(new ListViewGroup[] {
            listViewGroup1,
            listViewGroup2});
            this.lv.HideSelection = false;
            this.lv.Location = new Point(0, 0);
            this.lv.Name = "lv";
            this.lv.Size = new Size(396, 403);
            this.lv.TabIndex = 9;
            this.lv.UseCompatibleStateImageBehavior = false;
            this.lv.View = View.Details;
            // 
            // Ngày
            // 
            this.Ngày.Text = "Ngày";
            this.Ngày.Width = 112;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Tài Khoản";
            this.columnHeader3.Width = 87;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Số tiền tiêu";
            this.columnHeader4.Width = 117;
            // 
            // chart
            // 
            chartArea1.Name = "ChartArea1";
            this.chart.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            this.chart.Legends.Add(legend1);
            this.chart.Location = new Point(428, -2);
            this.chart.Name = "chart";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chart.Series.Add(series1);
            this.chart.Size = new Size(483, 400);
            this.chart.TabIndex = 8;
            this.chart.Text = "chart";
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.WindowFrame;
            this.panel1.Controls.Add(this.btnAdd);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.dtp);
            this.panel1.Controls.Add(this.cbSource);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.tbMoney);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.cbType);
            this.panel1.Location = new Point(0, 398);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(911, 283);
            this.panel1.TabIndex = 8;
            // 
            // btnAdd
            // 
            this.btnAdd.BackColor = SystemColors.Info;
            this.btnAdd.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnAdd.Location = new Point(405, 222);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(94, 32);
            this.btnAdd.TabIndex = 12;
            this.btnAdd.Text = "Thêm";
            this.btnAdd.UseVisualStyleBackColor = false;
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new Point(551, 143);
            this.label5.Name = "label5";
            this.label5.Size = new Size(99, 20);
            this.label5.TabIndex = 10;
            this.label5.Text = "Ngày chi tiêu";
            // 
            // dtp
            // 
            this.dtp.Location = new Point(667, 141);
            this.dtp.Name = "dtp";
            this.dtp.Size = new Size(200, 20);
            this.dtp.TabIndex = 9;
            // 
            // cbSource
            // 
            this.cbSource.FormattingEnabled = true;
            this.cbSource.Location = new Point(667, 63);
            this.cbSource.Name = "cbSource";
            this.cbSource.Size = new Size(200, 21);
            this.cbSource.TabIndex = 8;
            this.cbSource.SelectedIndexChanged += new EventHandler(this.cbSource_SelectedIndexChanged);
            this.cbSource.Click += new EventHandler(this.cbSource_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new Point(572, 65);
            this.label4.Name = "label4";
            this.label4.Size = new Size(56, 20);
            this.label4.TabIndex = 7;
            this.label4.Text = "Nguồn";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(369, 3);
            this.label3.Name = "label3";
            this.label3.Size = new Size(130, 20);
            this.label3.TabIndex = 6;
            this.label3.Text = "Tùy chỉnh chi tiêu";
            // 
            // tbMoney
            // 
            this.tbMoney.Location = new Point(165, 141);
            this.tbMoney.Name = "tbMoney";
            this.tbMoney.Size = new Size(184, 20);
            this.tbMoney.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(85, 142);
            this.label2.Name = "label2";
            this.label2.Size = new Size(59, 20);
            this.label2.TabIndex = 4;
            this.label2.Text = "Số tiền";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(97, 65);
            this.label1.Name = "label1";
            this.label1.Size = new Size(47, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Loại: ";
            // 
            // cbType
            // 
            this.cbType.FormattingEnabled = true;
            this.cbType.Location = new Point(165, 63);
            this.cbType.Name = "cbType";
            this.cbType.Size = new Size(184, 21);
            this.cbType.TabIndex = 2;
            // 
            // Expense
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "Expense";
            this.Size = new Size(911, 681);
            this.Load += new EventHandler(this.Expense_Load);
            this.panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.chart)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
