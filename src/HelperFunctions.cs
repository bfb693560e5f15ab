/*
 * Computes support reactions for conveyor loads inside AutoCAD and draws them as text in model
 * space. GetXInOcs reads two block references in one transaction and reports where the first one's
 * insertion point lies along the local X axis of the second. CalculatePointLoad solves a
 * four-by-four linear system with Math.NET to find the reactions at four frame corners under one
 * point load. handleCurve recognises a curved drive-station element by its name and uses
 * findPartMatch to parse the direction, angle, width, radius and motor position from the
 * underscore-separated block name. It then totals the loads using the stored Settings and places
 * each support's inner and outer reaction text.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using Autodesk.AutoCAD.Geometry;
using System.Text;
using System.Text.RegularExpressions;
using Entity_Functions;
using Block_Functions;
using User_Functions;

namespace CP_Load
{
    class HelperFunctions
    {
        /// <summary>
        /// Returns null if either id does not open as a BlockReference or if any exception is
        /// thrown.
        /// </summary>
        internal static int? GetXInOcs(ObjectId checkId, ObjectId ocsId)
        {
            using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
	            try
	            {
	                BlockReference check = ts.GetObject(checkId, OpenMode.ForRead) as BlockReference;
	                if (check == null)
	                    return null;
	                
	                BlockReference ocs = ts.GetObject(ocsId, OpenMode.ForRead) as BlockReference;
	                if (ocs == null)
	                    return null;
	                    
	                Point3d position = check.Position;
	                
	                // The inverse block transform maps world points into the ocs block's own
	                // frame. For example, with an unrotated, unscaled block inserted at X=5000, a
	                // position at X=5300 maps to X=300.
	                Matrix3d invOcs = ocs.BlockTransform.Inverse();
	                Point3d transformedPosition = position.TransformBy(invOcs);
	                
	                // The cast truncates toward zero, so 12.9 gives 12 and -3.7 gives -3.
	                return (int)transformedPosition.X;
                }
                catch 
                {
                    return null;
                }
	            finally
	            {
	                // Runs on every path, including the early null returns, because finally
	                // executes after return.
	                ts.Commit();
	            }
            }
        }
        
        /// <summary>
        /// Returns reactions in the order R1 (0,width), R2 (0,0), R3 (length,width), R4 (length,0),
        /// measured from xs and the frame's bottom edge. Length and width must be non-zero, because
        /// the last right-hand term divides by their product.
        /// </summary>
        internal static int[] CalculatePointLoad(PointLoad p, int xs, int xe, int loadWidth)
        {
            int length = Math.Abs(xs - xe); //Span Length
            int width = Math.Abs(loadWidth); //Frame Width
            int a = p.LoadX - xs; //Load x from Support S1
            int b = p.LoadY + width / 2; //Load y from bottom+
            double P = -p.LoadValue; //Point Load
            
            //Check the location of the point load, and set up moment restraint accordingly
            double[] restraint;
            // The sign of a and b picks which single reaction the fourth equation fixes. When a is
            // 0 and b is at least 0, the first branch wins.
            if (a >= 0 && b >= 0)
                restraint = new double[4] { 0, 0, 1, 0 };
            else if (a <= 0 && b >= 0)
                restraint = new double[4] { 1, 0, 0, 0 };
            else if (a <= 0 && b <= 0)
                restraint = new double[4] { 0, 1, 0, 0 };
            else
                restraint = new double[4] { 0, 0, 0, 1 };
                
            // For a negative offset, length - a equals length + |a|. The same rule applies to newB
            // with width.
            int newA = a >= 0 ? a : length - a;
            int newB = b >= 0 ? b : width - b;
            
            //Represents the [A][X] = [B] system of linear equations. First having forces
            double[,] A = new double[4, 4] { { 1, 1, 1, 1 }, { -a, -a, length-a, length-a }, { width-b, -b, width-b, -b }, { restraint[0], restraint[1], restraint[2], restraint[3] } };
            // Worked example: length 1000, width 600, a 250, LoadY 0 (so b is 300), and LoadValue
            // 100. Then R3 = -250*300/600000*(-100) = 12.5, and solving gives R1 = R2 = 37.5 and
            // R4 = 12.5.
            double[] B = new double[4] { -P, 0, 0, -newA * newB * 1.0 / (length * width) * P };
                
            //Construct matricies
            var AM = Matrix<double>.Build.DenseOfArray(A);
            var BV = Vector<double>.Build.Dense(B);
            
            //Get results
            var results = AM.Solve(BV);
            
            //Convert results to int array
            double R1 = results[0];
            double R2 = results[1];
            double R3 = results[2];
            double R4 = results[3];
            
            // Each reaction is truncated toward zero, so the example above returns 37, 37, 12, 12.
            return new int[] { (int)R1, (int)R2, (int)R3, (int)R4 };
        }
        
        /// <summary>
        /// Returns false only when no element's name matches the drive-station pattern. Once one is
        /// found it returns true, even if parsing fails and nothing is drawn.
        /// </summary>
        internal static bool handleCurve(ObjectId conId, List<Tuple<LoadElement, ObjectId>> loadElements, int numberOfSupports)
        {
            StringBuilder msg = new StringBuilder();
            Regex reg = new Regex(@"^BGH_CRV_M06_DriveStation");
            
            //Make sure the convertrs is actually a curve motor
            Tuple<LoadElement, ObjectId> item = loadElements.Find(x => reg.IsMatch(x.Item1.name));
            if (item == null)
                return false;
            
            msg.AppendLine("Curve Element Identified");
            
            string name = item.Item2.GetBlockName(true);
            
            if (string.IsNullOrWhiteSpace(name))
            {
                msg.AppendLine("Curve Element Name Parse Faild");
                msg.ToString().WriteLine();
                // Every parse failure prints the lines gathered so far, then stops with true.
                return true;
            }
                
            msg.AppendLine($"Curve Element Name : {name}");

            reg = new Regex(@"^(Left|Right)[0-9]{2}$");
            
            // Each pattern is anchored, so a whole underscore-separated token must match, for
            // example "Left90".
            string direction = findPartMatch(name, reg);
            
            if (string.IsNullOrWhiteSpace(direction))
            {
                msg.AppendLine("Left/Right Parse Failed");
                msg.ToString().WriteLine();
                return true;
            }
            
            msg.AppendLine($"Curve Direction : {direction}");
            
            reg = new Regex(@"^(Left|Right)([0-9]{2})$");
            
            // Group 2 takes the two digits after Left or Right, so only angles from 00 to 99 can
            // be read.
            string angle = findPartMatch(name, reg, 2);
            
            if (string.IsNullOrWhiteSpace(angle))
            {
                msg.AppendLine("Angle Parse Failed");
                msg.ToString().WriteLine();
                return true;
            }
                
            msg.AppendLine($"Curve Angle : {angle}");
            
            reg = new Regex(@"^W([0-9]+)$");
            
            string width = findPartMatch(name, reg);
            
            if (string.IsNullOrWhiteSpace(width))
            {
                msg.AppendLine("Width Parse Failed");
                msg.ToString().WriteLine();
                return true;
            }
                
            msg.AppendLine($"Curve Width : {width}");
            
            reg = new Regex(@"^R([0-9]+)$");
            
            string radius = findPartMatch(name, reg);
            
            if (string.IsNullOrWhiteSpace(radius))
            {
                msg.AppendLine("Radius Parse Failed");
                msg.ToString().WriteLine();
                return true;
            }
            
            msg.AppendLine($"Curve Radius : {radius}");
            
            reg = new Regex(@"^(Inner|Outer)(Head|Tail)$");
            
            // Group 0 returns the whole token, for example "OuterTail".
            string innerOuter = findPartMatch(name, reg, groupIndex: 0);
            
            if (string.IsNullOrWhiteSpace(innerOuter))
            {
                msg.AppendLine("Motor Position Parse Failed");
                msg.ToString().WriteLine();
                return true;
            }
            
            msg.AppendLine($"Curve Motor Position : {innerOuter}");
            msg.ToString().WriteLine();
            
            //Do Math stuff from here
            
            double ringRadius = double.Parse(radius);
            double ringAngle = double.Parse(angle);
            double frameWidth = double.Parse(width);
            
            // Uniform load scales with the curve angle in degrees, bulk load is added once, and
            // the total is then scaled by frame width divided by 1000.
            double bodyLoad = item.Item1.uniform_load*ringAngle+item.Item1.bulk_load;
            
            bodyLoad *= frameWidth / 1000;
            
            $"Frame Weight : {bodyLoad}".WriteLine();
            
            // This is the arc length at the ring radius. With R = 1000 and 90 degrees it is about
            // 1570.8, giving a live load of about 47.1 at the default LiveLoad of 30.
            double rotatedLength = ringRadius * Math.PI * ringAngle / 180;
            double liveLoad = Properties.Settings.Default.LiveLoad * rotatedLength / 1000;
            
            $"Live Load : {liveLoad}".WriteLine();
            
            bodyLoad += liveLoad;
            
            double sideFrameLoad = 24 * rotatedLength / 1000;
            
            $"SideFrame Load : {sideFrameLoad}".WriteLine();
            
            bodyLoad += sideFrameLoad;
            
            $"Total Body Load : {bodyLoad}".WriteLine();
            
            // The body load is shared evenly across the supports and across both sides of each
            // support.
            double supportLoad = bodyLoad / numberOfSupports / 2;
                        
            double supportWeight = Properties.Settings.Default.SupportWeight;
            
            // A negative stored support weight counts as zero.
            supportWeight = supportWeight >= 0 ? supportWeight : 0;
            
            supportLoad += supportWeight / 2;
            
            double[] innerReactions = new double[numberOfSupports];
            double[] outerReactions = new double[numberOfSupports];
            for (int i = 0; i < numberOfSupports; i++)
            {
                innerReactions[i] = supportLoad;
                outerReactions[i] = supportLoad;
            }
            
            Point3d[] innerPositions = new Point3d[numberOfSupports];
            Point3d[] outerPositions = new Point3d[numberOfSupports];
            for (int i = 0; i < numberOfSupports; i++)
            {
                // Each support starts with one point 800 above and one 800 below the centreline,
                // before it is rotated into place.
                innerPositions[i] = new Point3d(0, 800, 0);
                outerPositions[i] = new Point3d(0, -800, 0);
            }
            
            // The ring centre lies on the +Y side for Left curves and on the -Y side for Right
            // curves. rot flips the sweep direction to match.
            Point3d center = direction == "Left" ? new Point3d(0, ringRadius, 0) : new Point3d(0, -ringRadius, 0);
            int rot = direction == "Left" ? 1 : -1;
            
            Matrix3d? ocs = conId.GetTransformationMatrix();
            
            for (int i = 0; i < numberOfSupports; i++)
            {
                // Supports are spaced evenly from 7.5 degrees to angle minus 7.5 degrees; for 90
                // degrees and 4 supports that gives 7.5, 32.5, 57.5 and 82.5. numberOfSupports
                // must be at least 2, because the step divides by numberOfSupports - 1.
                double angRad = (7.5 + (ringAngle - 15) / (numberOfSupports - 1) * i) * Math.PI / 180 * rot;
                Matrix3d rotMatrix = Matrix3d.Rotation(angRad, new Vector3d(0, 0, 1), center);
                
                // PreMultiplyBy yields ocs times rotMatrix, so the point is rotated about the ring
                // centre first and then mapped by ocs. ocs must have a value, because .Value on a
                // null Matrix3d? throws InvalidOperationException.
                innerPositions[i] = innerPositions[i].TransformBy(rotMatrix.PreMultiplyBy(ocs.Value));
                outerPositions[i] = outerPositions[i].TransformBy(rotMatrix.PreMultiplyBy(ocs.Value));
            }
            
            // A Head motor loads the last support, and a Tail motor loads the first.
            int idx = innerOuter.Contains("Head") ? numberOfSupports - 1 : 0;
            
            // The inner array holds the +Y side, which is the curve's inner side only for Left
            // curves. For Right curves the sides swap, so the extra 30 goes to the opposite array.
            if (direction == "Left")
                if (innerOuter.Contains("Inner"))
                    innerReactions[idx] += 30;
                else
                    outerReactions[idx] += 30;
            else
                if (innerOuter.Contains("Inner"))
                    outerReactions[idx] += 30;
                else
                    innerReactions[idx] += 30;
            
            //Apply Safety Factor
            double safetyFactor = Properties.Settings.Default.SafetyFactor;
            // Factors below 1 are raised to 1, so reactions are never reduced.
            safetyFactor = safetyFactor > 1 ? safetyFactor : 1;
            
            for (int i = 0; i < numberOfSupports; i++)
            {
                innerReactions[i] *= safetyFactor;
                outerReactions[i] *= safetyFactor;
            }
            
            List<DBText> texts = new List<DBText>();
            
            for (int i = 0; i < numberOfSupports; i++)
            {
                DBText text = new DBText();
                text.SetDatabaseDefaults();
                text.Position = innerPositions[i];
                text.Height = 80;
                // The value is shown divided by 100 with one decimal, so 1234 prints as "12.3".
                text.TextString = $"{(innerReactions[i] / 100):F1}";
                
                texts.Add(text);
                
                text = new DBText();
                text.SetDatabaseDefaults();
                text.Position = outerPositions[i];
                text.Height = 80;
                text.TextString = $"{(outerReactions[i] / 100):F1}";
                
                texts.Add(text);
            }
            
            Entity_Handler.Insert_Entities_In_Ms(texts.ToArray(), HostApplicationServices.WorkingDatabase);
            
            return true;
        }
        
        /// <summary>
        /// Returns the requested group from the first token that matches, or null if no token does.
        /// A group that took no part in the match yields its empty Value, which callers reject with
        /// IsNullOrWhiteSpace.
        /// </summary>
        private static string findPartMatch(string fullName, Regex pattern, int groupIndex = 1)
        {
            var parts = fullName.Split('_');
            
            foreach(var part in parts)
            {
                if (pattern.IsMatch(part))
                {
                    Match match = pattern.Match(part);
                    
                    return match.Groups[groupIndex].Value;
                }
            }
            
            return null;
        }
    }
}
