/*
 * Turns parsed load blocks into point and uniform loads and answers per-span queries.
 * TryParseLoadElement is called for each element first; it opens the block reference, reads its
 * position and stores a PointLoad or UniformLoad in this processor's lists. ExtractPointLoads then
 * returns, for a window along x, the point loads inside it plus each overlapping uniform load
 * reduced to one point load at the centre of the overlap. The results are sorted by x.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

namespace CP_Load
{
    /// <summary>
    /// store uniform load as start to end, with loading value
    /// </summary>
    class UniformLoad
    {
        /// <summary>
        /// Xs never exceeds Xe, because the uniform parser stores the smaller end first.
        /// </summary>
        internal int Xs { get; set; }
        internal int Xe { get; set; }
        /// <summary>
        /// Load per unit length along x.
        /// </summary>
        internal double LoadValue{ get; set; }

        internal UniformLoad(int _xs, int _xe, double _loadValue)
        {
            Xs = _xs;
            Xe = _xe;
            LoadValue = _loadValue;
        }

        public override string ToString()
        {
            return $"Load {"Uniform",-8},{"start", 8} : {Xs,-8},{"end", 8} : {Xe,-8},Loading : {LoadValue,-8}";
        }
    }
    /// <summary>
    /// store point loading in x, with loading value in -Y
    /// </summary>
    public class PointLoad
    {
        public int LoadX { get; private set; }
        public int LoadY { get; private set; }
        public double LoadValue { get; private set; }        

        public PointLoad(int loadx, int loady, double loadValue)
        {
            LoadX = loadx;
            LoadY = loady;
            LoadValue = loadValue;
        }

        public override string ToString()
        {
            return $"Load {"Point",-8},{"x", 8} = {LoadX,-8},{"y", 8} = {LoadY,-8},Loading = {(int)LoadValue,-8}";
        }
    }


    public class LoadProcessor
    {
        private readonly List<PointLoad> pointLoads = new List<PointLoad>();
        private readonly List<UniformLoad> uniformLoads = new List<UniformLoad>();
       

        public LoadProcessor() { }
   
       

        public bool TryParseLoadElement(ObjectId eid, LoadElement e, out string errMsg)
        {
            // A flag of 0 selects the uniform path; any other value is treated as a point load.
            if (e.is_point_load == 0)
            {
                return TryParseUniformLoadElement(eid, e, out errMsg);
            }
            else { 
                return TryParsePointLoadElement(eid, e, out errMsg); 
            }
        }

        public List<PointLoad> ExtractPointLoads(int xs, int xe, double addtionalUniformLoad = 0)
        {
            User_Functions.User_Handler.WriteLine($"#Query Point Loads : from {xs,-8} to {xe,-8}");

            List<PointLoad> ptLoads = new List<PointLoad>();

            foreach (PointLoad pl in pointLoads)
            {
                // The window is half-open [xs, xe), so a point load exactly on a shared support
                // belongs only to the span on its right.
                if (pl.LoadX >= xs && pl.LoadX < xe)
                {
                    ptLoads.Add(pl);
                }
            }

            foreach (UniformLoad ul in uniformLoads)
            {
                // The first two tests catch a uniform load that spans either window end; the third
                // catches one lying wholly inside the window.
                if ((xs >= ul.Xs && xs < ul.Xe) || (xe > ul.Xs && xe <= ul.Xe) /*cross the load*/
                    || ((ul.Xs >= xs && !(ul.Xe > xe))) /*within load*/
                    )
                {
                    // The uniform load is clipped to the window. For a load from 0 to 5000 at 0.05
                    // per unit, window 1000–3000 and additional 50: ws=1000, we=3000, lv=2000 ×
                    // (0.05+0.05)=200, placed at x=2000.
                    int ws = Math.Max(ul.Xs, xs);
                    int we = Math.Min(ul.Xe, xe);

                    // The additional load is given per 1000 units, hence the division, and it
                    // enters only over stretches covered by a uniform load element.
                    double lv = (we - ws) * (ul.LoadValue + addtionalUniformLoad / 1000);

                    PointLoad pt = new PointLoad((ws + we) / 2, 0, lv);

                    ptLoads.Add(pt);

                }
            }

            // Sorted by x for both the printed listing and the caller.
            ptLoads.Sort((x, y) => x.LoadX.CompareTo(y.LoadX));

            foreach(PointLoad pl in ptLoads)
            {
                User_Functions.User_Handler.WriteLine($"{new string(' ',10)}{pl}");
            }


            return ptLoads;
        }

      

        private bool TryParseUniformLoadElement(ObjectId eid, LoadElement e, out string msg)
        {
            msg = "";

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    if (!(tr.GetObject(eid, OpenMode.ForRead) is BlockReference bref))
                    {
                        msg = $"{e.name} failed to retrieve block references from transaction";
                        return false;
                    }


                    string blockName = bref.Name;

                    User_Functions.User_Handler.WriteLine($"{new string(' ', 10)}{blockName}");

                    // Each '_' part is tested for L followed by digits, and a later matching part
                    // overwrites an earlier one; for "BELT_L3000" the length is 3000.
                    string[] names = blockName.Split(new char[] { '_' });

                    System.Text.RegularExpressions.Regex expression = new System.Text.RegularExpressions.Regex(@"^L([0-9]+).*");

                    bool includesLength = false;
                    int length = 0;
                    foreach (var name in names)
                    {
                        if (expression.IsMatch(name))
                        {
                            var match = expression.Match(name);

                            includesLength = true;
                            string l = match.Groups[1].Value;

                            User_Functions.User_Handler.WriteLine($"{new string(' ', 20)}Length : {l}");

                            // int.Parse throws for a digit run beyond int range, and the catch
                            // turns that into the returned message.
                            length = int.Parse(l);

                        }
                    }

                    // Rejecting a zero length also protects the division by length below.
                    if (!includesLength || length == 0)
                    {
                        msg = $"Error : {blockName}'s length information is not found";
                        return false;
                    }


                    // Combines uniform_load scaled by 1/1000 with bulk_load spread evenly over the
                    // block's length, giving load per unit of x.
                    double unit_load = e.uniform_load / 1000 + e.bulk_load / length;
                    if (unit_load <= 0)
                    {
                        msg = $"Error : {blockName}'s has uniform loads equal to 0";
                        return false;
                    }
                    //record uniform load;

                    // get start and end coordinates
                    Matrix3d trans = bref.BlockTransform;

                    // The origin and the length point on local x are mapped through the nested
                    // reference's transform, giving x in the conveyor definition's coordinates.
                    Point3d p1 = new Point3d(0, 0, 0).TransformBy(trans);

                    // The end is found by transforming the block-local length, so only the x of
                    // each end is kept; a rotated or mirrored block can give an end x less than
                    // its start, so the smaller x is taken as the start.
                    Point3d p2 = new Point3d(length, 0, 0).TransformBy(trans);


                    // The casts truncate both ends toward zero.
                    UniformLoad ul = new UniformLoad((int)Math.Min(p1.X, p2.X), (int)Math.Max(p1.X, p2.X), unit_load);

                    User_Functions.User_Handler.WriteLine($"{new string(' ', 20)}{ul}");

                    uniformLoads.Add(ul);

                }
                catch (System.Exception ex)
                {
                    msg = ex.Message;
                    return false;
                }
                finally
                {
                    // Committed in finally, as in the conveyor scan, whichever way the try block
                    // exits.
                    tr.Commit();
                }

            }

            return true;
        }

        private bool TryParsePointLoadElement(ObjectId eid, LoadElement e, out string msg)
        {
            msg = "";

            // Only a warning; for point loads uniform_load is ignored and only bulk_load counts.
            if(e.uniform_load != 0)
            {
                User_Functions.User_Handler.WriteLine($"Warning : Point load {e.name} has non zero uniform load.");
            }

            // A point load's weight is its bulk_load; zero or negative values are refused before
            // the block is opened.
            if (e.bulk_load <= 0)
            {
                msg = $"Error : Point load {e.name} has zero bulk load.";

                return false;
            }

            Point3d center = new Point3d();
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    if (!(tr.GetObject(eid, OpenMode.ForRead) is BlockReference bref))
                    {
                        msg = $"{e.name} failed to retrieve block references from transaction";                        

                        return false;
                    }


                    string blockName = bref.Name;

                    User_Functions.User_Handler.WriteLine($"{new string(' ', 10)}{blockName}");

                    // Bounds is nullable; when a reference has no extents, reading Value throws
                    // and the catch returns that message.
                    Point3d p1 = bref.Bounds.Value.MinPoint;
                    Point3d p2 = bref.Bounds.Value.MaxPoint;

                    // The bounding box centre is used as the load position, e.g. bounds from 1000
                    // to 1400 in x give 1200.
                    center = p1 + p1.GetVectorTo(p2) / 2;

                    // Both coordinates are truncated to int.
                    PointLoad pl = new PointLoad((int)center.X, (int)center.Y, e.bulk_load);

                    pointLoads.Add(pl);

                    User_Functions.User_Handler.WriteLine($"{new string(' ', 20)}{pl}");
                    

                }
                catch (System.Exception ex)
                {
                    msg = ex.Message;

                    return false;
                }
                finally
                {
                    tr.Commit();
                }

            }

            return true;
        }
    }
}
