// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.EditorInput): the command line is the
// console. A prompt is printed and its answer read from standard input as handles, in
// hexadecimal as the host prints them; only the members CP_Load calls.
using System;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None,
        OK,
        Cancel,
        Error,
    }

    public class PromptEntityOptions
    {
        public PromptEntityOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
    }

    public class PromptEntityResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id)
        {
            Status = status;
            ObjectId = id;
        }

        public PromptStatus Status { get; }

        public ObjectId ObjectId { get; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        /// <summary>Null unless Status is OK.</summary>
        public SelectionSet Value { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids)
        {
            this.ids = ids;
        }

        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
    }

    public class Editor
    {
        private readonly Database database;

        internal Editor(Database database)
        {
            this.database = database;
        }

        public void WriteMessage(string message) => Console.Write(message);

        /// <summary>One handle; an empty answer cancels.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            PromptStatus status = Ask(options.Message, out ObjectId[] ids);
            if (status == PromptStatus.OK && ids.Length != 1)
                status = PromptStatus.Error;
            return new PromptEntityResult(status, status == PromptStatus.OK ? ids[0] : ObjectId.Null);
        }

        /// <summary>Handles separated by spaces; an empty answer cancels.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            PromptStatus status = Ask(options.MessageForAdding, out ObjectId[] ids);
            return new PromptSelectionResult(status, status == PromptStatus.OK ? new SelectionSet(ids) : null);
        }

        /// <summary>Cancel on an empty line or the end of input; Error where a handle names nothing.</summary>
        private PromptStatus Ask(string prompt, out ObjectId[] ids)
        {
            Console.Write(prompt);
            string answer = Console.ReadLine();
            if (Console.IsInputRedirected)
                Console.WriteLine(answer); // as the command line shows what was typed
            ids = null;
            if (string.IsNullOrWhiteSpace(answer))
                return PromptStatus.Cancel;
            string[] handles = answer.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            ids = new ObjectId[handles.Length];
            for (int i = 0; i < handles.Length; i++)
            {
                if (!long.TryParse(handles[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle)
                    || !database.TryGetObjectId(handle, out ids[i]))
                    return PromptStatus.Error;
            }
            return PromptStatus.OK;
        }
    }
}
