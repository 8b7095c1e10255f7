// Stand-in: a plain replacement of the vision platform that loads tool steps (VisionCore, its job view,
// output panel and image windows), which is not here. It has only the members that the line-line step,
// its settings window and the example call, and does their work without drawing anything.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using HalconDotNet;

namespace VisionCore
{
    public enum DataType { 图像, 直线, 轮廓XLD, Double, Bool }

    [Serializable]
    public class XY
    {
        public double X, Y;

        public XY() { }

        public XY(double x, double y) { X = x; Y = y; }

        public static XY operator -(XY a, XY b) => new XY(a.X - b.X, a.Y - b.Y);

        /// <summary>The length of the vector.</summary>
        public double GetDistance => Math.Sqrt(X * X + Y * Y);
    }

    [Serializable]
    public class QLine
    {
        public XY 起点, 终点;
    }

    [Serializable]
    public class CommonResult
    {
        public int ProjectId;
        public string Tooltype;
        public double Q_X, Q_Y, Q_Angle;
    }

    [Serializable]
    public class ModuleParam
    {
        public bool IsUse = true;
        public string ModuleName;
        public int ProjectID;
        public string tooltype;
    }

    public static class Solution
    {
        /// <summary>True once the solution has been started.</summary>
        public static bool starfrom;
    }

    public static class Log
    {
        public static void SaveError(Exception ex) => Console.Error.WriteLine(ex);
    }

    /// <summary>A tool step of a job.</summary>
    [Serializable]
    public abstract class ToolBase
    {
        public ModuleParam ModuleParam = new ModuleParam();

        /// <summary>True while the step is run from its own settings window.</summary>
        public bool Runtool;

        /// <summary>The published outputs in order: name to (type name, value).</summary>
        public readonly Dictionary<string, Tuple<string, object>> OutPuts = new Dictionary<string, Tuple<string, object>>();

        public abstract bool ExeModule();

        public void AddOutPutParam(string name, string typeName, object value) => OutPuts[name] = Tuple.Create(typeName, value);

        /// <summary>The job whose steps hold this one.</summary>
        public Cthread GetJoeName() => Cthread.Jobs.Find(job => job.ToolList.Contains(this));

        public UI_ImageWindow GetImageWindowControl() => UI_ImageWindow.M_instance;
    }

    /// <summary>A job: its steps, run in order, and the results they record.</summary>
    public class Cthread
    {
        internal static readonly List<Cthread> Jobs = new List<Cthread>();

        public string jobName;
        public readonly List<ToolBase> ToolList = new List<ToolBase>();
        public Dictionary<string, List<CommonResult>> ResultsDic;

        /// <summary>Makes the job and its tab in the job view.</summary>
        public Cthread(string jobName)
        {
            this.jobName = jobName;
            Jobs.Add(this);
            UI_Job.M_instance.tbc_jobs.TabPages.Add(jobName, jobName);
            UI_Job.M_instance.tbc_jobs.SelectedIndex = 0;
        }

        public static Cthread FindJobByName(string name) => Jobs.Find(job => job.jobName == name);

        /// <summary>The value of a link "step name.output name" when that step has it under the type, else null.</summary>
        public object GeOutPutParamByName(string link, DataType dataType)
        {
            int dot = link.IndexOf('.');
            ToolBase tool = ToolList.Find(t => t.ModuleParam.ModuleName == link.Substring(0, dot));
            return tool != null && tool.OutPuts.TryGetValue(link.Substring(dot + 1), out var output) && output.Item1 == dataType.ToString()
                ? output.Item2 : null;
        }

        /// <summary>The links of the job's outputs of one type.</summary>
        public string[] GetLinks(DataType dataType) =>
            ToolList.SelectMany(t => t.OutPuts.Where(o => o.Value.Item1 == dataType.ToString()).Select(o => t.ModuleParam.ModuleName + "." + o.Key)).ToArray();
    }

    /// <summary>The output panel.</summary>
    public class UI_Out
    {
        public static readonly UI_Out M_instance = new UI_Out();

        public void Output(string message, Color color) => Console.WriteLine(message);

        public void OutputMsg(string message, Color color) => Console.WriteLine(message);
    }

    /// <summary>The job view: a tab for each job.</summary>
    public class UI_Job
    {
        public static readonly UI_Job M_instance = new UI_Job();

        public readonly TabControl tbc_jobs = new TabControl();
    }

    /// <summary>The platform's main image window.</summary>
    public class UI_ImageWindow
    {
        public static readonly UI_ImageWindow M_instance = new UI_ImageWindow();

        public readonly HWindow_Final hwc_imageWindow = new HWindow_Final();
    }

    /// <summary>An image window: keeps the image it was given and each object shown with its colour.</summary>
    public class HWindow_Final : UserControl
    {
        public HObject Image;
        public readonly List<Tuple<HObject, string>> Objects = new List<Tuple<HObject, string>>();

        /// <summary>Shows a new image in place of what was shown.</summary>
        public void HobjectToHimage(HObject image)
        {
            Image = image;
            Objects.Clear();
        }

        public void DispObj(HObject obj, string color) => Objects.Add(Tuple.Create(obj, color));
    }

    /// <summary>A list of the job's links of one data type.</summary>
    public class LinkControls : ComboBox
    {
        public DataType DataType;
    }
}
