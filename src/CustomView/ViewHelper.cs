/*
 * Builds and shows a modal, fixed-size table window. ShowListView sizes a double-buffered details
 * list from the column widths and row count, adds an OK button that closes the window, centres it
 * on the caller form and disposes it once ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System;

namespace CustomView{
    public static class ViewHelper{
        static Form CreatStandardForm(string title){
            return new Form() { 
                Text = title,
                ShowIcon = false , 
                StartPosition = FormStartPosition.Manual,
                FormBorderStyle = FormBorderStyle.FixedSingle,
                Font = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Point, 0),
            }; 
        }

        public static void ShowListView(Form context, string captail, List<Tuple<string, int>> head, List<ListViewItem> items){
            var formTable = CreatStandardForm("Information");

            Label labCaptail = new Label();
            labCaptail.Location = new Point(12, 8);
            labCaptail.AutoSize = true;
            labCaptail.Text = captail;

            DoubleBufferListView listView = new DoubleBufferListView();
            // The width starts at 10 and each column adds its width; the height allows 20 px per
            // row plus 30. Example: columns of 100 and 200 with 5 rows give 310 by 130, with caps
            // of 1000 by 700 applied next.
            listView.Size = new Size(10, 0);
            foreach(var t in head){
                listView.Columns.Add(t.Item1, t.Item2);
                listView.Width += t.Item2;
            }
            listView.Height = items.Count * 20 + 30;
            listView.Size = new Size(Math.Min(listView.Width, 1000), Math.Min(listView.Height, 700));
            listView.Location = new Point(12, labCaptail.Bottom);
            listView.Visible = true;
            listView.GridLines = true;
            listView.FullRowSelect = true;
            listView.MultiSelect = false;
            listView.View = View.Details;
            listView.HoverSelection = false;

            foreach(var i in items){
                listView.Items.Add(i);
            }

            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.Click += (sender, e)=>{formTable.Close();};
            // The button spans the list's width and sits 8 px below it.
            btnOk.Size = new Size(listView.Width, 50);
            btnOk.Location = new Point(listView.Location.X, listView.Bottom+8);

            formTable.Controls.Add(labCaptail);
            formTable.Controls.Add(listView);
            formTable.Controls.Add(btnOk);
            // The window wraps the list and button with fixed margins for the border and title
            // bar.
            formTable.Size = new Size(listView.Right+20, btnOk.Bottom+34);
            
            var X = context.Location.X+context.Width/2-formTable.Width/2;
            var Y = context.Location.Y+context.Height/2-formTable.Height/2;
            formTable.Location = new Point(X, Y);

            
            // ShowDialog blocks the caller until the window is closed by OK or the close box;
            // Dispose then frees the window and its controls.
            formTable.ShowDialog();
            formTable.Dispose();
        }
    }
    
    /// <summary>
    /// ListView with double-buffered painting, which reduces flicker when many rows are drawn;
    /// UpdateStyles applies the new styles to the control.
    /// </summary>
    public class DoubleBufferListView: ListView{
        public DoubleBufferListView(){
            SetStyle(
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer, true);
            UpdateStyles();
        }
    }
}
