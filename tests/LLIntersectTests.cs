/*
 * Runs the example's job for two lines through the line-line step, both inside the job and from
 * its settings window. The tests check the published outputs, the recorded results, what is drawn,
 * the failure paths and a save and load. Most build their job with Linked, which needs the input
 * step to have run and the window to exist before links are chosen. The tests share static state
 * (the job list, the window in Instance, Solution.starfrom, the main image window and the
 * redirected console), which is why the assembly turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using HalconDotNet;

using VisionCore;

using Xunit;

using ZenviNo.Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenviNo.Tests
{
    public class LLIntersectTests
    {
        private static readonly string[] Links = { "输入1.图像", "输入1.直线1", "输入1.直线2" };

        /// <summary>
        /// The example's job for the lines x1 y1 x2 y2 x3 y3 x4 y4, with the step's settings window
        /// made, shown when asked, its first <paramref name="links"/> links chosen and 显示十字 ticked.
        /// </summary>
        private static (Cthread job, LLIntersect step, UI_LLintersect ui) Linked(int links, bool show, params double[] lines)
        {
            // MakeJob has already run the input step, so the window made next finds these links in
            // its lists.
            Cthread job = Program.MakeJob(lines);
            var step = (LLIntersect)job.ToolList[1];
            // Making the window also sets UI_LLintersect.Instance, without which the step fails,
            // as the test at the configuration check shows.
            var ui = new UI_LLintersect(step);
            if (show)
                ui.Show();
            LinkControls[] controls = { ui.linkControls1, ui.linkControls2, ui.linkControls3 };
            // Choosing fewer than three leaves the later lists unset, which the missing-link test
            // relies on.
            for (int i = 0; i < links; i++)
                controls[i].SelectedItem = Links[i];
            ui.checkBox1.Checked = true;
            return (job, step, ui);
        }

        private static object[] Published(ToolBase step, params string[] names) => names.Select(n => step.OutPuts[n].Item2).ToArray();

        [Fact]
        public void RunInJob_PublishesTheIntersectionAndRecordsOneResult()
        {
            // The line from (0,0) to (2,0) and the one from (1,-1) to (1,1) cross at right angles
            // at (1,0). So the expected values are X 1, Y 0, 90°, π/2 rounded to 1.5708 rad, and a
            // segment distance of 0.
            var (job, step, _) = Linked(3, false, 0, 0, 2, 0, 1, -1, 1, 1);
            Solution.starfrom = true;

            // The second run still leaves a single result, so a run replaces the step's earlier
            // entry rather than adding to it.
            Assert.True(step.ExeModule());
            Assert.True(step.ExeModule());

            Assert.Equal(new object[] { 1.0, 0.0, 90.0, 1.5708, 0.0, false }, Published(step, "交点X", "交点Y", "夹角(deg)", "夹角(rad)", "线线距离", "平行"));
            Assert.Single((List<HXLD>)step.OutPuts["线线交点"].Item2);
            CommonResult result = Assert.Single(job.ResultsDic["线线构建1"]);
            Assert.Equal((1.0, 0.0, 90.0), (result.Q_X, result.Q_Y, result.Q_Angle));
            // The cross is the last object drawn in the main image window, in red.
            Assert.Equal("red", UI_ImageWindow.M_instance.hwc_imageWindow.Objects.Last().Item2);

            // The recorded angle keeps whole degrees, the published one five decimals.
            (job, step, _) = Linked(3, false, 0, 0, 2, 0, 0, 0, 1, 2);
            Assert.True(step.ExeModule());
            // The second line runs from (0,0) to (1,2), at atan(2) ≈ 63.4349488° to the first,
            // which rounds to 63.43495.
            Assert.Equal(63.43495, step.OutPuts["夹角(deg)"].Item2);
            Assert.Equal(63.0, job.ResultsDic["线线构建1"][0].Q_Angle);
        }

        [Fact]
        public void SettingsWindow_ShowsTheLinkedDataAndRunsTheStep()
        {
            // The window is shown without a started solution, as when a step is set up.
            Solution.starfrom = false;
            var (_, _, ui) = Linked(3, true, 0, 0, 2, 0, 1, -1, 1, 1);
            try
            {
                Assert.NotNull(ui.hWindow_Final1.Image);
                // Choosing the links already shows the image and the two lines, both in green,
                // before any run.
                Assert.Equal(new[] { "green", "green" }, ui.hWindow_Final1.Objects.Select(o => o.Item2));

                ui.button1.PerformClick();

                Assert.Equal(new[] { "green", "green", "red" }, ui.hWindow_Final1.Objects.Select(o => o.Item2));
                // The cells hold text, so 90° appears as "90" and the parallel flag as "False".
                Assert.Equal(new object[] { "1", "0", "90", "False" }, new[] { ui.ResulenumX, ui.ResulenumY, ui.ResulenumA, ui.IsOverlapping }.Select(c => c.Value));
            }
            finally
            {
                // Closing in finally disposes the shown window even when an assertion fails.
                ui.Close();
            }
        }

        [Fact]
        public void SegmentDistance_IsTheShortestBetweenTheSegments()
        {
            QLine Line(double x1, double y1, double x2, double y2) => new QLine { 起点 = new XY(x1, y1), 终点 = new XY(x2, y2) };

            Assert.Equal(0, LLIntersect.DistanceLineToLine(Line(0, 0, 2, 0), Line(1, -1, 1, 1)));
            // The nearest points are the end (1,1) and the other segment.
            Assert.Equal(1, LLIntersect.DistanceLineToLine(Line(0, 0, 2, 0), Line(1, 1, 1, 3)));
            // Parallel segments offset along their direction: the nearest points are (2,0) and (3,1).
            Assert.Equal(Math.Sqrt(2), LLIntersect.DistanceLineToLine(Line(0, 0, 2, 0), Line(3, 1, 5, 1)), 12);
            // A point past the segment's end is measured to that end.
            Assert.Equal(Math.Sqrt(2), LLIntersect.DistancePointToSegment(new XY(3, 1), new XY(0, 0), new XY(2, 0)), 12);
        }

        [Fact]
        public void WithoutSettingsWindow_TheStepAsksForConfiguration()
        {
            var step = (LLIntersect)Program.MakeJob(0, 0, 2, 0, 1, -1, 1, 1).ToolList[1];
            // Clears the window left by earlier tests, since MakeJob alone makes none.
            UI_LLintersect.Instance = null;
            var output = new StringWriter();
            Console.SetOut(output);

            Assert.False(step.ExeModule());
            Assert.Contains("未实例，需要重新配置参数", output.ToString());
        }

        [Fact]
        public void MissingLinkOrSwitchedOff_FailsAndPublishesNothing()
        {
            // Only the image and first line are linked.
            var (_, twoLinks, _) = Linked(2, false, 0, 0, 2, 0, 1, -1, 1, 1);
            Assert.False(twoLinks.ExeModule());
            Assert.Empty(twoLinks.OutPuts);

            var (_, off, _) = Linked(3, false, 0, 0, 2, 0, 1, -1, 1, 1);
            off.ModuleParam.IsUse = false;
            Assert.False(off.ExeModule());
            Assert.Empty(off.OutPuts);
        }

        [Fact]
        public void LinkToAMissingOutput_ReportsTheFailedFetch()
        {
            var (job, step, _) = Linked(3, false, 0, 0, 2, 0, 1, -1, 1, 1);
            // The link to 直线2 now resolves to null, as GeOutPutParamByName finds no such output.
            job.ToolList[0].OutPuts.Remove("直线2");
            var output = new StringWriter();
            Console.SetOut(output);

            Assert.False(step.ExeModule());
            Assert.Contains("获取数据失败", output.ToString());

            // A fetch that fails after a good run fails this run too, not giving the earlier lines' results.
            (job, step, _) = Linked(3, false, 0, 0, 2, 0, 1, -1, 1, 1);
            Assert.True(step.ExeModule());
            // The output keeps the type name 图像 but holds a string, so the link resolves to a
            // value that is not an HObject.
            job.ToolList[0].AddOutPutParam("图像", DataType.图像.ToString(), "not an image");
            Assert.False(step.ExeModule());
        }

        /// <summary>
        /// The first case is parallel to the line from (0,0) to (2,0), one unit away; the second is
        /// that same line, which IntersectionLines reports as overlapping.
        /// </summary>
        [Theory]
        [InlineData(0, 1, 2, 1)]
        [InlineData(0, 0, 2, 0)]
        public void ParallelOrIdenticalLines_LogTheErrorAndRecordNothing(double x3, double y3, double x4, double y4)
        {
            var (job, step, _) = Linked(3, false, 0, 0, 2, 0, x3, y3, x4, y4);
            var errors = new StringWriter();
            Console.SetError(errors);

            Assert.False(step.ExeModule());
            Assert.NotEmpty(errors.ToString());
            // The step's entry exists in ResultsDic but stays empty.
            Assert.Empty(job.ResultsDic["线线构建1"]);
        }

        [Fact]
        public void SavedAndLoadedStep_KeepsItsSettingsAndGivesTheSameResults()
        {
            var (job, step, _) = Linked(3, false, 0, 0, 2, 0, 1, -1, 1, 1);
            Assert.True(step.ExeModule());
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, step);
            stream.Position = 0;
            var loaded = (LLIntersect)formatter.Deserialize(stream);
            // The loaded copy replaces the original in the job, so GetJoeName finds it and the
            // links resolve through the same job.
            job.ToolList[1] = loaded;
            // Clearing ResultsDic checks that the loaded step's run records its result afresh.
            job.ResultsDic = null;

            var ui = new UI_LLintersect(loaded);
            Assert.Equal(Links, new[] { ui.linkControls1.Text, ui.linkControls2.Text, ui.linkControls3.Text });
            Assert.True(ui.checkBox1.Checked);

            Assert.True(loaded.ExeModule());
            string[] names = { "交点X", "交点Y", "夹角(deg)", "夹角(rad)", "线线距离", "平行" };
            Assert.Equal(Published(step, names), Published(loaded, names));
            Assert.Equal(90.0, Assert.Single(job.ResultsDic["线线构建1"]).Q_Angle);
        }
    }
}
