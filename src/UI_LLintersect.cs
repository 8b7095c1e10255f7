/*
 * Builds the settings window of one line-line step and binds it to the step in both directions.
 * The three link lists are filled from the job's published outputs of the matching type, and the
 * step's saved links and cross switch are shown in them. Later changes are written back to the
 * step, each followed by a call to its Getimage. The run button runs the step with Runtool set,
 * and the result cells are kept as public fields for the step to fill.
 */
using System.Windows.Forms;

using VisionCore;

namespace ZenviNo
{
    /// <summary>
    /// Settings window of one <see cref="LLIntersect"/> step: links its image and two lines, switches
    /// the cross on, runs the step and shows its results.
    /// </summary>
    public class UI_LLintersect : Form
    {
        /// <summary>The window made last; the step reads and writes its controls.</summary>
        public static UI_LLintersect Instance;

        public readonly LinkControls linkControls1 = new LinkControls { DataType = DataType.图像 };
        public readonly LinkControls linkControls2 = new LinkControls { DataType = DataType.直线 };
        public readonly LinkControls linkControls3 = new LinkControls { DataType = DataType.直线 };
        public readonly CheckBox checkBox1 = new CheckBox { Text = "显示十字" };
        public readonly Button button1 = new Button { Text = "执行" };
        public readonly HWindow_Final hWindow_Final1 = new HWindow_Final { Dock = DockStyle.Fill };
        public readonly DataGridView dataGridView1 = new DataGridView
        {
            AllowUserToAddRows = false, ReadOnly = true, RowHeadersVisible = false, Width = 240, Height = 120
        };
        public readonly DataGridViewCell ResulenumX, ResulenumY, ResulenumA, IsOverlapping;

        public UI_LLintersect(LLIntersect tool)
        {
            // Set first, so each new window replaces the one the step reaches through Instance,
            // even while an older window is still open.
            Instance = this;
            Text = "线线构建";
            Width = 800;
            Height = 500;
            Cthread job = tool.GetJoeName();
            foreach (LinkControls link in new[] { linkControls1, linkControls2, linkControls3 })
            {
                link.DropDownStyle = ComboBoxStyle.DropDownList;
                link.Width = 240;
                // GetLinks lists only outputs already published, so the earlier steps must have
                // run before the window is made, or these lists stay empty.
                link.Items.AddRange(job.GetLinks(link.DataType));
            }

            // Shows the step's settings before the change events are joined, so that showing them
            // changes nothing.
            linkControls1.SelectedItem = tool.Linkstring1;
            linkControls2.SelectedItem = tool.Linkstring2;
            linkControls3.SelectedItem = tool.Linkstring3;
            checkBox1.Checked = tool.showcross;
            linkControls1.SelectedIndexChanged += (s, e) => { tool.Linkstring1 = linkControls1.Text; tool.Getimage(); };
            linkControls2.SelectedIndexChanged += (s, e) => { tool.Linkstring2 = linkControls2.Text; tool.Getimage(); };
            linkControls3.SelectedIndexChanged += (s, e) => { tool.Linkstring3 = linkControls3.Text; tool.Getimage(); };
            checkBox1.CheckedChanged += (s, e) => tool.showcross = checkBox1.Checked;
            button1.Click += (s, e) =>
            {
                // Runtool is true only around this call, marking the run as started from this
                // window; a run made by the job leaves it false.
                tool.Runtool = true;
                tool.ExeModule();
                tool.Runtool = false;
            };

            // The result rows fill these two columns, so the columns must exist before the first
            // AddResultRow.
            dataGridView1.Columns.Add("名称", "名称");
            dataGridView1.Columns.Add("值", "值");
            ResulenumX = AddResultRow("X");
            ResulenumY = AddResultRow("Y");
            ResulenumA = AddResultRow("夹角(deg)");
            IsOverlapping = AddResultRow("平行");

            var panel = new FlowLayoutPanel { Dock = DockStyle.Left, FlowDirection = FlowDirection.TopDown, Width = 260 };
            panel.Controls.AddRange(new Control[]
            {
                new Label { Text = "图像" }, linkControls1, new Label { Text = "直线1" }, linkControls2,
                new Label { Text = "直线2" }, linkControls3, checkBox1, button1, dataGridView1
            });
            // The image window is added before the left panel, and WinForms docks the last-added
            // control first, so the panel takes the left edge and the image window fills the rest.
            Controls.Add(hWindow_Final1);
            Controls.Add(panel);
        }

        /// <summary>
        /// Rows.Add returns the new row's index. The row shows the name and an empty value, and its
        /// value cell is returned so the step can write the result there later, for example "1" for
        /// X.
        /// </summary>
        private DataGridViewCell AddResultRow(string name) => dataGridView1.Rows[dataGridView1.Rows.Add(name, "")].Cells[1];
    }
}
