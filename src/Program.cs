/*
 * Shows one Expense control in a plain form sized to fit it, running the message loop until
 * closed.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApp
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Expense expense = new Expense();
            Form form = new Form();
            form.ClientSize = expense.Size;
            form.Controls.Add(expense);
            Application.Run(form);
        }
    }
}
