using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace User_Functions
{
    /// <summary>
    /// Prompts and messages on the active document's command line.
    /// </summary>
    public static class User_Handler
    {
        private static Editor Editor => Application.DocumentManager.MdiActiveDocument.Editor;

        /// <summary>
        /// Asks for one entity. False when the pick is cancelled, names nothing, or is not of the
        /// given type.
        /// </summary>
        public static bool TryGetEntity(string prompt, Type type, out ObjectId id)
        {
            PromptEntityResult result = Editor.GetEntity(new PromptEntityOptions(prompt));
            id = result.ObjectId;
            if (result.Status != PromptStatus.OK)
            {
                return false;
            }

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                bool isOfType = type.IsInstanceOfType(tr.GetObject(id, OpenMode.ForRead));
                tr.Commit();
                return isOfType;
            }
        }

        /// <summary>
        /// Asks for a selection. False when it is cancelled or names nothing.
        /// </summary>
        public static bool TrySelectEntities(string prompt, out ObjectId[] ids)
        {
            PromptSelectionResult result = Editor.GetSelection(new PromptSelectionOptions { MessageForAdding = prompt });
            ids = result.Status == PromptStatus.OK ? result.Value.GetObjectIds() : null;
            return ids != null;
        }

        /// <summary>
        /// Writes the message as one line; callable as User_Handler.WriteLine(text) or text.WriteLine().
        /// </summary>
        public static void WriteLine(this string message)
        {
            Editor.WriteMessage(message + "\n");
        }
    }
}
