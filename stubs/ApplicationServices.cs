// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.ApplicationServices): open drawings and the
// active one, with only the members CP_Load and its host here call.
using System.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static bool? ShowModalWindow(Window window) => window.ShowDialog();
    }

    public class DocumentCollection
    {
        internal DocumentCollection() { }

        public Document MdiActiveDocument { get; private set; }

        /// <summary>A new, empty drawing, made the active document and the working database.
        /// There are no template files here, so the template is not read.</summary>
        public Document Add(string templateFileName)
        {
            MdiActiveDocument = new Document(new Database());
            HostApplicationServices.WorkingDatabase = MdiActiveDocument.Database;
            return MdiActiveDocument;
        }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(database);
        }

        public Database Database { get; }

        public Editor Editor { get; }
    }
}
