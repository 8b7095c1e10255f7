// The start: does the platform's part for one job (流程1), and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using HalconDotNet;

using VisionCore;

namespace ZenviNo.Example
{
    /// <summary>The job's earlier step: hands on a blank image and the two lines.</summary>
    public class InputStep : ToolBase
    {
        public QLine Line1, Line2;

        public override bool ExeModule()
        {
            AddOutPutParam("图像", DataType.图像.ToString(), new HObject());
            AddOutPutParam("直线1", DataType.直线.ToString(), Line1);
            AddOutPutParam("直线2", DataType.直线.ToString(), Line2);
            return true;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Makes job 流程1 of the input step 输入1, already run, and the line-line step 线线构建1, from the
        /// lines x1 y1 x2 y2 and x3 y3 x4 y4.
        /// </summary>
        public static Cthread MakeJob(params double[] v)
        {
            var job = new Cthread("流程1");
            var input = new InputStep
            {
                Line1 = new QLine { 起点 = new XY(v[0], v[1]), 终点 = new XY(v[2], v[3]) },
                Line2 = new QLine { 起点 = new XY(v[4], v[5]), 终点 = new XY(v[6], v[7]) }
            };
            input.ModuleParam.ModuleName = "输入1";
            var step = new LLIntersect();
            step.ModuleParam.ModuleName = "线线构建1";
            job.ToolList.Add(input);
            job.ToolList.Add(step);
            input.ExeModule();
            return job;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            var v = new double[8];
            if (args.Length != 8 || !args.Select((a, i) => double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])).All(ok => ok))
            {
                Console.WriteLine("usage: Example.exe x1 y1 x2 y2 x3 y3 x4 y4");
                return 1;
            }

            Cthread job = MakeJob(v);
            var step = (LLIntersect)job.ToolList[1];
            Application.Run(new UI_LLintersect(step));

            Solution.starfrom = true;
            foreach (ToolBase tool in job.ToolList)
                Console.WriteLine($"{tool.ModuleParam.ModuleName}: {tool.ExeModule()}");
            foreach (var output in step.OutPuts)
                Console.WriteLine($"  {output.Key} = {(output.Value.Item2 is List<HXLD> xld ? xld.Count + " XLD" : output.Value.Item2)}");
            if (job.ResultsDic != null && job.ResultsDic.TryGetValue(step.ModuleParam.ModuleName, out var results))
                foreach (CommonResult result in results)
                    Console.WriteLine($"ResultsDic[{step.ModuleParam.ModuleName}]: X {result.Q_X}, Y {result.Q_Y}, 角度 {result.Q_Angle}");
            return 0;
        }
    }
}
