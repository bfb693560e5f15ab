/*
 * Loads a table of load element definitions from LoadDB.csv beside the plugin assembly. It then
 * finds which block references placed directly inside a conveyor's block definition match one of
 * those definitions by name. The constructor fills the definitions first. InitConveyor then scans
 * the conveyor and appends matches to loadElements, which GetLoadElements returns as the same live
 * list. Matching compares growing '_'-separated name prefixes against the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using CsvHelper;
using CsvHelper.Configuration;

namespace CP_Load
{
    /// <summary>
    /// Reads the load element definitions and identifies the load blocks nested in a conveyor.
    /// 
    /// Type Checking : Point load / uniformed load
    ///                 fullname / main_name length
    /// </summary>
    public class ConveyorLoadParser
    {
        /// <summary>
        /// Set by InitConveyor; ScanNestedBlocks refuses ObjectId.Null.
        /// </summary>
        private ObjectId conId;

      
        /// <summary>
        /// Keyed by the definition's name column; a repeated name makes Dictionary.Add throw during
        /// construction.
        /// </summary>
        private Dictionary<string, LoadElement> loadElementDefinitions = new Dictionary<string, LoadElement>();
        
        /// <summary>
        /// Appended to by each scan and never cleared, so calling InitConveyor twice on one
        /// instance lists every match twice.
        /// </summary>
        public List<Tuple<LoadElement, ObjectId>> loadElements = new List<Tuple<LoadElement, ObjectId>>();


        public ConveyorLoadParser()
        {
            //each conveyor has a unique instance of loader
            ReadLoadElementDefintions();
        }

        public bool InitConveyor(ObjectId _conId, out string errMsg)
        {
            conId = _conId;
            return ScanNestedBlocks(out errMsg);
        }

        public List<Tuple<LoadElement, ObjectId>>GetLoadElements()
        {
            return loadElements;
        }

        private void ReadLoadElementDefintions()
        {
            // DetectDelimiter lets the file use comma, semicolon or a similar separator; invariant
            // culture keeps number parsing independent of the system locale.
            var config = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
            {
                DetectDelimiter = true,
            };

            // The CSV is read from the folder holding this assembly; a missing file throws out of
            // the constructor.
            string pluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            using (var reader = new StreamReader(Path.Combine(pluginPath, "LoadDB.csv")))
            using (var csv = new CsvReader(reader, config, false))
            {
                // GetRecords reads lazily, so the records are enumerated inside the using blocks
                // before the reader closes.
                var records = csv.GetRecords<LoadElement>();

                foreach (var r in records)
                {
                    loadElementDefinitions.Add(r.name, r);
                }
            }     

        }

        private bool ScanNestedBlocks(out string errMsg)
        {
            errMsg = "";

            if (conId == ObjectId.Null)
            {
                errMsg = "conveyor id is null";

                return false;
            }

            using (Transaction tr = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    if (!(tr.GetObject(conId, OpenMode.ForRead) is BlockReference bref))
                    {
                        errMsg = "conveyor getting from db is null";
                        return false;
                    }

                    BlockTableRecord btr = tr.GetObject(bref.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

                    User_Functions.User_Handler.WriteLine("#Load Block Identification : ");

                    // Only entities stored directly in the conveyor's block definition are
                    // visited; blocks nested deeper are not searched.
                    foreach (ObjectId objectId in btr)
                    {
                        // The DXF class name is read from the ObjectId before opening, so
                        // non-block entities are skipped without a GetObject call.
                        if (objectId.ObjectClass.DxfName != "INSERT")
                        {
                            continue;
                        }

                        if(!(tr.GetObject(objectId, OpenMode.ForRead) is BlockReference elementReference))
                        {
                            continue;
                        }

                        if(TryGetLoadElement(elementReference.Name, out LoadElement loadElement))
                        {
                            // The nested reference's ObjectId is kept so LoadProcessor can reopen
                            // it later in its own transaction.
                            loadElements.Add(new Tuple<LoadElement, ObjectId>(loadElement, objectId));

                            User_Functions.User_Handler.WriteLine($"{new string(' ', 10)}{elementReference.Name}");
                        }
                    }

                }catch (System.Exception ex) {

                    errMsg = ex.Message;
                    return false; }
                finally
                {
                    // The read-only transaction is committed in finally, on success, early return
                    // and exception alike.
                    tr.Commit();
                }

                // A conveyor with no recognised load blocks is reported as an error even though
                // the scan itself succeeded.
                if(loadElements.Count == 0)
                {
                    errMsg = "no load elements identified.";
                    return false;
                }

                return true;
            }       
          
        }

        /// <summary>
        /// Builds the name up one '_' part at a time and returns the first, and so shortest, prefix
        /// found among the definitions. For "ROLLER_A_L2000" it tries "ROLLER", then "ROLLER_A",
        /// then the whole name, so trailing parts such as length tags need not appear in the table.
        /// </summary>
        private bool TryGetLoadElement(string name, out LoadElement loadElement)
        {
            loadElement = null;

            List<string> elements = name.Split(new char[] { '_' }).ToList();

            if (elements.Count() == 0)
                return false;

            List<string> currName = new List<string>();
           
            for(int i = 0;  i < elements.Count(); i++)
            {
                currName.Add(elements[i]);

                string currNameString = string.Join("_", currName);

                if (loadElementDefinitions.ContainsKey(currNameString))
                {
                    loadElement = loadElementDefinitions[currNameString];
                    return true;
                }
            }

            return false;
        }
       
    }
}
