/*
 * Provides two commands. CPLOAD works out the vertical reactions at supports the user picks along
 * a conveyor block, using the load blocks nested in that conveyor. CPLOADSETTING opens the
 * settings window whose stored values CPLOAD reads. CPLOAD runs strictly in order: pick the
 * conveyor and supports, scan load blocks with ConveyorLoadParser, parse each into a
 * LoadProcessor, sort the support x positions, then distribute each span's loads to its two
 * supports. After that it adds support weight, applies the safety factor, rounds, prints the two
 * rows and places text in the drawing. Any failed step prints a message or ends silently, and
 * nothing is inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace CP_Load
{
    ///-----------------------------------------------------
    /// Name : Commands
    /// <summary>
    /// defines conveyor belt commands
    /// </summary>
    ///-----------------------------------------------------

    public class Commands
    {

        /// <summary>
        /// calculate the support loadings of a conveyor
        /// </summary>
        [CommandMethod("CPLOAD")]
        public void cmd_cp_load()
        {

            // select a conveyor

            if(!User_Functions.User_Handler.TryGetEntity("Please Select a Conveyor : ", typeof(BlockReference), out ObjectId conv_id))
            {
                // Nothing was picked, or the pick is not a block reference, so the command ends
                // without a message.
                return;
            }                  

            Entity_Functions.Entity_Handler.HightlightEntity(new ObjectId[] { conv_id });

            //get load element under 1st level nest blocks
            //is it point loading
            //if it's not point load, get the start and end of this block

            //get supports in a conveyor

            if(!User_Functions.User_Handler.TrySelectEntities("Please Select Supports (min 2) : ", out ObjectId[] selected) || selected == null || selected.Count() == 0)
            {
                // Supports come from one free selection that may also contain the conveyor itself;
                // a cancelled or empty selection ends the command.
                return;
            }
          
            // The conveyor is subtracted from the count because it may be part of the same
            // selection.
            User_Functions.User_Handler.WriteLine($"Number of Supports Selected : {selected.Count() - selected.Count(x => x == conv_id )}");


            ConveyorLoadParser loadparser = new ConveyorLoadParser();

            // InitConveyor scans the conveyor's nested blocks and fails with a message when the
            // conveyor cannot be read or holds no recognised load block.
            if(!loadparser.InitConveyor(conv_id, out string initErrors))
            {
                User_Functions.User_Handler.WriteLine($"Invalid selection : {initErrors}");
                return;
            }


            List<Tuple<LoadElement, ObjectId>> loadElements = loadparser.GetLoadElements();



            // handleCurve receives the conveyor, its load elements and the support count; when it
            // returns true the command stops here and no straight-span calculation runs.
            if (HelperFunctions.handleCurve(conv_id, loadElements, selected.Count() - selected.Count(x => x == conv_id)))
            {
                return;
            }

            LoadProcessor processor = new LoadProcessor();      

            User_Functions.User_Handler.WriteLine("#Parse Load Elemenets : ");

            // Every load element must parse; the first failure prints its message and ends the
            // command, so no partial result is shown.
            foreach (Tuple<LoadElement, ObjectId> load in loadElements)
            {
                if (!processor.TryParseLoadElement(load.Item2, load.Item1, out string errMsg))
                {
                    User_Functions.User_Handler.WriteLine(errMsg);
                    return;
                }
            }

          

            List<int> selectedLoc = new List<int>();

            foreach (var id in selected)
            {
                if (id == conv_id)
                {
                    continue;
                }

                // Each support is reduced to its x position in the conveyor's own coordinate
                // system; supports for which GetXInOcs gives no value are dropped.
                int? xInOcs = HelperFunctions.GetXInOcs(id, conv_id);

                if (xInOcs.HasValue)
                {
                    selectedLoc.Add(xInOcs.Value);
                }

            }

            // Sorting makes neighbouring entries the two ends of each span, whatever order the
            // supports were picked in.
            selectedLoc.Sort();

            // At least one span needs two supports; this count is taken after dropped supports are
            // removed.
            if (selectedLoc.Count < 2)
            {
                User_Functions.User_Handler.WriteLine("not enough supports.");
                return;
            }
           

            //settings
            double liveLoad = CP_Load.Properties.Settings.Default.LiveLoad;
            double supportW = CP_Load.Properties.Settings.Default.SupportWeight;
            double sf = CP_Load.Properties.Settings.Default.SafetyFactor;
            // Added to the live load and passed with it as extra uniform load for every span.
            int sideFrameLoad = 24; // per 1000 units, as on a curve

           



            int[] supports = selectedLoc.ToArray();
            // Fixed capacity of the reaction arrays; more supports than this end the command
            // without output.
            int maxSupports = 100;
            int[] reaction_up = new int[maxSupports];
            int[] reaction_down = new int[maxSupports];

            if (supports.Count() > maxSupports)
                return;

            // main loop

            // for each segment between two supports;
            for (int i = 0; i < supports.Count() - 1; i++)
            {
                // calculate the loading along the belt, need to include non-dimension = 1000
                // 1. set left and right boundary of loading span for this segment.
                int leftBoundary = (i == 0) ? 0 : supports[i];
                // The first span's window starts at 0 and the last span's ends at 25000, so loads
                // beyond the end supports are collected into the end spans. With supports 1000,
                // 6000 and 11000 the windows are 0–6000 and 6000–25000; with only two supports the
                // single window is 0–25000.
                int rightBoundary = (i == (selectedLoc.Count - 2)) ? 25000 : supports[i + 1];

                // 2. extract all loading within this boundary : uniform load and point load
                // 3. calculate reactions based on the loadings
                var onSegmentLoads = processor.ExtractPointLoads(leftBoundary, rightBoundary, liveLoad + sideFrameLoad);

                foreach (PointLoad pl in onSegmentLoads)
                {
                    // 4. attribute the results to two supports
                    var results = HelperFunctions.CalculatePointLoad(pl, supports[i], supports[i + 1], 1000);
                    // CalculatePointLoad returns four values: the first two go to the span's left
                    // support and the last two to its right, so an interior support gathers
                    // contributions from both neighbouring spans.
                    reaction_up[i] += results[0];
                    reaction_down[i] += results[1];
                    reaction_up[i + 1] += results[2]; // last support for this segment, will be the first support for next segment
                    reaction_down[i + 1] += results[3];
                }
            }

            for (int i = 0; i < supports.Count(); i++)
            {
                // Half the support weight goes to each row; the result is truncated to int, so a
                // weight of 45 adds 22 to each.
                reaction_up[i] += (int)(supportW / 2.0);
                reaction_down[i] += (int)(supportW / 2.0);
            }

            // 5. apply safety factor
            for (int i = 0; i < supports.Count(); i++)
            {
                // The safety factor is applied after the support weight, so it scales that as
                // well; the cast truncates, e.g. 1234 × 1.5 gives 1851.
                reaction_up[i] = (int)(reaction_up[i] * sf);
                reaction_down[i] = (int)(reaction_down[i] * sf);
            }

            // 6. round to tens
            for (int i = 0; i < supports.Count(); i++)
            {
                // Rounds to the nearest ten: 1851 becomes 185.1, then 185, then 1850. Math.Round's
                // default rounds halves to even, so 1845 gives 1840.
                reaction_up[i] = (int)(Math.Round(reaction_up[i] * 1.0 / 10)) * 10;
                reaction_down[i] = (int)(Math.Round(reaction_down[i] * 1.0 / 10)) * 10;
            }

            // 7. print out results
            User_Functions.User_Handler.WriteLine("\n#Support Loadings in Kg : \n");

            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < supports.Count(); i++)
            {
                // Each value sits after four spaces and is left-aligned to four characters, so the
                // up and down rows line up column by column per support.
                builder.Append($"{new string(' ', 4)}{reaction_up[i],-4}");
            }
            builder.Append("\n");
            for (int i = 0; i < supports.Count(); i++)
            {
                builder.Append($"{new string(' ', 4)}{reaction_down[i],-4}");
            }
            User_Functions.User_Handler.WriteLine(builder.ToString());
            // The sums cover all array slots, but slots beyond the support count stay 0 and add
            // nothing.
            User_Functions.User_Handler.WriteLine($"#Total Loadings : {reaction_up.Sum() + reaction_down.Sum()} Kg");
            // Insert text on reactions

            List<DBText> texts = new List<DBText>();

            // The text positions are built in the conveyor's frame and moved into the drawing with
            // this matrix.
            Matrix3d trans = Matrix_Functions.Matrix_Handler.GetTransMatrix(conv_id);

            int loadindex = 0;
            // selectedLoc and the reaction arrays share the same sorted order, so loadindex pairs
            // each support position with its reactions.
            foreach(int loc in selectedLoc)
            {
                DBText text = new DBText();
                text.SetDatabaseDefaults();

                // The up value is placed 800 above the belt line and 50 left of the support; the
                // down value goes 800 below.
                Point3d pnt = new Point3d(loc-50, 800, 0);

                text.Position = pnt.TransformBy(trans);
                text.Height = 80;
                // Shown in hundreds of kg to one decimal, e.g. 1850 is drawn as "18.5".
                text.TextString = $"{reaction_up[loadindex] / 100.0:F1}";
                texts.Add(text);

                text = new DBText();
                text.SetDatabaseDefaults();

                pnt = new Point3d(loc-50, -800, 0);

                text.Position = pnt.TransformBy(trans);
                text.Height = 80;
                text.TextString = $"{reaction_down[loadindex] / 100.0:F1}";
                texts.Add(text);

                loadindex++;
            }

            // All reaction texts are added to model space of the working database in one call.
            Entity_Functions.Entity_Handler.Insert_Entities_In_Ms(texts.ToArray(), HostApplicationServices.WorkingDatabase);          

            User_Functions.User_Handler.WriteLine($"user settings : live load :  {liveLoad}, support weight: {supportW}, sf : {sf}");
            

        }


        [CommandMethod("CPLOADSETTING")]
        public void cmd_cp_load_setting()
        {

            // The view model is handed to the modal window, and the using block disposes the
            // window once it closes.
            var settings = new settings_vm();

            using (var owner = new settings(settings))
            {
                Application.ShowModalWindow(owner);
            }
        }

    }
    
}
