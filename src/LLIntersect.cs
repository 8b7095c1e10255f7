/*
 * Builds the intersection of two linked line segments for a vision job. It pulls an image and two
 * QLine values from other tools' outputs, then finds where the infinite lines cross, the angle
 * between them, a 0/1 flag from the intersection operator and the shortest distance between the
 * segments. ExeModule drives a run: it calls Getimage to fetch and draw the inputs, runs HALCON's
 * IntersectionLines and AngleLl, draws a cross, writes values into the tool's form and job
 * outputs, and stores a CommonResult in the job's ResultsDic. The distance comes from
 * DistanceLineToLine, which falls back to DistancePointToSegment when the closest points are not
 * inside both segments. Most steps read or write the UI_LLintersect singleton, so a run needs that
 * form to exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using HalconDotNet;

using VisionCore;

namespace ZenviNo
{
    /// <summary>
    /// Serializable, but the job handle and display contours are excluded; the job is looked up
    /// again lazily in Getimage and the contours are rebuilt on each fetch.
    /// </summary>
    [Serializable]
    [Category("几何关系")]
    [DisplayName("线线构建")]
    public class LLIntersect : ToolBase
    {
        /// <summary>
        /// First input segment, read from the output named by Linkstring2; its end points feed both
        /// the HALCON operators and the distance calculation.
        /// </summary>
        internal QLine inputLine1;

        /// <summary>
        /// Second input segment, read from the output named by Linkstring3.
        /// </summary>
        internal QLine inputLine2;

        /// <summary>
        /// Owning job, found through GetJoeName on the first fetch; being unserialized, it is null
        /// again after loading and gets looked up anew.
        /// </summary>
        [NonSerialized] private Cthread job;
        /// <summary>
        /// Image read from the output named by Linkstring1, used only for display in the tool's
        /// window.
        /// </summary>
        private HObject Image;

        /// <summary>
        /// Two-point contour of the first segment, drawn in green.
        /// </summary>
        [NonSerialized] private HXLDCont Line1;

        [NonSerialized] private HXLDCont Line2;

        /// <summary>
        /// Names of the linked outputs: image, first line and second line, in that order; ExeModule
        /// runs only when all three are set.
        /// </summary>
        internal string Linkstring1 = null;
        internal string Linkstring2 = null;
        internal string Linkstring3 = null;
        /// <summary>
        /// Raw values returned by the job for each link before they are cast.
        /// </summary>
        private object sender1 = new object();
        private object sender2 = new object();
        private object sender3 = new object();
        private double _resultDistance;
        /// <summary>
        /// One result object reused across runs; its fields are overwritten and it is added again
        /// to the cleared list each time.
        /// </summary>
        private CommonResult commonResult = new CommonResult();
        /// <summary>
        /// This same list instance is stored in the job's ResultsDic, so clearing it at the start
        /// of a run also empties the job's entry until the new result is added.
        /// </summary>
        private List<CommonResult> ResultsList = new List<CommonResult>();
        /// <summary>
        /// When true, the intersection cross is drawn after a run.
        /// </summary>
        internal bool showcross = false;
        /// <summary>
        /// Fetches the three linked values from the job, casts the first to an image and the others
        /// to QLine, and draws whatever was obtained; a missing output or failed cast lands in the
        /// catch with a message.
        /// </summary>
        internal void Getimage()
        {
            try
            {
                if (job == null)
                {
                    job = GetJoeName();
                }

                // Cleared first, so a failed fetch leaves no lines and the run fails instead of
                // using the previous run's lines.
                inputLine1 = inputLine2 = null;

                if (Linkstring1 != null)
                {
                    sender1 = job.GeOutPutParamByName(Linkstring1, UI_LLintersect.Instance.linkControls1.DataType);

                    Image = (HObject)sender1;
                }

                if (Linkstring2 != null)
                {
                    Line1 = new HXLDCont();
                    sender2 = job.GeOutPutParamByName(Linkstring2, UI_LLintersect.Instance.linkControls2.DataType);

                    inputLine1 = (QLine)sender2;
                    // X values are passed as contour rows and Y as columns, the same order
                    // ExeModule uses for the intersection operators.
                    Line1.GenContourPolygonXld(new HTuple(inputLine1.起点.X).TupleConcat(inputLine1.终点.X), new HTuple(inputLine1.起点.Y).TupleConcat(inputLine1.终点.Y));
                }

                if (Linkstring3 != null)
                {
                    Line2 = new HXLDCont();

                    sender3 = job.GeOutPutParamByName(Linkstring3, UI_LLintersect.Instance.linkControls3.DataType);
                    inputLine2 = (QLine)sender3;
                    Line2.GenContourPolygonXld(new HTuple(inputLine2.起点.X).TupleConcat(inputLine2.终点.X), new HTuple(inputLine2.起点.Y).TupleConcat(inputLine2.终点.Y));
                }

                if (Image != null)
                {
                    if (UI_LLintersect.Instance.Visible)
                    {
                        // The image is redrawn only when this tool's job is the one on the
                        // selected tab of the job view.
                        if (job.jobName == Cthread.FindJobByName(UI_Job.M_instance.tbc_jobs.SelectedTab.Text).jobName)
                        {
                            UI_LLintersect.Instance.hWindow_Final1.HobjectToHimage(Image);
                        }
                    }
                }

                if (Line1 != null)
                {
                    if (UI_LLintersect.Instance.Visible)
                    {
                        UI_LLintersect.Instance.hWindow_Final1.DispObj(Line1, "green");
                    }
                }

                if (Line2 != null)
                {
                    if (UI_LLintersect.Instance.Visible)
                    {
                        UI_LLintersect.Instance.hWindow_Final1.DispObj(Line2, "green");
                    }
                }
            }
            catch
            {
                UI_Out.M_instance.Output("获取数据失败", Color.Red);
            }
        }

        /// <summary>
        /// Runs the tool once and returns true only when every step succeeds; a missing link, a
        /// disabled module or any exception returns false.
        /// </summary>
        public override bool ExeModule()
        {
            try
            {
                // Getimage and the result fields both go through this form instance, so nothing
                // can run without it.
                if (UI_LLintersect.Instance == null)
                {
                    UI_Out.M_instance.OutputMsg("未实例，需要重新配置参数", Color.Red);
                    return false;
                }

                if (Linkstring1 != null && Linkstring2 != null && Linkstring3 != null)
                {
                    if (ModuleParam.IsUse)
                    {
                        Getimage();
                        if (this.commonResult == null)
                            this.commonResult = new CommonResult();
                        if (this.ResultsList == null)
                            this.ResultsList = new List<CommonResult>();
                        if (this.ResultsList.Count > 0)
                            this.ResultsList.Clear();

                        if (job.ResultsDic == null)
                            job.ResultsDic = new Dictionary<string, List<CommonResult>>();

                        // The list is registered once per module name; later runs reuse that entry
                        // and reassign it below.
                        if (!job.ResultsDic.ContainsKey(ModuleParam.ModuleName))
                        {
                              job.ResultsDic.Add(ModuleParam.ModuleName, this.ResultsList);
                        }
          
                        HTuple row, col, parallel;
                        // Each point's X goes in HALCON's row slot and Y in the column slot, so
                        // row returns the X coordinate of the crossing and col the Y coordinate.
                        HOperatorSet.IntersectionLines(inputLine1.起点.X, inputLine1.起点.Y, inputLine1.终点.X, inputLine1.终点.Y, inputLine2.起点.X, inputLine2.起点.Y,
                            inputLine2.终点.X, inputLine2.终点.Y, out row, out col, out parallel);
                        // Angle is in radians; multiplying by 57.29577951308232, which is 180/π,
                        // gives degrees.
                        HOperatorSet.AngleLl(inputLine1.起点.X, inputLine1.起点.Y, inputLine1.终点.X, inputLine1.终点.Y, inputLine2.起点.X, inputLine2.起点.Y, inputLine2.终点.X, inputLine2.终点.Y, out HTuple Angle);

                        HXLDCont solid_cross = new HXLDCont();
                        List<HXLD> Xld = new List<HXLD>();
                        // A cross of size 50 at angle 0 marks the intersection point.
                        solid_cross.GenCrossContourXld(row, col, 50, 0);

                        HXLD CR = new HXLD(solid_cross);
                        Xld.Add(CR);

                        // When running from the tool's own form the cross goes to its window;
                        // otherwise it goes to the main image window, and only when
                        // Solution.starfrom is set.
                        if (Runtool && showcross)
                            UI_LLintersect.Instance.hWindow_Final1.DispObj(solid_cross, "red");
                        else if (showcross && Solution.starfrom)
                        {
                            GetImageWindowControl().hwc_imageWindow.DispObj(solid_cross, "red");
                        }

                        // The cross is published as a list holding one HXLD, typed as a contour
                        // output.
                        AddOutPutParam("线线交点", DataType.轮廓XLD.ToString(), Xld);

                        // Values are rounded to 5 decimals for display, with the angle shown in
                        // degrees.
                        UI_LLintersect.Instance.ResulenumX.Value = Math.Round((double)row, 5).ToString();
                        UI_LLintersect.Instance.ResulenumY.Value = Math.Round((double)col, 5).ToString();
                        UI_LLintersect.Instance.ResulenumA.Value = Math.Round((double)(Angle * 57.29577951308232), 5).ToString();

                        // Any nonzero flag is shown as True.
                        if ((int)parallel == 0)
                            UI_LLintersect.Instance.IsOverlapping.Value = "False";
                        else
                            UI_LLintersect.Instance.IsOverlapping.Value = "True";

                        // Reading ResultDistance back rounds it to 3 decimals, so the published
                        // distance has 3 decimals while the coordinates keep 5; -1 here means the
                        // distance calculation threw.
                        ResultDistance = DistanceLineToLine(inputLine1, inputLine2);
                  
                        AddOutPutParam("线线距离", DataType.Double.ToString(), ResultDistance);

                        AddOutPutParam("交点X", DataType.Double.ToString(), Math.Round((double)row, 5));
                        AddOutPutParam("交点Y", DataType.Double.ToString(), Math.Round((double)col, 5));
                        AddOutPutParam("夹角(deg)", DataType.Double.ToString(), Math.Round((double)(Angle * 57.29577951308232), 5));
                        AddOutPutParam("夹角(rad)", DataType.Double.ToString(), Math.Round((double)Angle, 5));
                        commonResult.ProjectId = ModuleParam.ProjectID;
                        commonResult.Tooltype = ModuleParam.tooltype;
                        commonResult.Q_X= Math.Round((double)row, 5);
                        commonResult.Q_Y = Math.Round((double)col, 5);
                        // Rounded to a whole number of degrees, unlike the 5-decimal output
                        // values.
                        commonResult.Q_Angle= Math.Round((double)(Angle * 57.29577951308232));
                        this.ResultsList.Add(commonResult);
                        job.ResultsDic[ModuleParam.ModuleName] = this.ResultsList;
                  
                        // The same flag is published as a Bool output.
                        if ((int)parallel == 0)
                            AddOutPutParam("平行", DataType.Bool.ToString(), false);
                        else
                            AddOutPutParam("平行", DataType.Bool.ToString(), true);
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as a failed run.
                Log.SaveError(ex);
                return false;
            }

        }

      
        /// <summary>
        /// The getter rounds to 3 decimals and stores the rounded value back into the field.
        /// </summary>
        internal double ResultDistance
        {
            get
            {
                _resultDistance = Math.Round(_resultDistance, 3);
                return _resultDistance;
            }
            set { _resultDistance = value; }
        }
 
        /// <summary>
        /// Shortest distance between two segments; returns -1 if anything throws.
        /// </summary>
        public static double DistanceLineToLine(QLine line1, QLine line2)
        {
            try
            {
                double res;

                //获取第一条线段的坐标
                double x1 = line1.起点.X;
                double y1 = line1.起点.Y;
                double x2 = line1.终点.X;
                double y2 = line1.终点.Y;

                //获取第二条线段的坐标
                double x3 = line2.起点.X;
                double y3 = line2.起点.Y;
                double x4 = line2.终点.X;
                double y4 = line2.终点.Y;


                XY p1 = new XY() { X = x1, Y = y1 };
                XY p2 = new XY() { X = x2, Y = y2 };
                XY p3 = new XY() { X = x3, Y = y3 };
                XY p4 = new XY() { X = x4, Y = y4 };

                //公式化简变形

                double A1 = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
                double B1 = -((x2 - x1) * (x4 - x3) + (y2 - y1) * (y4 - y3));
                double C1 = -((x1 - x2) * (x1 - x3) + (y1 - y2) * (y1 - y3));
                double A2 = -((x2 - x1) * (x4 - x3) + (y2 - y1) * (y4 - y3));
                double B2 = (x4 - x3) * (x4 - x3) + (y4 - y3) * (y4 - y3);
                double C2 = -((x1 - x3) * (x4 - x3) + (y1 - y3) * (y4 - y3));

                //（1）计算最近点对在两条线段上的参数，当 0<=t<=1和0<=k<=1时，最近点对在线段之上
                double t = (B1 * C2 - B2 * C1) / (A1 * B2 - A2 * B1);
                double k = (A1 * C2 - A2 * C1) / (B1 * A2 - A1 * B2);

                //(2) 根据直线方程计算出最近点对的坐标
                if ((0.0f <= t) && (t <= 1) && (0.0f <= k) && (k <= 1))
                {
                    //( 3) 获取到，直线之上的两个点的坐标
                    double x = x1 + t * (x2 - x1);
                    double y = y1 + t * (y2 - y1);
                    double X = x3 + k * (x4 - x3);
                    double Y = y3 + k * (y4 - y3);
                    //获取两点之间的距离
                    res = (new XY(x, y) - new XY(X, Y)).GetDistance;
                }
                //否则最近点对中，一个为端点，另一个在线段上，取各端点到另一条线段距离的最小值
                //平行线段的 t、k 不是有限数（除以零），也走这里
                else
                {
                    // Example: moving the second segment to (3,-1)-(3,1) gives t=24/16=1.5, so
                    // this branch runs; endpoint (2,0) is 1 from that segment and the other
                    // endpoints are 3 or √2 away, so the result is 1.
                    double ans1 = DistancePointToSegment(p1, p3, p4);
                    double ans2 = DistancePointToSegment(p2, p3, p4);
                    double ans3 = DistancePointToSegment(p3, p1, p2);
                    double ans4 = DistancePointToSegment(p4, p1, p2);
                    res = (ans1 < ans2) ? ans1 : ans2;
                    res = (res < ans3) ? res : ans3;
                    res = (res < ans4) ? res : ans4;
                }

                return res;
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
                return -1;
            }

        }

        /// <summary>
        /// Distance from p to the segment pStart-pEnd: the projection parameter of p on the
        /// segment's line is clamped to [0,1], so a point beyond either end is measured to that
        /// endpoint; returns -1 if anything throws.
        /// </summary>
        public static double DistancePointToSegment(XY p, XY pStart, XY pEnd)
        {
            try
            {
                double a = (pEnd - pStart).X;
                double b = (pEnd - pStart).Y;
                //求出线段长度的平方
                double vs1 = a * a + b * b;
               
                //求出点在线段上的投影参数
                double vs2 = ((p.X - pStart.X) * a + (p.Y - pStart.Y) * b) / vs1;
             
                // Example: p=(3,2) on (0,0)-(2,0) gives vs2=6/4=1.5, clamped to 1, so the nearest
                // point is (2,0) and the distance is √5≈2.236.
                if (vs2 > 1)
                {
                    vs2 = 1;
                }
                if (vs2 < 0)
                {
                    vs2 = 0;
                }
         
                //进行投影求解
                double xc = pStart.X + vs2 * a;
                double yc = pStart.Y + vs2 * b;
                //计算最近点对距离
                double dx = xc - p.X;
                double dy = yc - p.Y;

                return Math.Sqrt(dx * dx + dy * dy);
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
                return -1;
            }
        }
    }
}
